/*
 * SignalR authorization attribute that allows a connection or a hub method call only when the
 * ss-id cookie names a cached, authenticated ServiceStack session. Both checks build the same
 * cache key, 'urn:iauthsession:' plus the cookie value; the connection check reads the request
 * passed in, while the invocation check reads the request of the hub being invoked.
 */
using System;
using System.Linq;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR;

namespace ProtectorNet.RealTime
{
    /// <summary>
    /// AllowMultiple and Inherited let it sit on hub classes and methods, with subclasses keeping
    /// it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class RealtimeAuthorizationAttribute : Attribute, IAuthorizeHubConnection, IAuthorizeHubMethodInvocation
    {
        public bool AuthorizeHubConnection(HubDescriptor hubDescriptor, IRequest request)
        {
            var cache = IOC.R<ServiceStack.CacheAccess.ICacheClient>();
            if (request.Cookies.Keys.Contains("ss-id")) {
                // Like the user-id provider and hub base, this turns spaces into '+', but unlike them it
                // does not fall back to ss-pid.
                var sessionId = request.Cookies["ss-id"].Value.Replace(' ', '+');
                var session = cache.Get<ServiceStack.ServiceInterface.Auth.AuthUserSession>("urn:iauthsession:" + sessionId);

                if (session != null && session.IsAuthenticated) {
                    return true;
                }
            }

            // A missing cookie, a missing session or an unauthenticated session all refuse the
            // connection.
            return false;
        }

        /// <summary>
        /// appliesToMethod is not consulted; the result depends only on the caller's session, which
        /// is checked again on each invocation.
        /// </summary>
        public bool AuthorizeHubMethodInvocation(IHubIncomingInvokerContext hubIncomingInvokerContext, bool appliesToMethod)
        {
            var cache = IOC.R<ServiceStack.CacheAccess.ICacheClient>();
            if (hubIncomingInvokerContext.Hub.Context.Request.Cookies.Keys.Contains("ss-id")) {
                var sessionId = hubIncomingInvokerContext.Hub.Context.Request.Cookies["ss-id"].Value.Replace(' ', '+');
                var session = cache.Get<ServiceStack.ServiceInterface.Auth.AuthUserSession>("urn:iauthsession:" + sessionId);

                if (session != null && session.IsAuthenticated) {
                    return true;
                }
            }

            return false;
        }
    }
}
