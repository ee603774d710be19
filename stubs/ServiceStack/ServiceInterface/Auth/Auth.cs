// Stands in for ServiceStack v3 ServiceStack.ServiceInterface.Auth: the session types, the auth
// providers (CredentialsAuthProvider) and the /auth service that AuthFeature serves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ServiceStack.ServiceInterface.Auth
{
	public interface IAuthSession
	{
		string Id { get; set; }
		string UserAuthId { get; set; }
		string UserName { get; set; }
		string DisplayName { get; set; }
		bool IsAuthenticated { get; set; }
		List<string> Roles { get; set; }
		List<string> Permissions { get; set; }
		DateTime CreatedAt { get; set; }
		DateTime LastModified { get; set; }
		bool HasRole(string role);
		bool HasPermission(string permission);
	}

	public interface IOAuthTokens
	{
		string Provider { get; set; }
		string UserId { get; set; }
		string UserName { get; set; }
		string AccessToken { get; set; }
	}

	public class AuthUserSession : IAuthSession
	{
		public AuthUserSession()
		{
			this.Roles = new List<string>();
			this.Permissions = new List<string>();
		}

		public string Id { get; set; }
		public string UserAuthId { get; set; }
		public string UserName { get; set; }
		public string DisplayName { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string FullName { get; set; }
		public string Email { get; set; }
		public bool IsAuthenticated { get; set; }
		public List<string> Roles { get; set; }
		public List<string> Permissions { get; set; }
		public DateTime CreatedAt { get; set; }
		public DateTime LastModified { get; set; }

		public virtual bool HasRole(string role)
		{
			return this.Roles != null && this.Roles.Contains(role);
		}

		public virtual bool HasPermission(string permission)
		{
			return this.Permissions != null && this.Permissions.Contains(permission);
		}
	}

	/// <summary>The request of /auth/{provider}; provider "logout" ends the session.</summary>
	[DataContract]
	public class Auth
	{
		[DataMember]
		public string provider { get; set; }
		[DataMember]
		public string UserName { get; set; }
		[DataMember]
		public string Password { get; set; }
		[DataMember]
		public bool? RememberMe { get; set; }
		[DataMember]
		public string Continue { get; set; }
	}

	[DataContract]
	public class AuthResponse
	{
		[DataMember]
		public string SessionId { get; set; }
		[DataMember]
		public string UserName { get; set; }
		[DataMember]
		public string ReferrerUrl { get; set; }
		[DataMember]
		public ResponseStatus ResponseStatus { get; set; }
	}

	public interface IAuthProvider
	{
		string Provider { get; }
		object Authenticate(IServiceBase authService, IAuthSession session, Auth request);
	}

	public abstract class AuthProvider : IAuthProvider
	{
		protected AuthProvider(string provider)
		{
			this.Provider = provider;
			this.SessionExpiry = SessionFeature.DefaultSessionExpiry;
		}

		public string Provider { get; set; }

		/// <summary>How long a session saved by this provider is kept.</summary>
		public TimeSpan SessionExpiry { get; set; }

		public abstract object Authenticate(IServiceBase authService, IAuthSession session, Auth request);

		/// <summary>Marks the session authenticated and saves it.</summary>
		public virtual void OnAuthenticated(IServiceBase authService, IAuthSession session, IOAuthTokens tokens, Dictionary<string, string> authInfo)
		{
			session.IsAuthenticated = true;
			authService.SaveSession(session, this.SessionExpiry);
		}
	}

	/// <summary>User name and password login: TryAuthenticate checks them, OnAuthenticated keeps the session.</summary>
	public class CredentialsAuthProvider : AuthProvider
	{
		public const string Name = "credentials";

		public CredentialsAuthProvider()
			: base(Name)
		{
		}

		public virtual bool TryAuthenticate(IServiceBase authService, string userName, string password)
		{
			// This stub always returns false, so a login succeeds only through an override. The
			// real provider checks the credentials against the registered IUserAuthRepository.
			return false;
		}

		public override object Authenticate(IServiceBase authService, IAuthSession session, Auth request)
		{
			if (string.IsNullOrEmpty(request.UserName) || string.IsNullOrEmpty(request.Password))
				throw new HttpError(HttpStatusCode.BadRequest, "InvalidCredentials", "UserName and Password are required");

			if (!TryAuthenticate(authService, request.UserName, request.Password))
				throw new HttpError(HttpStatusCode.Unauthorized, "Unauthorized", "Invalid UserName or Password");

			// TryAuthenticate may have filled the session of this request; that one is completed.
			session = authService.GetSession(false);
			OnAuthenticated(authService, session, null, null);

			return new AuthResponse
			{
				UserName = session.UserName ?? request.UserName,
				SessionId = session.Id,
				ReferrerUrl = request.Continue
			};
		}
	}

	/// <summary>Serves /auth/{provider} (AuthFeature registers its routes).</summary>
	public class AuthService : Service
	{
		public const string LogoutAction = "logout";

		public object Get(Auth request)
		{
			return Post(request);
		}

		public object Post(Auth request)
		{
			var httpReq = this.Request;
			var provider = request.provider ?? CredentialsAuthProvider.Name;
			if (string.Equals(provider, LogoutAction, StringComparison.OrdinalIgnoreCase))
			{
				httpReq.RemoveSession();
				return new AuthResponse();
			}

			var authProvider = AuthFeature.AuthProviders.FirstOrDefault(p => string.Equals(p.Provider, provider, StringComparison.OrdinalIgnoreCase));
			if (authProvider == null)
				throw new HttpError(HttpStatusCode.NotFound, "NotFound", "No configuration was added for OAuth provider '" + provider + "'");

			if (request.RememberMe == true)
				SessionFeature.SetPermanent(httpReq, this.Response);

			return authProvider.Authenticate(this, GetSession(), request);
		}
	}
}
