using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DataAnnotationsExtensions;
using Newtonsoft.Json;
using ProtectorNet;
using ProtectorNet.Db.Validators;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface.ServiceModel;

namespace SystemManagementWeb
{

    /// <summary>
    /// Admins of the site have this POCO representation
    /// </summary>
    [DataContract]
    public class Administrator
    {
        /// <summary>
        /// Guid Id for them
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Username that should be plain text(unencrypted) for them to log in
        /// </summary>
        [DataMember]
        public string Username { get; set; }

        /// <summary>
        /// Password Hash
        /// </summary>
        [DataMember]
        public string PasswordHash { get; set; }

        /// <summary>
        /// Salt used for the password hash
        /// </summary>
        [DataMember]
        public int Salt { get; set; }

        /// <summary>
        /// Is the account enabled for use
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; }

        /// <summary>
        /// Does the account have system administrator privileges for the instance or tenant
        /// </summary>
        [DataMember]
        public bool SystemAdmin { get; set; }
    }

    public class HCAuthProvider : CredentialsAuthProvider
    {

        private IMultiTenantConfigurationManager manager;
        /// <summary>
        /// Created lazily on first use, so a manager assigned to the field beforehand is kept and
        /// no default is built.
        /// </summary>
        public IMultiTenantConfigurationManager TenantConfigManager
        {
            get
            {
                if (manager == null)
                {
                    manager = new MultiTenantConfigurationManager();
                }
                return manager;
            }
        }
        public override bool TryAuthenticate(IServiceBase authService, string userName, string password)
        {
            //Simple Access Control:
            IAuth auth = null;
            // Multi-tenant accounts are used only when the mode is on and the MultiAuth.AuthFile
            // exists; if that file is missing, login falls back to the single account store even
            // in multi-tenant mode.
            if (TenantConfigManager.MultiTenantMode && File.Exists(MultiAuth.AuthFile))
            {
                //multi
                auth = new MultiAuth();
            } else
            {
                //single
                auth = new SingleAuth();
            }
            // A failed check returns before the session is touched, so a wrong password leaves any
            // current session as it was.
            if (!auth.Authenticate(userName, password))
            {
                return false;
            }

            // GetAdmin runs only after Authenticate has succeeded, yet a null result is still
            // tolerated below: the login succeeds but the session gets no System Admin role.
            Administrator admin = auth.GetAdmin(userName);
            // Passing false asks for the existing session rather than forcing a new one; UserName
            // and Roles are set on it here and it is saved in OnAuthenticated.
            IAuthSession session = authService.GetSession(false);

            session.UserName = userName;

            // Roles are replaced, not appended, so a session reused from an earlier login cannot
            // keep a System Admin role the current account no longer has.
            session.Roles = new List<string>();
            if (admin != null && admin.SystemAdmin)
            {
                // Any other code that checks for the system administrator role must match this
                // exact string, including the space and the capitals.
                session.Roles.Add("System Admin");
            }

            return true;
        }

        public override void OnAuthenticated(IServiceBase authService, IAuthSession session, IOAuthTokens tokens,
        Dictionary<string, string> authInfo)
        {

            // Save the authenticated session
            session.IsAuthenticated = true;
            // The session is stored only after IsAuthenticated is set, so the saved copy already
            // carries the authenticated flag and the roles set in TryAuthenticate.
            authService.SaveSession(session, SessionExpiry);
        }

    }

    /// <summary>
    /// Holds the full Administrator records, hashes and salts included, so it is a storage shape
    /// and not meant for responses.
    /// </summary>
    public class AuthConfig
    {
        public IList<Administrator> Admins { get; set; }
    }

    #region IsAuthenticated
    /// <summary>
    /// Method to call to check if someone is authenticated correctly
    /// </summary>
    [Route("/api/IsAuthenticated", "GET")]
    public class IsAuthenticated
    {

    }

    /// <summary>
    /// Response to the authentication check
    /// </summary>
    public class IsAuthenticatedResponse
    {
        /// <summary>
        /// Default Response status object as described by service stack
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Is the users status Authenticated
        /// </summary>
        public bool Authenticated { get; set; }

        /// <summary>
        /// Is this instance setup for multi tenants?
        /// </summary>
        public bool MultiTenant { get; set; }

        /// <summary>
        /// Is the current user a system admin
        /// </summary>
        public bool SystemAdmin { get; set; }
    }

    #endregion

    /// <summary>
    /// Id is a string, so a Guid has to be converted before it is placed in a response.
    /// </summary>
    public class GenericResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        public string Id { get; set; }
    }


    #region Administrator POST
    /// <summary>
    /// Class to Add a new administrator to the system. This is given to the API for creation of new accounts
    /// </summary>
    [DataContract]
    [Route("/api/Administrators", "POST")]
    public class AddAdministrator
    {
        /// <summary>
        /// The username to create
        /// </summary>
        [DataMember]
        [Required()]
        [StringLength(32, MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',')]
        public string Username { get; set; }

        /// <summary>
        /// The password for the account
        /// </summary>
        [DataMember]
        [Required()]
        [StringLength(24, MinimumLength = 6)]
        public string Password { get; set; }

        /// <summary>
        /// Does the account have SystemAdmin privileges for the instance or tenant
        /// </summary>
        [DataMember]
        public bool SystemAdmin { get; set; }

        /// <summary>
        /// Should the account be enabled
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; }
    }


    #endregion

    #region Administrator PUT


    /// <summary>
    /// Class to Update an administrator to the system. This is given to the API. For updating an administrator. 
    /// The account is looked up by its Id.
    /// </summary>
    [DataContract]
    [Route("/api/Administrators/{Id}", "PUT")]
    public class UpdateAdministrator
    {
        /// <summary>
        /// The Id of the account
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// This is the new username for the account
        /// </summary>
        [DataMember]
        [Required()]
        [StringLength(32, MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',')]
        public string Username { get; set; }


        /// <summary>
        /// The password for the account
        /// </summary>
        [DataMember]
        [StringLength(24, MinimumLength = 6)]
        public string Password { get; set; }

        /// <summary>
        /// Does the account have SystemAdmin privileges for the instance or tenant
        /// </summary>
        [DataMember]
        public bool SystemAdmin { get; set; }

        /// <summary>
        /// should the account be enabled
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; }
    }

    #endregion

    #region Administrator DELETE

    /// <summary>
    /// Class to Remove an administrator from the system. This is given to the API.
    /// </summary>
    [DataContract]
    [Route("/api/Administrators/{Id}", "DELETE")]
    public class RemoveAdministrator
    {

        /// <summary>
        /// The Id of the account to remove
        /// </summary>
        [DataMember]
        [Required()]
        public Guid Id { get; set; }
    }

    #endregion

    #region GetAdministrators

    /// <summary>
    /// Carries no filter, so the whole administrator list is requested.
    /// </summary>
    [DataContract]
    [Route("/api/Administrators", "GET")]
    public class GetAdmins
    {
    }

    /// <summary>
    /// Holds Admin projections, never Administrator records, so password hashes and salts stay out
    /// of this response.
    /// </summary>
    public class GetAdminsResponse
    {
        public IList<Admin> Administrators { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

    }

    [DataContract]
    public class Admin
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public bool Enabled { get; set; }

        [DataMember]
        public bool SystemAdmin { get; set; }

        /// <summary>
        /// Copies only Id, Username, SystemAdmin and Enabled; PasswordHash and Salt are left out on
        /// purpose. A null admin throws here.
        /// </summary>
        public Admin(Administrator admin)
        {
            Id = admin.Id;
            Username = admin.Username;
            SystemAdmin = admin.SystemAdmin;
            Enabled = admin.Enabled;
        }
    }
    #endregion

    #region GetAdministrator
    /// <summary>
    /// Id is a string here, unlike the Guid used on PUT and DELETE, so its format has to be checked
    /// wherever it is parsed.
    /// </summary>
    [DataContract]
    [Route("/api/Administrators/{Id}", "GET")]
    public class GetAdmin
    {
        [DataMember]
        public string Id { get; set; }
    }

    public class GetAdminResponse
    {
        public Admin Administrator { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion

}
