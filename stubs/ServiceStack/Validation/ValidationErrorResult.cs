// Stands in for ServiceStack v3 ServiceStack.Validation: validation error results and the error
// response built from them (DtoUtils.CreateErrorResponse).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ServiceStack.Common.Web;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ServiceStack.Validation
{
	public class ValidationErrorField
	{
		public ValidationErrorField(string errorCode, string fieldName, string errorMessage)
		{
			this.ErrorCode = errorCode;
			this.FieldName = fieldName;
			this.ErrorMessage = errorMessage;
		}

		public string ErrorCode { get; set; }
		public string FieldName { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class ValidationErrorResult
	{
		public ValidationErrorResult()
			: this(new List<ValidationErrorField>())
		{
		}

		public ValidationErrorResult(List<ValidationErrorField> errors)
		{
			this.Errors = errors ?? new List<ValidationErrorField>();
		}

		public List<ValidationErrorField> Errors { get; set; }

		public bool IsValid
		{
			get { return this.Errors.Count == 0; }
		}

		/// <summary>The code of the first error.</summary>
		public string ErrorCode
		{
			get { return this.Errors.Select(e => e.ErrorCode).FirstOrDefault(); }
		}

		/// <summary>The message of the first error.</summary>
		public string ErrorMessage
		{
			get { return this.Errors.Select(e => e.ErrorMessage).FirstOrDefault(); }
		}
	}

	public static class DtoUtils
	{
		/// <summary>
		/// The response DTO for request (the type named {RequestType}Response beside it, else
		/// ErrorResponse) with its ResponseStatus filled from the validation errors, answered as 400.
		/// </summary>
		public static object CreateErrorResponse(this object request, ValidationErrorResult validationError)
		{
			var status = new ResponseStatus
			{
				ErrorCode = validationError.ErrorCode,
				Message = validationError.ErrorMessage,
				Errors = validationError.Errors.Select(e => new ResponseError { ErrorCode = e.ErrorCode, FieldName = e.FieldName, Message = e.ErrorMessage }).ToList()
			};
			return new HttpResult(CreateErrorResponse(request, status)) { StatusCode = HttpStatusCode.BadRequest };
		}

		public static object CreateErrorResponse(object request, ResponseStatus status)
		{
			if (request != null)
			{
				var requestType = request.GetType();
				var responseType = requestType.Assembly.GetType(requestType.FullName + "Response");
				var statusProperty = responseType == null ? null : responseType.GetProperty("ResponseStatus");
				if (statusProperty != null && statusProperty.CanWrite && statusProperty.PropertyType == typeof(ResponseStatus)
					&& !responseType.IsAbstract && responseType.GetConstructor(Type.EmptyTypes) != null)
				{
					var response = Activator.CreateInstance(responseType);
					statusProperty.SetValue(response, status, null);
					return response;
				}
			}
			return new ErrorResponse { ResponseStatus = status };
		}
	}
}
