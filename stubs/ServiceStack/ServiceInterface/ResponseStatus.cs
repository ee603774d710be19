// Stands in for ServiceStack v3 ServiceStack.ServiceInterface.ServiceModel: the error part of
// response DTOs.
using System.Collections.Generic;

namespace ServiceStack.ServiceInterface.ServiceModel
{
	public class ResponseStatus
	{
		public string ErrorCode { get; set; }
		public string Message { get; set; }
		public string StackTrace { get; set; }
		public List<ResponseError> Errors { get; set; }
	}

	public class ResponseError
	{
		public string ErrorCode { get; set; }
		public string FieldName { get; set; }
		public string Message { get; set; }
	}

	/// <summary>Written for a failed request whose DTO has no matching {Name}Response type.</summary>
	public class ErrorResponse
	{
		public ResponseStatus ResponseStatus { get; set; }
	}
}
