/*
 * ServiceStack request filter that, for an authenticated session with a tenant, calls the hub
 * method named by Method on every client in that tenant's 'All' group. It passes the local time
 * and the request's HTTP method and path.
 */
using System;
using Microsoft.AspNet.SignalR;
using ProtectorNet.WebServices;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using IHttpRequest = ServiceStack.ServiceHost.IHttpRequest;

namespace ProtectorNet.RealTime
{
	public class IncomingHubAttribute : Attribute, IHasRequestFilter
	{
		public string Name { get; set; }
		public string Method { get; set; }

		public void RequestFilter(IHttpRequest req, IHttpResponse res, object requestDto)
		{
			// Without both Name and Method set, or without an authenticated session that has a
			// tenant, the filter does nothing and the request goes on.
			if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Method)) {
				return;
			}

			var session = req.GetSession() as HCCustomSession;

			if (session == null || !session.IsAuthenticated || session.Tenant == null) {
				return;
			}

			var hubContext = GlobalHost.ConnectionManager.GetHubContext(Name);

			if (hubContext != null) {
				var groupName = "tenant::" + session.Tenant.Id + "::All";
				hubContext.Clients.Group(groupName).Invoke(Method, new { time = DateTime.Now.ToString("G"), request = req.HttpMethod + " " + req.PathInfo });
			}
		}

		public IHasRequestFilter Copy()
		{
			// Hands back this same instance, so the copy shares its Name and Method.
			return this;
		}

		public int Priority
		{
			get { return -1; }
		}
	}
}
