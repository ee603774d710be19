// Stands in for ServiceStack v3's service dispatch: finds the route, binds the request DTO, runs
// the request filters, calls Get/Post/Put/Delete/Any on a new service and writes the result.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Validation;
using ServiceStack.WebHost.Endpoints.Extensions;
using ServiceStack.WebHost.Endpoints.Support;

namespace ServiceStack.WebHost.Endpoints
{
	public class ServiceController
	{
		private static readonly string[] HandlerNames = { "GET", "POST", "PUT", "DELETE", "PATCH", "OPTIONS", "ANY" };

		private readonly AppHostHttpListenerBase appHost;
		private readonly Dictionary<Type, Dictionary<string, MethodInfo>> handlers = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		public ServiceController(AppHostHttpListenerBase appHost)
		{
			this.appHost = appHost;
		}

		public IEnumerable<Type> RequestTypes
		{
			get { return this.handlers.Keys; }
		}

		public void RegisterServicesIn(Assembly assembly)
		{
			foreach (var type in ServiceRoutes.LoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract && typeof(IService).IsAssignableFrom(t)))
				RegisterService(type);
		}

		/// <summary>Each public Get/Post/Put/Delete/Any(TRequest) of serviceType handles TRequest for that verb.</summary>
		public void RegisterService(Type serviceType)
		{
			foreach (var method in serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				var verb = method.Name.ToUpperInvariant();
				var parameters = method.GetParameters();
				if (!HandlerNames.Contains(verb) || parameters.Length != 1 || method.IsGenericMethodDefinition)
					continue;
				var requestType = parameters[0].ParameterType;
				Dictionary<string, MethodInfo> byVerb;
				if (!this.handlers.TryGetValue(requestType, out byVerb))
					this.handlers[requestType] = byVerb = new Dictionary<string, MethodInfo>();
				byVerb[verb] = method;
			}
		}

		private MethodInfo FindHandler(Type requestType, string verb)
		{
			Dictionary<string, MethodInfo> byVerb;
			if (!this.handlers.TryGetValue(requestType, out byVerb))
				return null;
			MethodInfo method;
			if (byVerb.TryGetValue(verb.ToUpperInvariant(), out method) || byVerb.TryGetValue("ANY", out method))
				return method;
			return null;
		}

		public void Execute(IHttpRequest httpReq, IHttpResponse httpRes)
		{
			object requestDto = null;
			try
			{
				SessionFeature.AddSessionIdCookies(httpReq, httpRes);

				Dictionary<string, string> pathValues;
				var restPath = this.appHost.Routes.Find(httpReq.HttpMethod, httpReq.PathInfo, out pathValues);
				if (restPath == null)
				{
					var physicalPath = Path.Combine(EndpointHost.VirtualPathProvider.RootDirectory.RealPath, httpReq.PathInfo.TrimStart('/'));
					foreach (var resolver in this.appHost.CatchAllHandlers)
					{
						var handler = resolver(httpReq.HttpMethod, httpReq.PathInfo, physicalPath);
						if (handler != null)
						{
							handler.ProcessRequest(httpReq, httpRes, null);
							return;
						}
					}
					httpRes.StatusCode = 404;
					httpRes.ContentType = "text/plain";
					httpRes.Write("Handler for Request not found: " + httpReq.HttpMethod + " " + httpReq.PathInfo);
					return;
				}

				requestDto = RequestBinder.Bind(restPath.RequestType, httpReq, pathValues);
				httpReq.Items["__requestDto"] = requestDto;

				var method = FindHandler(restPath.RequestType, httpReq.HttpMethod);
				if (!RunRequestFilters(httpReq, httpRes, requestDto, method))
					return;

				if (method == null)
				{
					throw new HttpError(HttpStatusCode.MethodNotAllowed, "NotImplementedException",
						"Could not find method named " + httpReq.HttpMethod + "(" + restPath.RequestType.Name + ") or Any(" + restPath.RequestType.Name + ")");
				}

				var service = this.appHost.Container.CreateAutoWired(method.ReflectedType);
				var serviceBase = service as Service;
				if (serviceBase != null)
					serviceBase.RequestContext = new RequestContext(httpReq, httpRes);
				object result;
				try
				{
					result = method.Invoke(service, new[] { requestDto });
				}
				catch (TargetInvocationException ex)
				{
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
					throw;
				}
				finally
				{
					var disposable = service as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}

				httpRes.WriteToResponse(httpReq, result);
			}
			catch (Exception ex)
			{
				if (!httpRes.IsClosed)
					WriteError(httpRes, httpReq, requestDto, ex);
			}
		}

