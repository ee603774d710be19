// Stands in for ServiceStack v3 ServiceStack.ServiceInterface: the Service base class, the
// request filter attributes (Authenticate, RequiredRole, RequiredPermission) and the session
// helpers (GetSession, SaveSession, SessionAs).
using System;
using System.Linq;
using ServiceStack.CacheAccess;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.WebHost.Endpoints;

namespace ServiceStack.ServiceInterface
{
	public interface IServiceBase
	{
		IRequestContext RequestContext { get; }
		T TryResolve<T>();
	}

	/// <summary>
	/// Base of the services: one instance per request, its public Get/Post/Put/Delete/Any(TRequest)
	/// methods are the handlers of the request DTO types they take.
	/// </summary>
	public abstract class Service : IService, IServiceBase, IDisposable
	{
		public IRequestContext RequestContext { get; set; }

		public IHttpRequest Request
		{
			get { return this.RequestContext == null ? null : this.RequestContext.Get<IHttpRequest>(); }
		}

		public IHttpResponse Response
		{
			get { return this.RequestContext == null ? null : this.RequestContext.Get<IHttpResponse>(); }
		}

		public virtual ICacheClient Cache
		{
			get { return TryResolve<ICacheClient>(); }
		}

		public virtual T TryResolve<T>()
		{
			return EndpointHost.AppHost == null ? default(T) : EndpointHost.AppHost.TryResolve<T>();
		}

		public virtual IAuthSession GetSession(bool reload = false)
		{
			return this.Request.GetSession(reload);
		}

		/// <summary>The session of this request as TUserSession (default when it is not one).</summary>
		public virtual TUserSession SessionAs<TUserSession>()
		{
			var session = GetSession();
			return session is TUserSession ? (TUserSession)session : default(TUserSession);
		}

		public virtual void Dispose()
		{
		}
	}

	/// <summary>A filter attribute for DTOs, services and handler methods; Execute does the work.</summary>
	public abstract class RequestFilterAttribute : Attribute, IHasRequestFilter
	{
		public int Priority { get; set; }

		public void RequestFilter(IHttpRequest req, IHttpResponse res, object requestDto)
		{
			Execute(req, res, requestDto);
		}

		public abstract void Execute(IHttpRequest req, IHttpResponse res, object requestDto);

		public virtual IHasRequestFilter Copy()
		{
			return (IHasRequestFilter)MemberwiseClone();
		}
	}

	/// <summary>Answers 401 and closes the response unless the request has an authenticated session.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class AuthenticateAttribute : RequestFilterAttribute
	{
		public AuthenticateAttribute()
		{
			this.Priority = -100;
		}

		public override void Execute(IHttpRequest req, IHttpResponse res, object requestDto)
		{
			var session = req.GetSession();
			if (session != null && session.IsAuthenticated)
				return;

			res.StatusCode = 401;
			res.StatusDescription = "Unauthorized";
			res.Close();
		}
	}

	/// <summary>Answers 403 and closes the response unless the session has every one of the roles.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
	public class RequiredRoleAttribute : RequestFilterAttribute
	{
		public RequiredRoleAttribute(params string[] roles)
		{
			this.RequiredRoles = roles.ToList();
			this.Priority = -90;
		}

		public System.Collections.Generic.List<string> RequiredRoles { get; set; }

		public override void Execute(IHttpRequest req, IHttpResponse res, object requestDto)
		{
			var session = req.GetSession();
			if (session != null && session.IsAuthenticated && this.RequiredRoles.All(session.HasRole))
				return;

			res.StatusCode = 403;
			res.StatusDescription = "Invalid Role";
			res.Close();
		}
	}

	/// <summary>Answers 403 and closes the response unless the session has every one of the permissions.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
	public class RequiredPermissionAttribute : RequestFilterAttribute
	{
		public RequiredPermissionAttribute(params string[] permissions)
		{
			this.RequiredPermissions = permissions.ToList();
			this.Priority = -80;
		}

