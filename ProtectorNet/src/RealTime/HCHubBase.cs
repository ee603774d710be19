/*
 * Base for hubs that loads the caller's HCCustomSession from the cache on first access and, when a
 * connection opens, adds it to SignalR groups named from the session's tenant, customer,
 * partitions and permissions. Other code can then reach a whole tenant, one customer or one
 * partition permission by those group names.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using ProtectorNet.WebServices;

namespace ProtectorNet.RealTime
{
	public abstract class HCHubBase : Hub
	{
		/// <summary>
		/// Kept per hub instance; it stays null, and the lookup is retried on each read, until an
		/// authenticated session is found.
		/// </summary>
		private HCCustomSession session;

		public HCCustomSession Session {
			get {
				if (session == null && Context.Request.Cookies.Keys.Contains("ss-id")) {
		            var cache = IOC.R<ServiceStack.CacheAccess.ICacheClient>();
		            var sessionId = Context.Request.Cookies["ss-id"].Value.Replace(" ", "+");
					var authSession = cache.Get<HCCustomSession>("urn:iauthsession:" + sessionId);

                    // Falls back to the ss-pid cookie when nothing is cached under ss-id.
                    if (authSession == null && Context.Request.Cookies.Keys.Contains("ss-pid")) 
                    {
                        sessionId = Context.Request.Cookies["ss-pid"].Value.Replace(" ", "+");
  						authSession = cache.Get<HCCustomSession>("urn:iauthsession:" + sessionId);
                    }                    
					

		            if (authSession != null && authSession.IsAuthenticated) {
		                session = authSession;
		            }
		        }

		        return session;
			}
		}

		public override Task OnConnected()
		{
			var session = Session;

			if (session == null) {
				return base.OnConnected();
			}

			// Every group name shares this prefix; for example, tenant 3 with partition 7 gives
			// 'tenant::3::partition::7'.
			var groupName = "tenant::" + session.Tenant.Id + "::";

			Groups.Add(Context.ConnectionId, groupName + "All");

			// Sys admins join one customer group instead of the per-partition and per-permission
			// groups.
			if (session.IsSysAdmin) {
				Groups.Add(Context.ConnectionId, groupName + "customer::" + session.CustomerId);
			}
			else {
				foreach (var partition in session.Partitions) {
					Groups.Add(Context.ConnectionId, groupName + "partition::" + partition.Id);
					
					foreach (var perm in partition.Permissions) {
						Groups.Add(Context.ConnectionId, groupName + "partition::" + partition.Id + "::" + perm);
					}
				}
			}

			return base.OnConnected();
		}
	}
}
