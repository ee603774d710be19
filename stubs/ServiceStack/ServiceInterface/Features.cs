// Stands in for ServiceStack v3 AuthFeature and SessionFeature (ServiceStack.ServiceInterface):
// the ss-id/ss-pid session cookies and the /auth routes served through the auth providers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.WebHost.Endpoints;

namespace ServiceStack.ServiceInterface
{
	public static class SessionFeature
	{
		public const string SessionId = "ss-id";
		public const string PermanentSessionId = "ss-pid";
		public const string SessionOptionsKey = "ss-opt";
		public const string PermanentSessionOption = "perm";

		public static readonly TimeSpan DefaultSessionExpiry = TimeSpan.FromDays(14);

		/// <summary>Makes the sessions of new requests (AuthFeature sets it).</summary>
		public static Func<IAuthSession> SessionFactory = () => new AuthUserSession();

		public static IAuthSession CreateNewSession()
		{
			return SessionFactory();
		}

		public static string CreateRandomSessionId()
		{
			var bytes = new byte[15];
			using (var rng = RandomNumberGenerator.Create())
				rng.GetBytes(bytes);
			return Convert.ToBase64String(bytes);
		}

		private static string GetItemOrCookie(IHttpRequest httpReq, string name)
		{
			object item;
			if (httpReq.Items.TryGetValue(name, out item) && item != null)
				return item.ToString();
			Cookie cookie;
			return httpReq.Cookies.TryGetValue(name, out cookie) ? cookie.Value : null;
		}

		/// <summary>Gives the request its ss-id and ss-pid, making and setting as cookies those it lacks.</summary>
		public static void AddSessionIdCookies(IHttpRequest httpReq, IHttpResponse httpRes)
		{
			if (GetItemOrCookie(httpReq, SessionId) == null)
			{
				var id = CreateRandomSessionId();
				httpReq.Items[SessionId] = id;
				httpRes.SetCookie(new Cookie(SessionId, id, "/") { HttpOnly = true });
			}
			if (GetItemOrCookie(httpReq, PermanentSessionId) == null)
			{
				var id = CreateRandomSessionId();
				httpReq.Items[PermanentSessionId] = id;
				httpRes.SetCookie(new Cookie(PermanentSessionId, id, "/") { HttpOnly = true, Expires = DateTime.UtcNow.AddYears(20) });
			}
		}

		public static string GetSessionId(IHttpRequest httpReq)
		{
			var permanent = GetItemOrCookie(httpReq, SessionOptionsKey) == PermanentSessionOption;
			return GetItemOrCookie(httpReq, permanent ? PermanentSessionId : SessionId);
		}

		/// <summary>From now on the session is kept under ss-pid (login with RememberMe).</summary>
		public static void SetPermanent(IHttpRequest httpReq, IHttpResponse httpRes)
		{
			httpReq.Items[SessionOptionsKey] = PermanentSessionOption;
			httpRes.SetCookie(new Cookie(SessionOptionsKey, PermanentSessionOption, "/") { HttpOnly = true, Expires = DateTime.UtcNow.AddYears(20) });
		}
	}

	/// <summary>Serves /auth/{provider} (credentials, logout) with the given providers and session type.</summary>
	public class AuthFeature : IPlugin
	{
		internal static IAuthProvider[] AuthProviders = new IAuthProvider[0];

		private readonly Func<IAuthSession> sessionFactory;
		private readonly IAuthProvider[] authProviders;

		public AuthFeature(Func<IAuthSession> sessionFactory, IAuthProvider[] authProviders)
		{
			this.sessionFactory = sessionFactory;
			this.authProviders = authProviders;
		}

		public void Register(IAppHost appHost)
		{
			SessionFeature.SessionFactory = this.sessionFactory;
			AuthProviders = this.authProviders;
			appHost.RegisterService(typeof(AuthService));
			appHost.Routes
				.Add<Auth.Auth>("/auth")
				.Add<Auth.Auth>("/auth/{provider}");
		}
	}
}
