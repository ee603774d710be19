/*
 * Renders Razor form controls for a model property chosen by a lambda, and wires each one to
 * client script through a data-bind attribute. Each public editor merges the caller's attributes
 * and bindings into two dictionaries and adds CSS class and size through HandleTextEditorOptions.
 * It then reads annotations on the selected property (FieldDescription, StringLength, UnitType,
 * Range, PlaceHolder) to add a title, maxlength, placeholder and numeric mask options. The binding
 * dictionary is flattened by DictionaryToJson only after those steps, because the annotation pass
 * adds entries to it. The output is the control, an optional unit span and an optional validation
 * placeholder span, joined together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using ProtectorNet.Common.Data;
using ServiceStack.Html;

namespace ProtectorNet.Helpers {
    public static class RazorHelpers {
        #region Misc Helpers
        /// <summary>
        /// Emits an empty span tagged with the bare member name, where client validation can write
        /// its messages. For m =&gt; m.Email the output is &lt;span class='help-block'
        /// data-validation-message-for=Email&gt;&lt;/span&gt;. Only the last member name is used,
        /// so m =&gt; m.Address.City yields City.
        /// </summary>
        public static MvcHtmlString ValidationPlaceHolder<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression) {

            // Precondition: the lambda body must be a member access. With any other body the cast
            // gives null and reading Member throws NullReferenceException.
            var prop = (expression.Body as MemberExpression).Member.Name;
            MvcHtmlString validationHTML = MvcHtmlString.Create("<span class='help-block' data-validation-message-for=" + prop + "></span>");
            return validationHTML;
        }
        #endregion

        #region Editor HTML Helpers
        /// <summary>
        /// Builds the select element by hand instead of through HtmlHelper, and leaves it with no
        /// option children. When attributes is already a Dictionary&lt;string, object&gt;, that
        /// same instance receives Name, class, style, title and data-bind. So the caller's
        /// dictionary is changed by the call, and a second call with it would hit the duplicate
        /// data-bind Add.
        /// </summary>
        public static MvcHtmlString PRDropDownListEditorFor<TModel, TValue>(
            this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
            bool roundCorners = true, bool includeValidation = true, int? width = null, int? height = null, object bindings = null, object attributes = null) {

            //Convert Dynamic values to Dictionary items
            var attributesDictionary = attributes as Dictionary<string, object> ?? (attributes != null ? ConvertGenericObjectToDictionary(attributes) : null);
            if (attributesDictionary == null) {
                attributesDictionary = new Dictionary<string, object>();
            }
            // Name is forced to the selected member name, replacing any Name the caller gave.
            attributesDictionary.AddOrUpdate("Name", (expression.Body as MemberExpression).Member.Name);

            HandleTextEditorOptions(roundCorners, width, height, attributesDictionary);

            var bindingsDictionary = ParseBindings(bindings);
            if (bindingsDictionary == null) {
                bindingsDictionary = new Dictionary<string, object>();
            }

            string titleAdditions;
            UnitTypes unitType;
            // Must run before data-bind is written, because it may add numericMaskOptions to the
            // bindings and title or maxlength to the attributes.
            ParseDataAnnotations(html, expression, ref bindingsDictionary, ref attributesDictionary,
                out titleAdditions, out unitType);

            ParsePlaceHolder(html, expression, ref bindingsDictionary, ref attributesDictionary);

            // Uses Add rather than update, so a caller attribute already named data-bind makes
            // this throw ArgumentException.
            attributesDictionary.Add("data-bind", DictionaryToJson(bindingsDictionary));

            MvcHtmlString unitAppened = MvcHtmlString.Create(null);
            // A property whose UnitType attribute names a unit other than Generic gets a trailing
            // span with the short unit name. For example, Minutes gives <span
            // class='unit'>min</span>.
            if (unitType != UnitTypes.Generic) {
                unitAppened = MvcHtmlString.Create(@"<span class='unit'>" + GetUnitShortForm(unitType) + "</span>");
            } else {
                unitAppened = MvcHtmlString.Create(null);
            }

            StringBuilder dropdown = new StringBuilder(@"<select ");
            foreach (var item in attributesDictionary) {
                // Each pair becomes key="value" followed by a space. For Name Country and class
                // form-control the tag reads <select Name="Country" class="form-control"
                // ...></select>, in dictionary order.
                dropdown.AppendFormat(@"{0}=""{1}"" ", item.Key, item.Value);
            }
            dropdown.Append("></select>");
            // The validation placeholder, when requested, goes after the unit span.
            if (includeValidation) {
                return MvcHtmlString.Create(dropdown.ToString())
                    .Concat(unitAppened)
                    .Concat(ValidationPlaceHolder(html, expression));
            } else {
                return MvcHtmlString.Create(dropdown.ToString())
                    .Concat(unitAppened);
            }
        }

        /// <summary>
        /// Adds bindTo as the checked binding, then lets CheckBoxFor render the input with the
        /// merged attributes, including the serialized data-bind.
        /// </summary>
        public static MvcHtmlString PRCheckboxEditorFor<TModel>(this HtmlHelper<TModel> html, Expression<Func<TModel, bool>> expression,
            string bindTo, bool includeValidation = true, object bindings = null, object attributes = null) {

            //Convert Dynamic values to Dictionary items
            var attributesDictionary = attributes as Dictionary<string, object> ?? (attributes != null ? ConvertGenericObjectToDictionary(attributes) : null);
            if (attributesDictionary == null) {
                attributesDictionary = new Dictionary<string, object>();
            }

            // Passing false for roundCorners keeps form-control off the checkbox. With no width or
            // height, this call adds nothing.
            HandleTextEditorOptions(false, null, null, attributesDictionary);

            var bindingsDictionary = ParseBindings(bindings);
            if (bindingsDictionary == null) {
                bindingsDictionary = new Dictionary<string, object>();
            }


            // A null or empty bindTo leaves any checked entry taken from bindings as it was.
            if (!String.IsNullOrEmpty(bindTo)) {
                bindingsDictionary.AddOrUpdate("checked", bindTo);
            }


            string titleAdditions;
            UnitTypes unitType;
            ParseDataAnnotations(html, expression, ref bindingsDictionary, ref attributesDictionary,
                out titleAdditions, out unitType);

            ParsePlaceHolder(html, expression, ref bindingsDictionary, ref attributesDictionary);

            attributesDictionary.Add("data-bind", DictionaryToJson(bindingsDictionary));

            return html.CheckBoxFor(expression, attributesDictionary);
        }

        /// <summary>
        /// Renders two half-width Bootstrap-style columns. The first holds a slider div configured
        /// from the property's Range and UnitType attributes, with the validation span under it.
        /// The second holds a numeric text box bound through bindTo.
        /// </summary>
        public static MvcHtmlString PRNumericSliderFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
            string bindTo, bool includeValidation = true, int? width = null, int? height = null, object bindings = null, object attributes = null) {


            //Convert Dynamic values to Dictionary items
            var attributesDictionary = attributes != null ? ParseBindings(attributes) : null;
            // Unlike the other editors, attributes here pass through ParseBindings. Their values
            // therefore become strings or nested dictionaries, and any other type becomes null.
            if (attributesDictionary == null) {
                attributesDictionary = new Dictionary<string, object>();
            }

            HandleTextEditorOptions(false, width, height, attributesDictionary);

            var bindingsDictionary = ParseBindings(bindings);
            if (bindingsDictionary == null) {
                bindingsDictionary = new Dictionary<string, object>();
            }

            bindingsDictionary.AddOrUpdate("numeric", bindTo);
            bindingsDictionary.AddOrUpdate("valueUpdate", @"'afterkeydown'");


            var prop = GetPropertyInfo(expression);
            // Slider defaults used when the property has no Range or UnitType: step 1, over 0 to
            // 10000.
            int step = 1;
            int minValue = 0;
            int maxValue = 10000;
            var rangeChecker = prop.GetCustomAttributes(typeof(RangeAttribute), true).FirstOrDefault()
                as RangeAttribute;

            var unitType = prop.GetCustomAttributes(typeof(UnitTypeAttribute), true).FirstOrDefault()
                as UnitTypeAttribute;

            if (rangeChecker != null) {
                // The casts unbox Range's object bounds, so they need a Range built from int
                // values. Range(0, 60) gives min 0 and max 60; a Range built from doubles would
                // throw InvalidCastException here.
                minValue = (int)rangeChecker.Minimum;
                maxValue = (int)rangeChecker.Maximum;
            }

            if (unitType != null) {
                var unitTypeEnum = unitType.Base;
                // Only Step feeds the slider; a UnitType with Step 5 gives data-slider-step='5'.
                step = unitType.Step;
            }

            // Must run before the slider markup is built. PREditorFor shares attributesDictionary
            // and adds the FieldDescription title and the annotation text, which the slider div
            // then copies into its own title.
            var edtiorForControl = PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.Number);

            // The slider id is the caller's Name attribute plus Slider, or the property name plus
            // Slider when no Name was given, so property Delay gives id DelaySlider. A missing
            // title formats as an empty title attribute.
            return MvcHtmlString.Create("<div class='col-sm-6 row '>")
                .Concat(MvcHtmlString.Create(
                string.Format(@"<div title='{4}' data-slider-step='{1}' data-slider-min='{2}' data-slider-max='{3}' class=""inlineSliderBar"" id=""{0}Slider""></div>", (attributesDictionary.Keys.Contains("Name")) ? attributesDictionary["Name"] : GetPropertyInfo(expression).Name, step, minValue, maxValue, attributesDictionary.Keys.Contains("title") ? attributesDictionary["title"] : null)))
            .Concat(((includeValidation) ? ValidationPlaceHolder(html, expression) : MvcHtmlString.Create("")))
            .Concat(MvcHtmlString.Create("</div>"))
            .Concat(MvcHtmlString.Create("<div class='col-sm-6 row '>"))
            .Concat(edtiorForControl)
            .Concat(MvcHtmlString.Create("</div>"));
        }

        /// <summary>
        /// DateTime overload. Options is a raw script object literal passed straight into the
        /// dateTimePickerOptions binding, so callers supply the braces themselves, e.g. { format:
        /// 'DD/MM/YYYY' }.
        /// </summary>
        public static MvcHtmlString PRDatePickerEditorFor<TModel>(this HtmlHelper<TModel> html, Expression<Func<TModel, DateTime>> expression,
            string bindTo, bool includeValidation = true, int? width = null, int? height = null, object bindings = null, object attributes = null,
            string options = "{ format: 'YYYY-MM-DD' }") {



            //Convert Dynamic values to Dictionary items
            var attributesDictionary = attributes as Dictionary<string, object> ?? (attributes != null ? ConvertGenericObjectToDictionary(attributes) : null);
            if (attributesDictionary == null) {
                attributesDictionary = new Dictionary<string, object>();
            }

            HandleTextEditorOptions(true, width, height, attributesDictionary);

            var bindingsDictionary = ParseBindings(bindings);
            if (bindingsDictionary == null) {
                bindingsDictionary = new Dictionary<string, object>();
            }

            // DictionaryToJson writes string values unquoted. bindTo and options must therefore
            // already be valid script, such as an observable name.
            bindingsDictionary.AddOrUpdate("dateTimePicker", bindTo);
            bindingsDictionary.AddOrUpdate("dateTimePickerOptions", options);
            bindingsDictionary.AddOrUpdate("valueUpdate", @"'afterkeydown'");
            if (includeValidation) {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.StringSingleLine)
                    .Concat(ValidationPlaceHolder(html, expression));
            } else {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.StringSingleLine);
            }

        }

        /// <summary>
        /// Nullable DateTime overload. It takes only a format and wraps it, so format 'DD/MM/YYYY'
        /// becomes the binding dateTimePickerOptions:{ format: 'DD/MM/YYYY' }.
        /// </summary>
        public static MvcHtmlString PRDatePickerEditorFor<TModel>(this HtmlHelper<TModel> html, Expression<Func<TModel, DateTime?>> expression,
            string bindTo, bool includeValidation = true, int? width = null, int? height = null, object bindings = null, object attributes = null,
            string format = "YYYY-MM-DD") {


            //Convert Dynamic values to Dictionary items
            var attributesDictionary = attributes as Dictionary<string, object> ?? (attributes != null ? ConvertGenericObjectToDictionary(attributes) : null);
            if (attributesDictionary == null) {
                attributesDictionary = new Dictionary<string, object>();
            }

            HandleTextEditorOptions(true, width, height, attributesDictionary);

            var bindingsDictionary = ParseBindings(bindings);
            if (bindingsDictionary == null) {
                bindingsDictionary = new Dictionary<string, object>();
            }

            bindingsDictionary.AddOrUpdate("dateTimePicker", bindTo);
            bindingsDictionary.AddOrUpdate("dateTimePickerOptions", "{ format: '" + format + "' }");
            bindingsDictionary.AddOrUpdate("valueUpdate", @"'afterkeydown'");

            if (includeValidation) {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.StringSingleLine)
                    .Concat(ValidationPlaceHolder(html, expression));
            } else {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.StringSingleLine);
            }
        }

        /// <summary>
        /// Numeric text box bound through the numeric binding. PREditorFor renders it with
        /// TextBoxFor, since InputType.Number has no branch of its own. It adds a
        /// numericMaskOptions binding when the property carries UnitType or Range.
        /// </summary>
        public static MvcHtmlString PRNumericEditorFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
                string bindTo, bool includeValidation = true, int? width = null, int? height = null, object bindings = null, object attributes = null) {

            //Convert Dynamic values to Dictionary items
            var attributesDictionary = attributes as Dictionary<string, object> ?? (attributes != null ? ConvertGenericObjectToDictionary(attributes) : null);
            if (attributesDictionary == null) {
                attributesDictionary = new Dictionary<string, object>();
            }

            HandleTextEditorOptions(false, width, height, attributesDictionary);


            // form-control is added only when the caller set no class. A caller class such as
            // 'narrow' is kept as it is, not extended as HandleTextEditorOptions would extend it
            // with roundCorners true.
            if (!attributesDictionary.ContainsKey("class")) {
                attributesDictionary.Add("class", "form-control");
            }


            var bindingsDictionary = ParseBindings(bindings);
            if (bindingsDictionary == null) {
                bindingsDictionary = new Dictionary<string, object>();
            }

            bindingsDictionary.AddOrUpdate("numeric", bindTo);
            bindingsDictionary.AddOrUpdate("valueUpdate", @"'afterkeydown'");


            if (includeValidation) {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.Number)
                    .Concat(ValidationPlaceHolder(html, expression));
            } else {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.Number);
            }
        }
        /// <summary>
        /// Renders a span whose data-bind sets up an editable binding on bindTo, with bindToKey as
        /// the pk. It carries the property's numeric mask options when the property has UnitType or
        /// Range attributes.
        /// </summary>
        public static MvcHtmlString PRNumericXEditableFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
                   string bindTo, string bindToKey, object bindings = null, object attributes = null) {

            //Convert Dynamic values to Dictionary items
            var attributesDictionary = attributes as Dictionary<string, object> ?? (attributes != null ? ConvertGenericObjectToDictionary(attributes) : null);
            if (attributesDictionary == null) {
                attributesDictionary = new Dictionary<string, object>();
            }

            HandleTextEditorOptions(false, null, null, attributesDictionary);


            var bindingsDictionary = ParseBindings(bindings);
            if (bindingsDictionary == null) {
                bindingsDictionary = new Dictionary<string, object>();
            }


            TagBuilder tb = new TagBuilder("span");
            foreach (var item in attributesDictionary) {
                // Attributes are copied into the tag here, before ParseDataAnnotations runs, so
                // the title and maxlength that pass adds never reach the span. Each attribute
                // value must be non-null, because ToString is called on it.
                tb.Attributes.Add(item.Key, item.Value.ToString());
            }

            string titleAdditions;
            UnitTypes unitType;
            ParseDataAnnotations(html, expression, ref bindingsDictionary, ref attributesDictionary, out titleAdditions, out unitType);

            StringBuilder dataBindOption = new StringBuilder();

            // The data-bind is assembled directly rather than through DictionaryToJson. For bindTo
            // Amount and bindToKey Id, with no annotations, it reads editable:Amount,
            // editableOptions:{ pk: Id, type: 'numeric' }. The doubled braces in the format
            // strings escape to single braces.
            dataBindOption.Append(string.Format("editable:{0}, ", bindTo));

            // The entry exists only when ParseDataAnnotations found UnitType or Range on the
            // property. Dictionary keys are unique, so First returns the single match.
            if (bindingsDictionary.Where(a => a.Key == "numericMaskOptions").Any()) {
                var numericOptions = bindingsDictionary.Where(a => a.Key == "numericMaskOptions").First();
                dataBindOption.Append(string.Format("editableOptions:{{ pk: {0}, type: 'numeric', numericMaskOptions: {1} }}", bindToKey, numericOptions.Value.AsRawJson()));
            } else {
                dataBindOption.Append(string.Format("editableOptions:{{ pk: {0}, type: 'numeric' }}", bindToKey));
            }
            tb.Attributes.Add("data-bind", dataBindOption.ToString());
            return MvcHtmlString.Create(tb.ToString());
        }

        /// <summary>
        /// Password input. Attributes are read only through their public properties into a new
        /// dictionary, so callers pass an anonymous object such as new { placeholder = "x" }, and
        /// the object passed in is not modified.
        /// </summary>
        public static MvcHtmlString PRPasswordEditorFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
            bool roundCorners = true, bool includeValidation = true, int? width = null, int? height = null, object bindings = null, object attributes = null) {


            var attributesDictionary = attributes != null ? ConvertGenericObjectToDictionary(attributes) : new Dictionary<string, object>();

            HandleTextEditorOptions(roundCorners, width, height, attributesDictionary);

            var bindingsDictionary = ParseBindings(bindings);
            if (bindingsDictionary == null) {
                bindingsDictionary = new Dictionary<string, object>();
            }


            // The inner quotes stay, because string values are written verbatim into data-bind,
            // giving valueUpdate:'afterkeydown'.
            bindingsDictionary.AddOrUpdate("valueUpdate", @"'afterkeydown'");
            if (includeValidation) {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.Password)
                    .Concat(ValidationPlaceHolder(html, expression));
            } else {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.Password);
            }
        }

        /// <summary>
        /// Single-line text box. It handles attributes as the password editor does, and adds
        /// autocomplete off unless the caller set autocomplete.
        /// </summary>
        public static MvcHtmlString PRTextBoxEditorFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
            bool roundCorners = true, bool includeValidation = true, int? width = null, int? height = null, object bindings = null, object attributes = null) {


            var attributesDictionary = attributes != null ? ConvertGenericObjectToDictionary(attributes) : new Dictionary<string, object>();
            if (!attributesDictionary.ContainsKey("autocomplete")) {
                attributesDictionary.Add("autocomplete", "off");
            }
            HandleTextEditorOptions(roundCorners, width, height, attributesDictionary);

            var bindingsDictionary = ParseBindings(bindings);
            if (bindingsDictionary == null) {
                bindingsDictionary = new Dictionary<string, object>();
            }

            bindingsDictionary.AddOrUpdate("valueUpdate", @"'afterkeydown'");

            if (includeValidation) {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.StringSingleLine)
                    .Concat(ValidationPlaceHolder(html, expression));
            } else {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.StringSingleLine);
            }
        }

        /// <summary>
        /// Multi-line text area. Its signature limits it to string properties, so
        /// ParseDataAnnotations takes its string branch and may add maxlength from StringLength.
        /// </summary>
        public static MvcHtmlString PRTextAreaEditorFor<TModel>(this HtmlHelper<TModel> html, Expression<Func<TModel, string>> expression,
            bool roundCorners = true, bool includeValidation = true, int? width = null, int? height = null, object bindings = null, object attributes = null) {

            //Convert Dynamic values to Dictionary items
            var attributesDictionary = attributes != null ? ConvertGenericObjectToDictionary(attributes) : new Dictionary<string, object>();

            HandleTextEditorOptions(roundCorners, width, height, attributesDictionary);

            var bindingsDictionary = ParseBindings(bindings);
            if (bindingsDictionary == null) {
                bindingsDictionary = new Dictionary<string, object>();
            }

            bindingsDictionary.AddOrUpdate("valueUpdate", "'afterkeydown'");
            if (includeValidation) {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.StringMultiLine)
                    .Concat(ValidationPlaceHolder(html, expression));
            } else {
                return PREditorFor(html, expression, bindingsDictionary, attributesDictionary, InputType.StringMultiLine);
            }
        }


        /// <summary>
        /// Adds styling attributes to the given dictionary in place. With roundCorners true, class
        /// 'wide' becomes 'wide form-control'. Width 200 and height 30 with no existing style give
        /// style 'width:200px;height:30px;'.
        /// </summary>
        private static void HandleTextEditorOptions(bool roundCorners, int? width, int? height, Dictionary<string, object> attributesDictionary) {
            if (roundCorners) {
                if (attributesDictionary.Keys.Contains("class")) {
                    attributesDictionary["class"] = attributesDictionary["class"] + " form-control";
                } else {
                    attributesDictionary.Add("class", "form-control");
                }
            }

            if (width != null) {
                if (attributesDictionary.Keys.Contains("style")) {
                    // Existing style text is appended to without a separator, so a caller style
                    // needs a trailing semicolon for the added width rule to stand apart.
                    attributesDictionary["style"] = attributesDictionary["style"] + "width:" + ((Int32)width).ToString() + "px;";
                } else {
                    attributesDictionary.Add("style", "width:" + ((Int32)width).ToString() + "px;");
                }
            }

            if (height != null) {
                if (attributesDictionary.Keys.Contains("style")) {
                    attributesDictionary["style"] = attributesDictionary["style"] + "height:" + ((Int32)height).ToString() + "px;";
                } else {
                    attributesDictionary.Add("style", "height:" + ((Int32)height).ToString() + "px;");
                }
            }
        }

        /// <summary>
        /// Shared final step of the text-style editors. It completes both dictionaries from the
        /// property's annotations and serializes the bindings into data-bind. It then merges the
        /// annotation text into the title, picks the HtmlHelper renderer by inputType and appends
        /// the unit span.
        /// </summary>
        private static MvcHtmlString PREditorFor<TModel, TValue>(HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
            Dictionary<string, object> bindings, Dictionary<string, object> attributes, InputType inputType) {
            string titleAdditions;
            UnitTypes unitType;
            ParseDataAnnotations(html, expression, ref bindings, ref attributes, out titleAdditions, out unitType);

            ParsePlaceHolder(html, expression, ref bindings, ref attributes);

            attributes.Add("data-bind", DictionaryToJson(bindings));

            // A title from the caller or from FieldDescription is extended with the annotation
            // text. Title 'Timeout' plus ' Increments by 5 s. ' gives 'Timeout.   Increments by 5
            // s. ', because the added text starts with its own space. A title already ending in a
            // period gets only the two spaces.
            if (attributes.Keys.Contains("title") && !String.IsNullOrEmpty(titleAdditions)) {
                // An empty title is replaced outright by the annotation text.
                if (String.IsNullOrEmpty(attributes["title"].ToString())) {
                    attributes["title"] = titleAdditions;
                } else {
                    if (attributes["title"].ToString().Trim().Last() == '.') {
                        attributes["title"] = attributes["title"] + "  " + titleAdditions;
                    } else {
                        attributes["title"] = attributes["title"] + ".  " + titleAdditions;
                    }
                }
            } else if (!String.IsNullOrEmpty(titleAdditions)) {
                attributes.Add("title", titleAdditions);
            }

            MvcHtmlString unitAppened = MvcHtmlString.Create(null);
            if (unitType != UnitTypes.Generic) {
                unitAppened = MvcHtmlString.Create(@"<span class='unit'>" + GetUnitShortForm(unitType) + "</span>");
            } else {
                unitAppened = MvcHtmlString.Create(null);
            }

            // Number and any other input type fall through to the TextBoxFor call at the end.
            if (inputType == InputType.StringSingleLine) {
                return html.TextBoxFor(expression, attributes).Concat(unitAppened);
            }
            if (inputType == InputType.StringMultiLine) {
                return html.TextAreaFor(expression, attributes).Concat(unitAppened);
            }
            if (inputType == InputType.Password) {
                return html.PasswordFor(expression, attributes).Concat(unitAppened);
            }

            return html.TextBoxFor(expression, attributes).Concat(unitAppened);
        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Writes a binding dictionary as comma-separated key:value pairs in data-bind syntax, not
        /// strict JSON. Strings and nulls go in verbatim and act as script expressions, primitives
        /// are lower-cased so True becomes true, and nested dictionaries recurse inside braces. For
        /// example, numeric 'Amount' and valueUpdate "'afterkeydown'" become
        /// numeric:Amount,valueUpdate:'afterkeydown'.
        /// </summary>
        private static string DictionaryToJson(Dictionary<string, object> bindingsDic) {
            StringBuilder json = new StringBuilder();

            foreach (var key in bindingsDic.Keys) {
                json.Append(key);
                json.Append(":");
                if (bindingsDic[key] == null || bindingsDic[key].GetType() == typeof(string)) {
                    json.AppendFormat("{0}", bindingsDic[key]);
                } else if (bindingsDic[key].GetType().IsPrimitive) {
                    json.Append(bindingsDic[key].ToString().ToLower());
                } else if (bindingsDic[key] is Dictionary<string, object>) {
                    json.Append("{ ");
                    json.Append(DictionaryToJson((Dictionary<string, object>)bindingsDic[key]));
                    json.Append(" }");
                }

                json.Append(",");
            }

            // Drops the trailing comma; an empty dictionary yields an empty string.
            if (json.Length > 0) {
                json.Remove(json.Length - 1, 1);
            }

            return json.ToString();
        }

        /// <summary>
        /// Collects the public properties of each non-null argument into one dictionary. When a
        /// single null object is passed, it arrives as a one-element array holding null, so the
        /// result is an empty dictionary, not null.
        /// </summary>
        private static Dictionary<string, object> ParseBindings(params object[] bindings) {
            //Convert Dynamic values to Dictionary items

            var dictResult = new Dictionary<string, object>();

            foreach (var binding in bindings) {
                if (binding != null) {
                    var properties = binding.GetType().GetProperties();
                    foreach (var prop in properties) {
                        dictResult.AddOrUpdate(prop.Name, ParseBindingValue(prop, binding));
                    }
                }
            }
            return dictResult;
        }

        /// <summary>
        /// Primitives and strings become their ToString text, booleans lower-cased to JavaScript
        /// true/false. Generic types, which include
        /// anonymous objects, are expanded recursively into a nested dictionary. Any other type,
        /// and any null, becomes null.
        /// </summary>
        private static object ParseBindingValue(PropertyInfo prop, object binding) {
            object val = prop.GetValue(binding, null);
            if (val != null) {
                if (prop.PropertyType.IsPrimitive || prop.PropertyType == typeof(string)) {
                    string format = "{0}";
                    if (prop.PropertyType == typeof(string)) {
                        format = "{0}";
                    }
                    return String.Format(format, val is bool ? val.ToString().ToLower() : val.ToString());
                } else if (prop.PropertyType.IsGenericType) {
                    var dictSubResult = new Dictionary<string, object>();
                    // Sub-properties come from the value's runtime type. A nested anonymous object
                    // such as numeric = new { min = 0 } becomes a nested dictionary with min
                    // mapped to "0".
                    foreach (var subProp in val.GetType().GetProperties()) {
                        dictSubResult.AddOrUpdate(subProp.Name,
                            ParseBindingValue(subProp, val));
                    }
                    return dictSubResult;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets placeholder only when the selected property is typed string and carries
        /// PlaceHolder. The PlaceHolder Value is HTML-encoded first and wrapped as an
        /// MvcHtmlString.
        /// </summary>
        private static void ParsePlaceHolder<TModel, TValue>(HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
            ref Dictionary<string, object> bindings, ref Dictionary<string, object> attributes) {

            var prop = GetPropertyInfo(expression);
            if (typeof(TValue) == typeof(string)) {
                var ph = prop.GetCustomAttributes(typeof(PlaceHolderAttribute), true).FirstOrDefault()
                    as PlaceHolderAttribute;
                if (ph != null) {


                    attributes.AddOrUpdate("placeholder", MvcHtmlString.Create(html.Encode(ph.Value)));
                }
            }
        }

        /// <summary>
        /// Reads validation annotations off the selected property. The string branch handles
        /// StringLength, and every other TValue, DateTime and bool included, takes the numeric
        /// branch, which looks at UnitType and Range. When no annotation applies, titleAdditions
        /// stays empty and unitType stays Generic.
        /// </summary>
        private static void ParseDataAnnotations<TModel, TValue>(HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
             ref Dictionary<string, object> bindings, ref Dictionary<string, object> attributes, out string titleAdditions, out UnitTypes unitType) {

            var prop = GetPropertyInfo(expression);
            titleAdditions = string.Empty;
            unitType = UnitTypes.Generic;
            var fieldDesc = prop.GetCustomAttributes(typeof(FieldDescriptionAttribute), true).FirstOrDefault() as FieldDescriptionAttribute;
            if (fieldDesc != null) {
                // The description is HTML-encoded. Because this uses Add, a caller-supplied title
                // combined with a FieldDescription on the property makes it throw
                // ArgumentException.
                attributes.Add("title", html.Encode(fieldDesc.Description));
            }

            if (typeof(TValue) == typeof(string)) {
                var stringLength = prop.GetCustomAttributes(typeof(StringLengthAttribute), true).FirstOrDefault()
                    as StringLengthAttribute;
                if (stringLength != null) {
                    attributes.AddOrUpdate("maxlength", stringLength.MaximumLength);
                    // StringLength(50, MinimumLength = 2) gives maxlength 50 and ' Accepts 2 to 50
                    // characters. '. Equal bounds such as 8 and 8 give ' Accepts 8 characters. '.
                    if (stringLength.MinimumLength == (stringLength.MaximumLength)) {
                        titleAdditions += String.Format(" Accepts {0} characters. ", stringLength.MinimumLength);
                    } else {
                        titleAdditions += String.Format(" Accepts {0} to {1} characters. ", stringLength.MinimumLength, stringLength.MaximumLength);
                    }
                }
            } else {
                // Options gathered here are attached as one nested binding, which DictionaryToJson
                // writes as numericMaskOptions:{ ... }.
                var numericOptions = new Dictionary<string, object>();

                string unitTypeNames = null;

                var unitChecker = prop.GetCustomAttributes(typeof(UnitTypeAttribute), true).FirstOrDefault()
                    as UnitTypeAttribute;

                if (unitChecker != null) {
                    unitTypeNames = GetUnitShortForm(unitChecker.UnitType);
                    unitType = unitChecker.UnitType;

                    numericOptions.AddOrUpdate("step", (unitChecker != null) ? unitChecker.Step : 1);
                    numericOptions.AddOrUpdate("numericBase", (unitChecker != null) ? unitChecker.Base : 1);
                    // The unit is written as a quoted script string such as 'min', or as '' for
                    // Generic.
                    numericOptions.AddOrUpdate("unitType", (unitType == UnitTypes.Generic) ? "''" : "'" + unitTypeNames + "'");

                    // UnitType Minutes with Step 5 adds ' Increments by 5 min. '.
                    titleAdditions += String.Format(" Increments by {0} {1}. ", unitChecker.Step, unitTypeNames);
                }

                var rangeChecker = prop.GetCustomAttributes(typeof(RangeAttribute), true).FirstOrDefault()
                    as RangeAttribute;

                if (rangeChecker != null) {
                    numericOptions.AddOrUpdate("min", rangeChecker.Minimum);
                    numericOptions.AddOrUpdate("max", rangeChecker.Maximum);
                    // Range(0, 60) on that property adds ' Valid values are 0 min to 60 min. '.
                    // Without UnitType the unit slots are empty, leaving double spaces.
                    titleAdditions += String.Format(" Valid values are {0} {2} to {1} {2}. ", rangeChecker.Minimum, rangeChecker.Maximum, unitTypeNames);
                }

                // Uses Add, so this throws if the caller's bindings already contain
                // numericMaskOptions.
                if (numericOptions.Keys.Count > 0) {
                    bindings.Add("numericMaskOptions", numericOptions);
                }

            }

        }

        /// <summary>
        /// Maps a unit to the suffix shown in unit spans, titles and mask options.
        /// </summary>
        private static string GetUnitShortForm(UnitTypes unitType) {
            switch (unitType) {
                case UnitTypes.Days: {
                        return "days";

                    }
                case UnitTypes.Hours: {
                        return "hr";

                    }
                case UnitTypes.MilliSeconds: {
                        return "ms";

                    }
                case UnitTypes.Minutes: {
                        return "min";

                    }
                case UnitTypes.Months: {
                        return "months";

                    }
                case UnitTypes.Seconds: {
                        return "s";

                    }
                case UnitTypes.Years: {
                        return "years";

                    }
                // Generic and any unit not listed give null, which renders as empty text.
                default: {
                        return null;
                    }
            }
        }
        /// <summary>
        /// Copies each public property of an anonymous object into a new dictionary, keeping the
        /// raw value. ParseBindings, by contrast, converts values to strings or nested
        /// dictionaries.
        /// </summary>
        private static Dictionary<string, object> ConvertGenericObjectToDictionary(object genericObj) {
            var dictResult = new Dictionary<string, object>();

            foreach (var prop in genericObj.GetType().GetProperties()) {
                dictResult.Add(prop.Name, prop.GetValue(genericObj, null));
            }

            return dictResult;
        }

        /// <summary>
        /// Resolves the PropertyInfo behind a lambda such as m =&gt; m.Timeout so that its custom
        /// attributes can be read. The body must access a property declared on the accessed
        /// expression's type or a base of it; otherwise an exception is thrown.
        /// </summary>
        private static PropertyInfo GetPropertyInfo<TSource, TProperty>(
            Expression<Func<TSource, TProperty>> propertyLambda) {
            Type type = ((MemberExpression)propertyLambda.Body).Expression.Type;

            var member = propertyLambda.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException(string.Format(
                    "Expression '{0}' refers to a method, not a property.",
                    propertyLambda.ToString()));

            var propInfo = member.Member as PropertyInfo;
            if (propInfo == null)
                throw new ArgumentException(string.Format(
                    "Expression '{0}' refers to a field, not a property.",
                    propertyLambda.ToString()));

            // For m => m.Inner.Value the checked type is Inner's type, the expression the member
            // is read from, not the model type.
            if (type != propInfo.ReflectedType &&
                !type.IsSubclassOf(propInfo.ReflectedType))
                throw new ArgumentException(string.Format(
                    "Expresion '{0}' refers to a property that is not from type {1}.",
                    propertyLambda.ToString(),
                    type));

            return propInfo;
        }
        #endregion
    }
}
