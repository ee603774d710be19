// Stands in for ServiceStack v3 ServiceStack.WebHost.Endpoints.Support.EndpointHandlerBase: a
// handler that takes requests no route takes (AppHost.CatchAllHandlers).
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints.Extensions;

namespace ServiceStack.WebHost.Endpoints.Support
{
	public abstract class EndpointHandlerBase
	{
		public abstract object CreateRequest(IHttpRequest request, string operationName);

		public abstract object GetResponse(IHttpRequest httpReq, IHttpResponse httpRes, object request);

		/// <summary>By default: CreateRequest, GetResponse, and the response written out.</summary>
		public virtual void ProcessRequest(IHttpRequest httpReq, IHttpResponse httpRes, string operationName)
		{
			var request = CreateRequest(httpReq, operationName);
			var response = GetResponse(httpReq, httpRes, request);
			httpRes.WriteToResponse(httpReq, response);
		}
	}
}
