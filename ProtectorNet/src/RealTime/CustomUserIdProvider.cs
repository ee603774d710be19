/*
 * Maps a SignalR request to a user name by reading the ss-id cookie and looking up the matching
 * ServiceStack auth session in the cache.
 */
using System;
using Microsoft.AspNet.SignalR;

namespace ProtectorNet.RealTime
{
	public class CustomUserIdProvider : IUserIdProvider
	{
	    public string GetUserId(IRequest request)
	    {
	        if (request == null) {
	            throw new ArgumentNullException("request");
	        }

	        if (request.Cookies.Keys.Contains("ss-id")) {
	            var cache = IOC.R<ServiceStack.CacheAccess.ICacheClient>();
	            // Spaces in the cookie value become '+', and the cache key is 'urn:iauthsession:'
	            // plus that id.
	            var sessionId = request.Cookies["ss-id"].Value.Replace(" ", "+");
	            var session = cache.Get<ServiceStack.ServiceInterface.Auth.AuthUserSession>("urn:iauthsession:" + sessionId);

	            if (session != null && session.IsAuthenticated) {
	                return session.UserName;
	            }
	        }

	        // A missing cookie, a missing session or an unauthenticated one all yield null.
	        return null;
	    }
	}
}
