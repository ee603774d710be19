/*
 * Serves HTTP endpoints that report whether the caller has an authenticated session, return the
 * signed-in administrator's profile with license and backup status, and run a two-step password
 * reset by email. The reset begins in Post(ResetPassword), which stores an encrypted random code
 * against the username and mails the plain code with a link. Post(ResetPasswordConfirmation) then
 * compares the submitted code with the stored one, counts failures, and on a match replaces the
 * administrator's salt and password hash. Each handler opens its own database context and persists
 * edits only through SaveChanges, so an early return discards pending changes. The classes after
 * the service define the routes, request fields and response shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using Dapper;
using log4net;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Linking.Server;
using ProtectorWeb.Helpers;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.AuthenticationService
{
    [ServiceDescription("Authentication Service", "Manage operations relating to current users authentication")] 
    public class AuthenticationService : HCServiceBase
    {
        /// <summary>
        /// Held for the life of the service instance and read only by Get(Details) to report the
        /// customer's license status.
        /// </summary>
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>(true);

        [ServiceMethodDescription("Determine if current user is authenticated")]
        [ServiceReturnType(typeof(IsAuthenticatedResponse))]
        public object Get(IsAuthenticated request)
        {
            var session = this.GetSession(false);
            return new IsAuthenticatedResponse { Authenticated = session.IsAuthenticated };
        }

        [Authenticate]
        [ServiceMethodDescription("Returns details of currently authenticated user")]
        [ServiceReturnType(typeof(DetailsResponse))]
        public object Get(Details request)
        {
            var session = AdminSession;
            
            // The context is built from the session, unlike the reset handlers, which build theirs
            // from a connection string.
            using (var db = new MainDatabaseContext(session))
            {
                var customer = db.Customers.FirstOrDefault(a => a.Id == session.CustomerId);

                if (customer == null)
                    throw new InvalidOperationException("Invalid Customer");

                var licenseInfo = licenseManager.Status(customer);

                // Only administrators with no DeletedOn are matched, on exact username and the
                // session's customer, so the same username under another customer is not returned.
                var query = db.Administrators.Cast<Administrator>().Where(a => a.DeletedOn == null && a.Credentials.Username == session.UserName && a.CustomerId == session.CustomerId);


                // Loads the administrator, its customer and only the privileges whose partition is
                // not deleted, in one projected query.
                var adminInfo = query
                    .Select(a => new { Admin = a, a.Customer, Privileges = a.PartitionPrivileges.Where(c => c.Partition.DeletedOn == null).ToList() })
                    .FirstOrDefault();

                if (adminInfo == null)
                    throw new InvalidOperationException("Administrator Not Found");

                // Overwrites the navigation collection with the filtered list so DetailsResponse
                // counts only privileges on live partitions.
                adminInfo.Admin.PartitionPrivileges = adminInfo.Privileges;

                var assemblyVersion = new System.Reflection.AssemblyName(System.Reflection.Assembly.GetExecutingAssembly().FullName).Version;

                // Reads the latest full-database backup (type 'D') of the current database from
                // the SQL Server msdb history. With no backup rows the query yields nothing and
                // FirstOrDefault returns DateTime.MinValue, which DetailsResponse treats as never
                // backed up.
                var lastBackupDate = db.Database.SqlQuery<DateTime>(@"
                SELECT 
                    MAX(msdb.dbo.backupset.backup_finish_date) 
                FROM 
                    msdb.dbo.backupmediafamily 
                INNER JOIN 
                    msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  
                WHERE
                    msdb..backupset.type = 'D' AND msdb.dbo.backupset.database_name = @p0
                GROUP BY 
                   msdb.dbo.backupset.database_name  
                ORDER BY  
                   msdb.dbo.backupset.database_name 
                ", db.Database.Connection.Database).FirstOrDefault();

                return new DetailsResponse(session, adminInfo.Admin, customer, assemblyVersion, licenseInfo, lastBackupDate);
            }
        }

        [ServiceMethodDescription("Request reset of current users password")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(ResetPassword request)
        {
            this.GetSession(false);
           
            // No [Authenticate] here, so the context comes from the connection string and works
            // for anonymous callers.
            using (var db = new MainDatabaseContext(GetConnectionString()))
            {
                // Usernames are compared case-insensitively by uppercasing both sides, so "Admin"
                // and "ADMIN" find the same account.
                var query = db.Administrators.Where(a => 
                a.Credentials.Username.ToUpper() == request.Username.ToUpper()
                && a.DeletedOn == null
                );

                var admin = query.FirstOrDefault();

                if (admin == null)
                    return ReturnValidationError(Request, Response, request, new System.ComponentModel.DataAnnotations.ValidationResult("Invalid Username Specified", new[] { "Username" }));

                // Accounts authenticated through LDAP are refused, because their password is not
                // held in these credentials.
                if(admin.AuthenticationMethod == AuthenticationMethod.Ldap)
                    return ReturnValidationError(Request, Response, request, new System.ComponentModel.DataAnnotations.ValidationResult("Unable to perform password reset. Please contact your administrator", new[] { "Username" }));
                
                //check if there are any other requests in the active state for this account
                foreach (var otherReq in db.PasswordResetRequests.Where(a => a.Username.ToLower() == request.Username.ToLower() && a.IsValid == true && a.ConfirmedOn == null).ToList() )
                    otherReq.IsValid = false;

                // Every earlier request for this username that was still valid and unconfirmed has
                // just been marked invalid, so only the new code can be confirmed. Those edits,
                // like this new row, reach the database only at the SaveChanges after the mail is
                // sent. Username is copied from the administrator, not the request, so it keeps
                // the stored casing.
                var newRequest = new PasswordResetRequest
                {
                    Attempts = 0,
                    IsValid = true,
                    RequestedByIP = GetIPAddress(),
                    RequestedOn = DateTime.UtcNow,
                    Salt = CyvonixSecurityProvider.GetSalt(),
                    Username = admin.Username
                };

                //generate a random 32 char (known number of characters) confirmation code 
                var confirmationCode = GenerateConfirmationCode().ToUpper();    //case sensitivity issue with this requiring password

                //encrypt it and then save the require
                newRequest.ConfirmationCode = RijndaelEncrypter.Encrypt(confirmationCode);

                // Added to the context only; nothing is written yet.
                db.PasswordResetRequests.Add(newRequest);

                // send email
                var emailAccount = db.EmailConfiguration.FirstOrDefault();

                // Returning here skips SaveChanges, so the new request and the invalidated earlier
                // ones are dropped when the context is disposed.
                if (emailAccount == null)
                    return ReturnValidationError(Request, Response, request, new System.ComponentModel.DataAnnotations.ValidationResult("Email Settings are not configured", new[] { "Username" }));

                string emailPassword = null;

                // The stored SMTP password is Base64 of its UTF-8 bytes; an empty value leaves the
                // password null.
                if (!string.IsNullOrEmpty(emailAccount.Password))
                {
                    var bytes = Convert.FromBase64String(emailAccount.Password);
                    emailPassword = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                }

                // Credentials are supplied only when an SMTP username is configured; otherwise the
                // server is used without authentication.
                var client = new SmtpClient()
                {
                    Host = emailAccount.HostAddress,
                    Port = emailAccount.HostPort,
                    EnableSsl = emailAccount.EnableSSL,
                    Credentials = !string.IsNullOrEmpty(emailAccount.Username) ? new NetworkCredential(emailAccount.Username, emailPassword) : null
                };

                // The mail goes out before SaveChanges. If Send throws, the new request is never
                // stored and earlier requests stay valid.
                client.Send(CreateResetMailMessage(admin, newRequest, confirmationCode, emailAccount.ReplyAddress));

                db.SaveChanges();


                return new GenericAddResponse();
            }
        }

        [ServiceMethodDescription("Confirm password reset request")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(ResetPasswordConfirmation request)
        {
            this.GetSession(false);

            using (var db = new MainDatabaseContext(GetConnectionString()))
            {
                // Credentials are included so SetPassword and Salt below change the loaded entity.
                // Unlike the request step, the match is by lowercasing.
                var admin = db.Administrators.Include("Credentials").Where(a =>
                a.Credentials.Username.ToLower() == request.Username.ToLower()
                && a.DeletedOn == null
                ).FirstOrDefault();

                if (admin == null)
                    return ReturnValidationError(Request, Response, request, new System.ComponentModel.DataAnnotations.ValidationResult("Invalid Username", new[] { "Username" }));

                //load password reset request corresponding to this request
                var passwordReset = db.PasswordResetRequests.Where(a =>
                a.Username.ToLower() == request.Username.ToLower()
                && a.IsValid == true
                && a.ConfirmedOn == null
                ).FirstOrDefault();

                // Only an unconfirmed request still marked valid is considered.
                // Post(ResetPassword) invalidates older ones, so normally at most one matches.
                if (passwordReset == null)
                    return ReturnValidationError(Request, Response, request, new System.ComponentModel.DataAnnotations.ValidationResult("Request Denied", new[] { "Username" }));

                //verify confirmation code matches request
                var encryptCode = RijndaelEncrypter.Encrypt(request.ConfirmationCode);

                // The comparison is between encrypted strings, so the submitted code must encrypt
                // to exactly the stored value. The stored code was uppercased before it was
                // encrypted.
                if (passwordReset.ConfirmationCode != encryptCode)
                {
                    passwordReset.Attempts = passwordReset.Attempts + 1;

                    // Attempts starts at 0, so the first and second wrong codes return "Request
                    // Denied", and the third (Attempts = 3) also invalidates the request, forcing
                    // a new one.
                    if (passwordReset.Attempts >= 3)
                    {
                        passwordReset.IsValid = false;
                        db.SaveChanges();
                        return ReturnValidationError(Request, Response, request, new System.ComponentModel.DataAnnotations.ValidationResult("Request Denied. Exceed maximum attempts a new request will need to be made", new[] { "Username" }));
                    }

                    db.SaveChanges();
                    return ReturnValidationError(Request, Response,request, new System.ComponentModel.DataAnnotations.ValidationResult("Request Denied", new[] { "Username" }));
                }

                // Marking the request confirmed and invalid stops the same code from being used
                // again.
                passwordReset.ConfirmedByIP = GetIPAddress();
                passwordReset.ConfirmedOn = DateTime.UtcNow;
                passwordReset.IsValid = false;

                // A fresh salt is made on every reset, and the hash and salt are saved together in
                // the same SaveChanges.
                var newSalt = CyvonixSecurityProvider.GetSalt();
                admin.Credentials.SetPassword(CyvonixSecurityProvider.Encrypt(request.Password, newSalt));
                admin.Credentials.Salt = newSalt;

                db.SaveChanges();


                return new GenericAddResponse();
            }
        }

        /// <summary>
        /// The To entry uses the administrator's username as the address, so a username that is not
        /// a valid email address makes MailMessage throw a FormatException. The body is HTML and
        /// carries the requesting IP and the plain confirmation code.
        /// </summary>
        MailMessage CreateResetMailMessage(Administrator admin, PasswordResetRequest resetRequest,string confirmationCode, string from)
        {
            var link = "https://" + StartupHelpers.WebServerRegistryManager.WebServerSettings.HostName + ":" + StartupHelpers.WebServerRegistryManager.WebServerSettings.HostPort + "/#resetPassword/" + admin.Username + "/" + confirmationCode;

            var msg = new MailMessage
            {
                To = { admin.Username },
                Subject = "VAX Password Reset Request",
                IsBodyHtml = true,
                From = new MailAddress(from),
                Body = string.Format("A password reset request was received for account {0} from IP {1} <br/><br/>", admin.Username, resetRequest.RequestedByIP ) 
            };

            msg.Body += string.Format("Confirmation Code: {0} <br/><br/>", confirmationCode);
            msg.Body += string.Format("Please click <a href='{0}'>Here</a> and enter your confirmation code to confirm", link);
            
            return msg;
        }

        /// <summary>
        /// A GUID's default text has 36 characters, including 4 hyphens. Removing them leaves 32
        /// lowercase hex characters, and the loop copies each one, so the result equals that
        /// stripped string. The caller uppercases it.
        /// </summary>
        string GenerateConfirmationCode()
        {
            var sbuilder = new StringBuilder();
            string guid = Guid.NewGuid().ToString().Replace("-", "");
            
            for (int i = 0 ; i < guid.Length; i++)
            {
                char chr = guid[i];
                sbuilder.Append(chr);
            }

            return sbuilder.ToString();
        }

        string GetIPAddress()
        {
            // Stored as RequestedByIP and ConfirmedByIP on the reset record; "Unknown" stands in
            // when the remote IP is null.
            return Request.RemoteIp ?? "Unknown";
        }
    }

    /// <summary>
    /// Only a username is needed to start a reset; it is not tied to any session.
    /// </summary>
    [Route("/api/ResetPassword", "POST")]
    [NotDocumented]
    public class ResetPassword
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.Description("Username of administrator requesting password reset")]
        public string Username { get; set; }
    }

    [Route("/api/ResetPassword/Confirm", "POST")]
    [NotDocumented]
    public class ResetPasswordConfirmation
    {

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.Description("Username of administrator requesting password reset")]
        public string Username { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.Description("Password reset confirmation code")]
        public string ConfirmationCode { get; set; }

        /// <summary>
        /// The new password must be 6 to 16 characters and equal PasswordConfirmation before the
        /// handler runs its code check.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]
        [System.ComponentModel.DataAnnotations.StringLength(16
                   , MinimumLength = 6)]
        [System.ComponentModel.DataAnnotations.Display
            (Name = "Administrator_Password_Label",
             ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        [DataAnnotationsExtensions.EqualTo("PasswordConfirmation")]
        [ProtectorNet.Common.Data.FieldDescription("Administrator_Password_Description")]
        [ProtectorNet.Common.Data.PlaceHolder("Administrator_Password_PlaceHolder")]
        public string Password { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]
        [System.ComponentModel.DataAnnotations.StringLength(16
                   , MinimumLength = 6)]
        [System.ComponentModel.DataAnnotations.Display
            (Name = "Administrator_PasswordConfirmation_Label",
             ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        [ProtectorNet.Common.Data.FieldDescription("Administrator_PasswordConfirmation_Description")]
        [ProtectorNet.Common.Data.PlaceHolder("Administrator_PasswordConfirmation_PlaceHolder")]
        public string PasswordConfirmation { get; set; }
    }

    [Route("/api/AuthDetails", Verbs = "GET")]
    [IgnoreLicenseRequestFilter]
    public class Details
    {
    }

    /// <summary>
    /// Flattens the administrator, customer, session, version, license and backup state into a
    /// single payload for the client.
    /// </summary>
    public class DetailsResponse
    {
        public AdministratorDetails Administrator { get; set; }
        public List<string> Privileges { get; set; }
        public DealerDetails Dealer { get; set; }
        public InstallationDetails Installation { get; set; }
        public ServiceStack.ServiceInterface.ServiceModel.ResponseStatus ResponseStatus { get; set; }
        public string SoftwareVersion { get; set; }
        public LicenseInfo License { get; set; }
        public bool LdapEnabled { get; set; }
        public bool MultiTenantMode { get; set; }
        public string TenantId { get; set; }
        public DateTime? LastBackup { get; set; }
        public bool BackupNotice { get; set; }
        public int? DefaultSiteCode { get; set; }

        public DetailsResponse()
        {
        }

        /// <summary>
        /// lastBackup is DateTime.MinValue when the backup query found no rows, and that case is
        /// handled apart from a real date.
        /// </summary>
        public DetailsResponse(IAdminSession session, Administrator admin, Customer customer, Version version , LicenseInfo license, DateTime lastBackup)
        {
            DefaultSiteCode = customer.DefaultSiteCode;
            Administrator = new AdministratorDetails
            {
                FirstName = admin.FirstName,
                LastName = admin.LastName,
                IsSystemAdmin = admin.SystemAdmin,
                FullName = admin.DisplayName,
                Id = admin.Id,
                PlaySoundOnAlert = admin.PlaySoundOnAlert
            };
            Dealer = new DealerDetails
            {
                EmailAddress = customer.DealerEmail,
                Name = customer.DealerName,
                PhoneNumber = customer.DealerPhoneNumber,
                Website = customer.DealerWebsite
            };
            SoftwareVersion = version.ToString();
            // A tenant Id of Guid.Empty means single-tenant; any other value turns MultiTenantMode
            // on. TenantId is sent either way.
            MultiTenantMode = session.Tenant.Id != Guid.Empty;
            TenantId = session.Tenant.Id.ToString();
            // With no backup, LastBackup stays null and the notice falls back to the customer's
            // original license start date.
            if (lastBackup == DateTime.MinValue)
            {
                BackupNotice = (DateTime.Now - customer.OriginalLicenseStartDate).Days > 7;
            }
            else
            {
                LastBackup = lastBackup;
                // TimeSpan.Days counts whole days only: a backup 7 days 23 hours old gives 7 and
                // no notice, while 8 days gives true.
                BackupNotice = (DateTime.Now - lastBackup).Days > 7;
            }

            // Each permission Id appears once even if granted on several partitions. Get(Details)
            // has already limited the list to partitions that are not deleted.
            Privileges = admin.PartitionPrivileges.Select(a => a.AvailablePermissionId).Distinct().ToList();

            License = license;
            // LDAP counts as enabled whenever the customer has a non-empty LDAPFQDN.
            LdapEnabled = !string.IsNullOrEmpty(customer.LDAPFQDN);
            PopulateInstallationDetails(customer);
        }

        /// <summary>
        /// The host name comes from the customer record, while both ports are read from the web
        /// server settings.
        /// </summary>
        private void PopulateInstallationDetails(Customer customer)
        {
            Installation = new InstallationDetails
            {
                HostName = customer.ServerAddress,
                WebServerPort = StartupHelpers.WebServerRegistryManager.WebServerSettings.HostPort,
                ManagementPort = StartupHelpers.WebServerRegistryManager.WebServerSettings.SMHostPort
            };
        }
    }

    public class AdministratorDetails
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public bool IsSystemAdmin { get; set; }
        public int Id { get; set; }
        public bool PlaySoundOnAlert { get; set; }
    }

    public class DealerDetails
    {
        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        public string Website { get; set; }

        public string EmailAddress { get; set; }
    }

    public class InstallationDetails
    {
        public int WebServerPort { get; set; }
        public string HostName { get; set; }

        public int ManagementPort { get; set; }
    }

    [Route("/api/IsAuthenticated", Verbs = "GET")]
    [IgnoreLicenseRequestFilter]
    public class IsAuthenticated
    {
    }

    public class IsAuthenticatedResponse
    {
        public ServiceStack.ServiceInterface.ServiceModel.ResponseStatus ResponseStatus { get; set; }
        public bool Authenticated { get; set; }
    }

    /// <summary>
    /// The UserName field is labelled "Email" through its Display attribute; RememberMe is
    /// optional, while the other two fields are required.
    /// </summary>
    public class LoginModel
    {
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.Display(Name = "Email")]
        public string UserName { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Password)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Password")]
        public string Password { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Remember me?")]
        public bool RememberMe { get; set; }
    }
}
