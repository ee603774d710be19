// Stands in for ServiceStack v3 ServiceStack.Common.Web: HttpResult and HttpError.
using System;
using System.Collections.Generic;
using System.Net;

namespace ServiceStack.Common.Web
{
	/// <summary>A response written as given: body, content type, status and headers.</summary>
	public class HttpResult
	{
		public HttpResult()
		{
			this.StatusCode = HttpStatusCode.OK;
			this.Headers = new Dictionary<string, string>();
		}

		public HttpResult(object response)
			: this()
		{
			this.Response = response;
		}

		public HttpResult(object response, string contentType)
			: this(response)
		{
			this.ContentType = contentType;
		}

		public HttpResult(byte[] responseBytes)
			: this((object)responseBytes)
		{
		}

		public HttpResult(byte[] responseBytes, string contentType)
			: this((object)responseBytes, contentType)
		{
		}

		public HttpResult(string responseText, string contentType)
			: this((object)responseText, contentType)
		{
		}

		public object Response { get; set; }
		public string ContentType { get; set; }
		public HttpStatusCode StatusCode { get; set; }
		public string StatusDescription { get; set; }
		public Dictionary<string, string> Headers { get; private set; }
	}

	/// <summary>Thrown (or returned) to answer with the given status and a ResponseStatus body.</summary>
	public class HttpError : Exception
	{
		public HttpError(HttpStatusCode statusCode, string errorMessage)
			: this(statusCode, statusCode.ToString(), errorMessage)
		{
		}

		public HttpError(HttpStatusCode statusCode, string errorCode, string errorMessage)
			: base(errorMessage ?? errorCode)
		{
			this.StatusCode = statusCode;
			this.ErrorCode = errorCode;
		}

		public HttpStatusCode StatusCode { get; set; }
		public string ErrorCode { get; set; }
	}
}
