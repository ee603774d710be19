// Stands in for ServiceStack v3 ServiceStack.WebHost.Endpoints.Extensions: writing a result to
// the response (HttpResult as given, HttpError with its status, anything else as JSON).
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Validation;

namespace ServiceStack.WebHost.Endpoints.Extensions
{
	public static class HttpResponseExtensions
	{
		public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
		{
			Converters = { new StringEnumConverter() }
		};

		/// <summary>Writes result and closes the response; nothing is written to a closed response.</summary>
		public static void WriteToResponse(this IHttpResponse httpRes, IHttpRequest httpReq, object result)
		{
			if (httpRes.IsClosed)
				return;

			var httpError = result as HttpError;
			if (httpError != null)
			{
				httpRes.StatusCode = (int)httpError.StatusCode;
				object requestDto;
				httpReq.Items.TryGetValue("__requestDto", out requestDto);
				result = DtoUtils.CreateErrorResponse(requestDto, new ResponseStatus { ErrorCode = httpError.ErrorCode, Message = httpError.Message });
			}

			var httpResult = result as HttpResult;
			if (httpResult != null)
			{
				httpRes.StatusCode = (int)httpResult.StatusCode;
				if (httpResult.StatusDescription != null)
					httpRes.StatusDescription = httpResult.StatusDescription;
				foreach (var header in httpResult.Headers)
					httpRes.AddHeader(header.Key, header.Value);
				if (httpResult.ContentType != null)
					httpRes.ContentType = httpResult.ContentType;
				result = httpResult.Response;

				var bytes = result as byte[];
				var text = result as string;
				var stream = result as Stream;
				if (bytes != null)
					httpRes.OutputStream.Write(bytes, 0, bytes.Length);
				else if (text != null)
					httpRes.Write(text);
				else if (stream != null)
					stream.CopyTo(httpRes.OutputStream);
				else if (result != null)
					WriteJson(httpRes, result);
				httpRes.Close();
				return;
			}

			// This stub always writes JSON. ServiceStack picks the format from the Accept header
			// or a format query value.
			if (result != null)
				WriteJson(httpRes, result);
			httpRes.Close();
		}

		private static void WriteJson(IHttpResponse httpRes, object result)
		{
			if (httpRes.ContentType == null)
				httpRes.ContentType = "application/json; charset=utf-8";
			httpRes.Write(JsonConvert.SerializeObject(result, JsonSettings));
		}

		public static void Write(this IHttpResponse httpRes, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			httpRes.OutputStream.Write(bytes, 0, bytes.Length);
		}
	}
}