		public System.Collections.Generic.List<string> RequiredPermissions { get; set; }

		public override void Execute(IHttpRequest req, IHttpResponse res, object requestDto)
		{
			var session = req.GetSession();
			if (session != null && session.IsAuthenticated && this.RequiredPermissions.All(session.HasPermission))
				return;

			res.StatusCode = 403;
			res.StatusDescription = "Invalid Permission";
			res.Close();
		}
	}

	public static class ServiceExtensions
	{
		public const string SessionKeyPrefix = "urn:iauthsession:";
		private const string SessionItemKey = "__session";

		/// <summary>The id the session of this request is kept under: ss-pid when ss-opt is "perm", else ss-id.</summary>
		public static string GetSessionId(this IHttpRequest httpReq)
		{
			return SessionFeature.GetSessionId(httpReq);
		}

		public static string GetSessionKey(this IHttpRequest httpReq)
		{
			return SessionKeyPrefix + httpReq.GetSessionId();
		}

		/// <summary>
		/// The session of this request: kept for the request once read, else taken from the
		/// ICacheClient, else a new one from the session factory (AuthFeature's) or AuthUserSession.
		/// </summary>
		public static IAuthSession GetSession(this IHttpRequest httpReq, bool reload = false)
		{
			if (httpReq == null)
				return null;
			object cached;
			if (!reload && httpReq.Items.TryGetValue(SessionItemKey, out cached) && cached != null)
				return (IAuthSession)cached;

			var sessionId = httpReq.GetSessionId();
			var cache = httpReq.TryResolve<ICacheClient>();
			var session = cache == null ? null : cache.Get<IAuthSession>(SessionKeyPrefix + sessionId);
			if (session == null)
			{
				session = SessionFeature.CreateNewSession();
				session.Id = sessionId;
				session.CreatedAt = DateTime.UtcNow;
			}
			httpReq.Items[SessionItemKey] = session;
			return session;
		}

		public static IAuthSession GetSession(this IServiceBase service, bool reload = false)
		{
			return service.RequestContext.Get<IHttpRequest>().GetSession(reload);
		}

		public static void SaveSession(this IHttpRequest httpReq, IAuthSession session, TimeSpan? expiresIn = null)
		{
			if (httpReq == null || session == null)
				return;
			session.Id = httpReq.GetSessionId();
			session.LastModified = DateTime.UtcNow;
			httpReq.Items[SessionItemKey] = session;
			var cache = httpReq.TryResolve<ICacheClient>();
			if (cache != null)
				cache.Set(SessionKeyPrefix + session.Id, session, expiresIn ?? SessionFeature.DefaultSessionExpiry);
		}

		public static void SaveSession(this IServiceBase service, IAuthSession session, TimeSpan? expiresIn = null)
		{
			service.RequestContext.Get<IHttpRequest>().SaveSession(session, expiresIn);
		}

		/// <summary>Drops the session of this request from the cache.</summary>
		public static void RemoveSession(this IHttpRequest httpReq)
		{
			var cache = httpReq.TryResolve<ICacheClient>();
			if (cache != null)
				cache.Remove(httpReq.GetSessionKey());
			httpReq.Items.Remove(SessionItemKey);
		}

		/// <summary>The cached result under cacheKey, else factory's result, cached for expireCacheIn.</summary>
		public static object ToOptimizedResultUsingCache<T>(this IRequestContext requestContext, ICacheClient cacheClient, string cacheKey, TimeSpan? expireCacheIn, Func<T> factoryFn)
			where T : class
		{
			var cached = cacheClient.Get<T>(cacheKey);
			if (cached != null)
				return cached;
			var result = factoryFn();
			if (expireCacheIn != null)
				cacheClient.Set(cacheKey, result, expireCacheIn.Value);
			else
				cacheClient.Set(cacheKey, result);
			return result;
		}
	}
}
