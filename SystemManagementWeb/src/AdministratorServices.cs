/*
 * Handles login status checks, password changes and administrator account management as
 * ServiceStack request handlers. The constructor picks one administrator store for the instance,
 * and every handler goes through it. Role checks compare against the literal "System Admin", both
 * in attributes and in the status response. The validator checks password-change requests against
 * length and confirmation rules.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using ProtectorNet;
using ServiceStack.FluentValidation;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;

namespace SystemManagementWeb
{
    public class AuthService : Service
    {
        /// <summary>
        /// Set only in the constructor, so which store is used stays fixed for the life of the
        /// service instance.
        /// </summary>
        private IAuth auth;
        IMultiTenantConfigurationManager manager;

        public IMultiTenantConfigurationManager TenantConfigManager
        {
            get
            {
                // Casting to object makes this a plain reference check, even if the interface type
                // overloads ==. The manager is created on first access and then reused.
                if ((object)manager == null)
                {
                    manager = new MultiTenantConfigurationManager();
                }

                return manager;
            }
        }

        public AuthService()
        {
            // Load a single administrator configuration if we are not in multiple tenant mode or the auth file
            // does not exist, otherwise route all requests through the multi-tenant administrator configuration
            if (File.Exists(MultiAuth.AuthFile))
            {
                // This is the first read of TenantConfigManager, so the manager is created here
                // during construction.
                if (TenantConfigManager.MultiTenantMode)
                {
                    auth = new MultiAuth();
                }
                else
                {
                    auth = new SingleAuth();
                }
            }
            else
            {
                auth = new SingleAuth();
            }
        }

        public object Get(IsAuthenticated request)
        {
            var authSession = this.GetSession(false);
            // A session with null Roles counts as not a system admin, so the role lookup never
            // runs on null.
            return new IsAuthenticatedResponse()
            {
                Authenticated = authSession.IsAuthenticated,
                MultiTenant = TenantConfigManager.MultiTenantMode,
                SystemAdmin = authSession.Roles != null && authSession.Roles.Contains("System Admin")
            };
        }

        [Authenticate]
        public object Post(ChangePassword request)
        {
            var authSession = this.GetSession(false);

            // The backend is queried by the session's user name, and a null result means the
            // logged-in name has no stored record.
            Administrator admin = auth.GetAdmin(authSession.UserName);
            if (admin == null)
                throw new InvalidOperationException("Unable to find admin user.");

            // Any false result from the store is reported as a wrong current password.
            if (!auth.ChangePassword(admin, request.CurrentPassword, request.NewPassword))
                throw new ArgumentException("Current password is incorrect.");
            return new GenericResponse();
        }

        [Authenticate, RequiredRole("System Admin")]
        public object Post(AddAdministrator request)
        {
            // The Id is generated here rather than taken from the request, and it is returned so
            // the client can address this account later.
            Administrator admin = new Administrator()
            {
                Id = Guid.NewGuid(),
                Username = request.Username,
                Enabled = request.Enabled,
                SystemAdmin = request.SystemAdmin
            };

            // A false result from the store is reported as a username clash.
            if (!auth.Add(admin, request.Password))
                throw new ArgumentException("Username is already in-use.");

            return new GenericResponse() { Id = admin.Id.ToString() };
        }

        [Authenticate, RequiredRole("System Admin")]
        public object Put(UpdateAdministrator request)
        {
            if (!auth.Update(request.Id, request))
                throw new ArgumentException("Unable to find admin with provided GUID.");
            return new GenericResponse();
        }

        [Authenticate, RequiredRole("System Admin")]
        public object Delete(RemoveAdministrator request)
        {
            Administrator admin = auth.GetAdmin(request.Id);

            if (admin == null)
                throw new ArgumentException("Unable to find administrator with given name");

            // Only removing an enabled system admin is guarded. Disabled or ordinary admins are
            // removed without a count.
            if (admin.Enabled && admin.SystemAdmin)
            {
                // The count includes the admin being removed. With two active system admins the
                // count is 2 and removal goes ahead. With one, it is 1 and removal is refused.
                if (auth.List().Where(e => e.Enabled && e.SystemAdmin).Count() <= 1)
                    throw new InvalidOperationException("You cannot remove the only active system administrator.");
            }

            auth.Remove(admin);

            return new GenericResponse();
        }

        [Authenticate, RequiredRole("System Admin")]
        public object Get(GetAdmins request)
        {
            return new GetAdminsResponse() { Administrators = Array.ConvertAll(auth.List().ToArray(), e => new Admin(e)) };
        }

        [Authenticate]
        public object Get(GetAdmin request)
        {
            // Guid.Parse throws on a malformed Id. Any authenticated user may read any admin,
            // because no role is required.
            return new GetAdminResponse() { Administrator = new Admin(auth.GetAdmin(Guid.Parse(request.Id))) };
        }
    }

    [Route("/api/ChangePassword", "POST")]
    [DataContract]
    public class ChangePassword
    {
        [DataMember]
        public string CurrentPassword { get; set; }

        [DataMember]
        public string NewPassword { get; set; }

        [DataMember]
        public string NewPasswordConfirmation { get; set; }
    }

    public class ChangePasswordValidator : AbstractValidator<ChangePassword>
    {
        public ChangePasswordValidator()
        {
            // WithMessage applies only to the Equal rule, which is the last one in the chain. The
            // new password must be 6 to 24 characters and exactly match the confirmation.
            RuleFor(a => a.NewPassword).NotEmpty().Length(6, 24).Equal(a => a.NewPasswordConfirmation).WithMessage("'Confirm Password' must be the same as 'Password'");
            // The confirmation is checked on its own too, so a missing confirmation produces its
            // own error.
            RuleFor(a => a.NewPasswordConfirmation).NotEmpty().Length(6, 24);
        }
    }
}