		/// <summary>
		/// Runs the filter attributes (of the request DTO, the service class and the handler method)
		/// with a negative Priority, then the global request filters, then the other attributes;
		/// false once a filter has closed the response.
		/// </summary>
		private bool RunRequestFilters(IHttpRequest httpReq, IHttpResponse httpRes, object requestDto, MethodInfo method)
		{
			var attributes = requestDto.GetType().GetCustomAttributes(true).OfType<IHasRequestFilter>();
			if (method != null)
			{
				attributes = attributes
					.Concat(method.ReflectedType.GetCustomAttributes(true).OfType<IHasRequestFilter>())
					.Concat(method.GetCustomAttributes(true).OfType<IHasRequestFilter>());
			}
			var filters = attributes.Select(a => a.Copy()).OrderBy(a => a.Priority).ToList();

			foreach (var filter in filters.Where(f => f.Priority < 0))
			{
				filter.RequestFilter(httpReq, httpRes, requestDto);
				if (httpRes.IsClosed)
					return false;
			}
			foreach (var filter in this.appHost.RequestFilters.ToList())
			{
				filter(httpReq, httpRes, requestDto);
				if (httpRes.IsClosed)
					return false;
			}
			foreach (var filter in filters.Where(f => f.Priority >= 0))
			{
				filter.RequestFilter(httpReq, httpRes, requestDto);
				if (httpRes.IsClosed)
					return false;
			}
			return true;
		}

		/// <summary>Status from the exception (HttpError's own; 400 for bad arguments; 403 for refused access; else 500), body the response DTO with its ResponseStatus.</summary>
		internal static void WriteError(IHttpResponse httpRes, IHttpRequest httpReq, object requestDto, Exception ex)
		{
			var httpError = ex as HttpError;
			int statusCode;
			if (httpError != null)
				statusCode = (int)httpError.StatusCode;
			else if (ex is ArgumentException || ex is JsonException || ex is FormatException || ex is InvalidCastException)
				statusCode = 400;
			else if (ex is UnauthorizedAccessException)
				statusCode = 403;
			else if (ex is NotImplementedException || ex is NotSupportedException)
				statusCode = 405;
			else
				statusCode = 500;

			var status = new ResponseStatus
			{
				ErrorCode = httpError != null ? httpError.ErrorCode : ex.GetType().Name,
				Message = ex.Message
			};
			httpRes.StatusCode = statusCode;
			httpRes.WriteToResponse(httpReq, DtoUtils.CreateErrorResponse(requestDto, status));
		}
	}

	/// <summary>Fills a request DTO from the JSON body, then the query string, the form and the path.</summary>
	public static class RequestBinder
	{
		public static object Bind(Type requestType, IHttpRequest httpReq, Dictionary<string, string> pathValues)
		{
			var requestDto = Activator.CreateInstance(requestType);

			var contentType = httpReq.ContentType ?? "";
			if (contentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				var body = httpReq.GetRawBody();
				if (!string.IsNullOrWhiteSpace(body))
					JsonConvert.PopulateObject(body, requestDto);
			}

			SetValues(requestDto, httpReq.QueryString);
			SetValues(requestDto, httpReq.FormData);
			if (pathValues != null)
			{
				foreach (var pair in pathValues)
					SetValue(requestDto, pair.Key, pair.Value);
			}
			return requestDto;
		}

		private static void SetValues(object requestDto, NameValueCollection values)
		{
			if (values == null)
				return;
			foreach (string key in values.AllKeys)
			{
				if (key != null)
					SetValue(requestDto, key, values[key]);
			}
		}

		private static void SetValue(object requestDto, string name, string value)
		{
			var property = requestDto.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (property == null || !property.CanWrite || property.GetIndexParameters().Length > 0)
				return;
			try
			{
				property.SetValue(requestDto, ConvertValue(value, property.PropertyType), null);
			}
			catch (Exception ex)
			{
				throw new ArgumentException("Could not bind '" + value + "' to " + property.Name + " (" + property.PropertyType.Name + ")", property.Name, ex);
			}
		}

		public static object ConvertValue(string value, Type type)
		{
			if (type == typeof(string) || type == typeof(object))
				return value;

			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				return string.IsNullOrEmpty(value) ? null : ConvertValue(value, underlying);

			if (type.IsEnum)
				return Enum.Parse(type, value, true);

			var trimmed = (value ?? "").Trim();
			Type elementType = null;
			if (type.IsArray)
				elementType = type.GetElementType();
			else if (type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
				elementType = type.GetGenericArguments()[0];
			if (elementType != null)
			{
				// A value starting with [ is read as JSON here, so its strings need quotes.
				// ServiceStack reads query and form values as JSV, where [a,b] is a list of two
				// strings.
				if (trimmed.StartsWith("["))
					return JsonConvert.DeserializeObject(trimmed, type);
				var items = trimmed.Length == 0 ? new string[0] : trimmed.Split(',');
				var array = Array.CreateInstance(elementType, items.Length);
				for (var i = 0; i < items.Length; i++)
					array.SetValue(ConvertValue(items[i], elementType), i);
				if (type.IsArray)
					return array;
				return Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(elementType) : type, array);
			}

			var converter = TypeDescriptor.GetConverter(type);
			if (converter.CanConvertFrom(typeof(string)))
				return converter.ConvertFromInvariantString(value);

			// Other types are read as JSON here. ServiceStack reads such values as JSV.
			return JsonConvert.DeserializeObject(value, type);
		}
	}
}
