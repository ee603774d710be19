// Stands in for ServiceStack v3 ServiceStack.Html (its Razor HTML helpers): HtmlHelper,
// MvcHtmlString, TagBuilder and the TextBoxFor/TextAreaFor/PasswordFor/CheckBoxFor inputs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace ServiceStack.Html
{
	public class MvcHtmlString
	{
		private readonly string value;

		public MvcHtmlString(string value)
		{
			this.value = value ?? string.Empty;
		}

		public static MvcHtmlString Create(string value)
		{
			return new MvcHtmlString(value);
		}

		public string ToHtmlString()
		{
			return this.value;
		}

		public override string ToString()
		{
			return this.value;
		}
	}

	public static class HtmlExtensions
	{
		/// <summary>The value as JSON, to be placed in markup as it is.</summary>
		public static MvcHtmlString AsRawJson(this object model)
		{
			return MvcHtmlString.Create(Newtonsoft.Json.JsonConvert.SerializeObject(model));
		}
	}

	public class ViewContext
	{
		public ViewContext(TextWriter writer)
		{
			this.Writer = writer;
		}

		public TextWriter Writer { get; set; }
	}

	public class HtmlHelper
	{
		public HtmlHelper(ViewContext viewContext)
		{
			this.ViewContext = viewContext;
		}

		public ViewContext ViewContext { get; private set; }

		public string Encode(string value)
		{
			return WebUtility.HtmlEncode(value);
		}

		public string Encode(object value)
		{
			return value == null ? string.Empty : Encode(value.ToString());
		}
	}

	public class HtmlHelper<TModel> : HtmlHelper
	{
		public HtmlHelper(ViewContext viewContext, TModel model)
			: base(viewContext)
		{
			this.Model = model;
		}

		public TModel Model { get; private set; }
	}

	public class TagBuilder
	{
		public TagBuilder(string tagName)
		{
			this.TagName = tagName;
			this.Attributes = new SortedDictionary<string, string>(StringComparer.Ordinal);
			this.InnerHtml = string.Empty;
		}

		public string TagName { get; private set; }
		public IDictionary<string, string> Attributes { get; private set; }
		public string InnerHtml { get; set; }

		internal string StartTag(bool selfClosing)
		{
			var sb = new StringBuilder("<").Append(this.TagName);
			foreach (var attribute in this.Attributes)
				sb.Append(' ').Append(attribute.Key).Append("=\"").Append(WebUtility.HtmlEncode(attribute.Value)).Append('"');
			return sb.Append(selfClosing ? " />" : ">").ToString();
		}

		public override string ToString()
		{
			return StartTag(false) + this.InnerHtml + "</" + this.TagName + ">";
		}
	}

	public static class InputExtensions
	{
		public static MvcHtmlString TextBoxFor<TModel, TProperty>(this HtmlHelper<TModel> html, Expression<Func<TModel, TProperty>> expression, IDictionary<string, object> htmlAttributes)
		{
			return Input(html, expression, "text", htmlAttributes, true);
		}

		public static MvcHtmlString PasswordFor<TModel, TProperty>(this HtmlHelper<TModel> html, Expression<Func<TModel, TProperty>> expression, IDictionary<string, object> htmlAttributes)
		{
			return Input(html, expression, "password", htmlAttributes, false);
		}

		/// <summary>A checkbox (value "true") followed by a hidden "false", so an unticked box still posts a value.</summary>
		public static MvcHtmlString CheckBoxFor<TModel>(this HtmlHelper<TModel> html, Expression<Func<TModel, bool>> expression, IDictionary<string, object> htmlAttributes)
		{
			var name = ExpressionName(expression);
			var tag = NewTag("input", name, htmlAttributes);
			tag.Attributes["type"] = "checkbox";
			tag.Attributes["value"] = "true";
			if (Equals(ModelValue(html, expression), true))
				tag.Attributes["checked"] = "checked";
			var hidden = new TagBuilder("input");
			hidden.Attributes["type"] = "hidden";
			hidden.Attributes["name"] = name;
			hidden.Attributes["value"] = "false";
			return MvcHtmlString.Create(tag.StartTag(true) + hidden.StartTag(true));
		}

		public static MvcHtmlString TextAreaFor<TModel, TProperty>(this HtmlHelper<TModel> html, Expression<Func<TModel, TProperty>> expression, IDictionary<string, object> htmlAttributes)
		{
			var tag = NewTag("textarea", ExpressionName(expression), htmlAttributes);
			if (!tag.Attributes.ContainsKey("rows"))
				tag.Attributes["rows"] = "2";
			if (!tag.Attributes.ContainsKey("cols"))
				tag.Attributes["cols"] = "20";
			tag.InnerHtml = Environment.NewLine + html.Encode(ModelValue(html, expression));
			return MvcHtmlString.Create(tag.ToString());
		}

		private static MvcHtmlString Input<TModel, TProperty>(HtmlHelper<TModel> html, Expression<Func<TModel, TProperty>> expression, string type, IDictionary<string, object> htmlAttributes, bool withValue)
		{
			var tag = NewTag("input", ExpressionName(expression), htmlAttributes);
			tag.Attributes["type"] = type;
			// The value comes only from the model here. The real helpers first use a value posted
			// back for the field in ModelState, so this stub does not show a re-posted value.
			var value = withValue ? ModelValue(html, expression) : null;
			if (value != null && !tag.Attributes.ContainsKey("value"))
				tag.Attributes["value"] = value.ToString();
			return MvcHtmlString.Create(tag.StartTag(true));
		}

		private static TagBuilder NewTag(string tagName, string name, IDictionary<string, object> htmlAttributes)
		{
			var tag = new TagBuilder(tagName);
			if (htmlAttributes != null)
			{
				foreach (var attribute in htmlAttributes)
					tag.Attributes[attribute.Key] = attribute.Value == null ? string.Empty : attribute.Value.ToString();
			}
			tag.Attributes["name"] = name;
			if (!tag.Attributes.ContainsKey("id"))
				tag.Attributes["id"] = name.Replace('.', '_');
			return tag;
		}

		/// <summary>The member path of the expression, e.g. "Address.Street".</summary>
		private static string ExpressionName(LambdaExpression expression)
		{
			var names = new List<string>();
			var body = expression.Body;
			if (body.NodeType == ExpressionType.Convert)
				body = ((UnaryExpression)body).Operand;
			// Only member access is followed, so m => m.Items[0].Name gives "Name". The real
			// expression helpers keep indexers in the name.
			for (var member = body as MemberExpression; member != null; member = member.Expression as MemberExpression)
				names.Insert(0, member.Member.Name);
			return string.Join(".", names);
		}

		private static object ModelValue<TModel, TProperty>(HtmlHelper<TModel> html, Expression<Func<TModel, TProperty>> expression)
		{
			if (html.Model == null)
				return null;
			try
			{
				return expression.Compile()(html.Model);
			}
			catch (NullReferenceException)
			{
				return null;
			}
		}
	}
}
