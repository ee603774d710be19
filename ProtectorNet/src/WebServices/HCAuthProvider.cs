/*
 * Authenticates administrators by username and password, either against a locally stored password
 * or through an LDAP bind, depending on each administrator's authentication method.
 * TryAuthenticate drives the flow: it resolves the tenant database, loads the administrator,
 * applies a lockout window built from the two configurable limits, and on success fills the
 * session through BuildAdminSession. Counters, login time and the customer's LUL value are then
 * committed in one SaveChanges. Failed attempts raise a per-administrator counter and timestamp
 * that the next call reads to decide the lockout. IsLDAPAuthenticated escapes the account name
 * with EscapeLdapFilterValue and rejects disabled accounts through IsLDAPAccountActive.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using log4net;
using ProtectorNet.AD;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Linking.Server;
using ProtectorNet.Linking.Triggers;
using ProtectorWeb.Helpers;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using System.Net;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Credential based authentication provider.
    /// </summary>
    public class HCAuthProvider : CredentialsAuthProvider
    {
        /// <summary>
        /// Shared by every instance; the static IsLDAPAuthenticated also logs through it.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(HCAuthProvider));

        /// <summary>
        /// These three collaborators are resolved once, when the provider is constructed, and are
        /// reused for every authentication attempt.
        /// </summary>
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>(true);
        private IMultiTenantConfigurationManager multiTenantConfigurationManager = IOC.R<IMultiTenantConfigurationManager>(true);
        private IADManager adManager = IOC.R<IADManager>(true);
        /// <summary>
        /// Number of stored failures at which the lockout window starts to apply; it is read from
        /// app settings on every access.
        /// </summary>
        public int MaxPasswordAttempts
        {
            get
            {

                int max;
                // A missing key or a non-integer value falls back to the default, so "5" gives 5
                // while "five" gives 3.
                if (ConfigurationManager.AppSettings["MaxPasswordAttempts"] != null && int.TryParse(ConfigurationManager.AppSettings["MaxPasswordAttempts"], out max))
                    return max;
                return 3;
            }
        }

        /// <summary>
        /// max time to keep them out after too many failed login attempts
        /// </summary>
        public int MaxPasswordAttemptsDelay
        {
            get
            {

                int max;
                // The value is in minutes, because TryAuthenticate adds it with AddMinutes to the
                // last failure time; a missing or unparsable setting yields 15.
                if (ConfigurationManager.AppSettings["MaxPasswordAttemptLockoutTime"] != null && int.TryParse(ConfigurationManager.AppSettings["MaxPasswordAttemptLockoutTime"], out max))
                    return max;
                return 15;
            }
        }

        /// <summary>
        /// <inheritdoc cref="CredentialsAuthProvider" />
        /// Only returns TRUE if an active admin exists with the given username and password.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public override bool TryAuthenticate(IServiceBase authService, string userName, string password)
        {
            var valid = false;
            var thisAdmin = new { userName = userName };

            // Client address for the login activity records; the cast requires the original
            // request to be an HttpListenerRequest and throws InvalidCastException for any other
            // type.
            var ip = ((HttpListenerRequest)authService.RequestContext.Get<IHttpRequest>().OriginalRequest).RemoteEndPoint.Address.ToString();
            var request = authService.RequestContext.Get<IHttpRequest>();
            // In multi-tenant mode the tenant must already be present in the request's Items under
            // "Tenant"; otherwise a single tenant is built from the MainDatabaseContext connection
            // string.
            var multiTenantMode = multiTenantConfigurationManager.MultiTenantMode;
            MultiTenantConfigurationItem tenant = null;

            if (multiTenantMode)
            {
                // A missing key, a null entry, or an entry of another type (which the as-cast
                // below turns into null) all end in the same InvalidOperationException.
                if (!request.Items.Keys.Contains("Tenant") || request.Items["Tenant"] == null)
                    throw new InvalidOperationException("Tenant Not Found");

                tenant = request.Items["Tenant"] as MultiTenantConfigurationItem;
                if (tenant == null)
                    throw new InvalidOperationException("Tenant Not Found");
            }
            else
            {
                // Outside multi-tenant mode, a tenant with no endpoints or panel MACs is built on
                // the fly so that the rest of the method treats both modes alike.
                tenant = new MultiTenantConfigurationItem()
                {
                    Id = Guid.Empty,
                    ConnectionString = ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString,
                    Enabled = true,
                    Name = "",
                    EndPoints = new System.Collections.Generic.List<string> { },
                    PanelMACs = new System.Collections.Generic.List<string> { }
                };
            }
            // All reads and writes below go through this one context, including the login activity
            // records, and every return is preceded by SaveChanges; the lockout exception leaves
            // without saving.
            using (var context = new MainDatabaseContext(tenant.AsTenantConfig()))
            {

                log.DebugFormat("Attempting to authorize admin {0}", thisAdmin.userName);

                // The username match is case-insensitive and soft-deleted administrators are
                // skipped; if several records match, FirstOrDefault takes whichever one the query
                // returns first.
                var admin = context.Administrators
                    .IncludeProperties("Credentials", "Customer", "PartitionPrivileges")
                    .Where(a => a.Credentials.Username.ToLower() == thisAdmin.userName.ToLower() && a.DeletedOn == null && a.Credentials != null)
                    .FirstOrDefault();

                // ist failed attempt
                if (admin == null || admin.Credentials == null)
                {
                    // An unknown username is recorded as a failed login with no session, but no
                    // counter is raised because there is no administrator record to hold it.
                    AdminLogFactory.AdministratorLoginActivity(context, ActivityType.LoginFailed, null, ip);
                    context.SaveChanges();
                    return false;
                }

                // check if the user is already locked out with too many attempts
                if (admin.LoginAttempts >= MaxPasswordAttempts && admin.LastLoginAttempt != null)
                {
                    // The lockout applies only while the last failure is younger than the delay.
                    // With 3 attempts allowed, a 15-minute delay and a last failure 10.8 minutes
                    // ago, 4.2 minutes remain, and Math.Ceiling makes the message say 5.
                    var delayExpiry = admin.LastLoginAttempt.Value.AddMinutes(MaxPasswordAttemptsDelay);
                    if (delayExpiry > DateTime.UtcNow)
                    {
                        // The lockout trigger fires before the exception, and the password is
                        // never checked while locked, so a correct password cannot shorten the
                        // window.
                        IOC.R<ILinkingManager>(true).TriggerLogin(tenant.AsTenantConfig(), admin, LoginTriggers.Lockout);
                        throw new InvalidOperationException(string.Format("Account locked for {0} minutes due to too many failed password attempts", Math.Ceiling((delayExpiry - DateTime.UtcNow).TotalMinutes)));
                    }
                }


                valid = false;

                // License status is fetched once and reused by both success branches to decide the
                // customer's LUL value.
                var lStatus = licenseManager.Status(admin.Customer);

                if (admin.AuthenticationMethod == AuthenticationMethod.Local)
                {
                    log.DebugFormat("Attempting to authorize admin {0} using local authentication", thisAdmin.userName);
                    // Compares the stored password with the value produced from the supplied
                    // password and the stored salt; Salt.Value throws if the salt is null.
                    valid = admin.Credentials.Password == CyvonixSecurityProvider.Encrypt(password, admin.Credentials.Salt.Value);
                    if (valid)
                    {
                        //change login details to successful
                        admin.LastLoginAttempt = null;
                        admin.LoginAttempts = 0;


                        // The counters are reset in memory before the session is built, and all of
                        // this branch's changes are committed together by the SaveChanges below.
                        var session = BuildAdminSession(authService, tenant, context, admin);

                        AdminLogFactory.AdministratorLoginActivity(context, ActivityType.LoginSuccess, session, ip);
                        log.DebugFormat("Admin {0} authorized successfully", thisAdmin.userName);

                        admin.LastLoginTime = DateTime.UtcNow;
                        // Licensed or trial status clears LUL; expired-grace or unlicensed status
                        // sets it to now only when it is empty, so repeated logins keep the first
                        // timestamp, and any other status leaves it unchanged.
                        if (lStatus.Status == LicenseStatus.Licensed || lStatus.Status == LicenseStatus.Trial)
                        {
                            admin.Customer.LUL = null;
                        }
                        else if (lStatus.Status == LicenseStatus.ExpiredGracePeriod || lStatus.Status == LicenseStatus.NotLicensed)
                        {
                            //this will prevent any forced updating of LUL as the date will already be set
                            if (admin.Customer.LUL == null)
                            {
                                admin.Customer.LUL = DateTime.UtcNow;
                            }
                        }

                        // The success trigger runs before SaveChanges, so the administrator it
                        // receives has counters reset that are not yet persisted.
                        IOC.R<ILinkingManager>(true).TriggerLogin(tenant.AsTenantConfig(), admin, LoginTriggers.Success);
                        context.SaveChanges();

                        return true;
                    }
                }
                else
                {
                    // Any authentication method other than Local or Ldap skips both checks and is
                    // counted as a failed attempt below.
                    if (admin.AuthenticationMethod == AuthenticationMethod.Ldap)
                    {
                        log.DebugFormat("Attempting to authorize admin {0} using ldap authentication", thisAdmin.userName);
                        string firstName;
                        string lastName;
                        string email;
                        var configuration = adManager.GetConfiguration();
                        // LDAP is tried only when a configuration exists, allows LDAP and names a
                        // domain; if any of these is missing, the attempt counts as a failure just
                        // like a wrong password.
                        if (configuration != null && configuration.AllowLDAPAuthentication
                            && !string.IsNullOrEmpty(configuration.LDAPFQDN) &&
                            IsLDAPAuthenticated(configuration, thisAdmin.userName, password, out firstName, out lastName, out email))
                        {
                            // The session is filled from the administrator's stored names before
                            // the LDAP values below overwrite them, so it carries the previously
                            // stored names.
                            var session = BuildAdminSession(authService, tenant, context, admin);

                            AdminLogFactory.AdministratorLoginActivity(context, ActivityType.LoginSuccess, session, ip);
                            log.DebugFormat("Admin {0} authorized successfully", thisAdmin.userName);

                            // On success IsLDAPAuthenticated never returns a null email
                            // ("Unavailable" when the directory has none), so Username gets that
                            // text; only a missing first or last name becomes "Unknown".
                            admin.FirstName = firstName ?? "Unknown";
                            admin.LastName = lastName ?? "Unknown";
                            admin.Username = email ?? "Unknown";
                            admin.LastLoginTime = DateTime.UtcNow;

                            //change login details to successful
                            admin.LastLoginAttempt = null;
                            admin.LoginAttempts = 0;

                            if (lStatus.Status == LicenseStatus.Licensed || lStatus.Status == LicenseStatus.Trial)
                            {
                                admin.Customer.LUL = null;
                            }
                            else if (lStatus.Status == LicenseStatus.ExpiredGracePeriod || lStatus.Status == LicenseStatus.NotLicensed)
                            {
                                //this will prevent any forced updating of LUL as the date will already be set
                                if (admin.Customer.LUL == null)
                                {
                                    admin.Customer.LUL = DateTime.UtcNow;
                                }
                            }

                            IOC.R<ILinkingManager>(true).TriggerLogin(tenant.AsTenantConfig(), admin, LoginTriggers.Success);
                            context.SaveChanges();

                            return true;
                        }
                    }
                }

                // Both success branches return early, so reaching this point always means a failed
                // attempt.
                if (!valid)
                {
                    // set lockout counters.
                    admin.LoginAttempts = (admin.LoginAttempts ?? 0) + 1;
                    // The counter is reset only on success, so after a lockout expires, one more
                    // failure pushes it past the limit again and starts a new full lockout from
                    // now.
                    admin.LastLoginAttempt = DateTime.UtcNow;
                    IOC.R<ILinkingManager>(true).TriggerLogin(tenant.AsTenantConfig(), admin, LoginTriggers.Failure);
                    AdminLogFactory.AdministratorLoginActivity(context, ActivityType.LoginFailed, null, ip);
                    context.SaveChanges();
                }

                return valid;
            }
        }

        /// <summary>
        /// Checks whether the LDAP account is active
        /// </summary>
        private static bool IsLDAPAccountActive(DirectoryEntry de)
        {
            if (de.NativeGuid == null) return false;

            // flags to check for if account is disabled 
            // 0x0002 - (512+2) = normal account + disabled
            // 0x0202 - (512+514) = normal account and dont expire password + disabled
            // 0x10202 - (512+514+65536) = normal account + dont expire password + disabled + password doesn’t expire
            int flags = (int)de.Properties["userAccountControl"].Value;
            // An account whose userAccountControl has the 0x0002 bit set is reported inactive,
            // whatever other bits are present: 514 (512 + 2) is inactive, while 512 or 66048 is
            // active.
            if (!Convert.ToBoolean(flags & 0x0002)) return true;
            return false;
        }

        /// <summary>
        /// Escapes a value so it can be placed safely inside an LDAP search filter
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            // Each backslash, asterisk, parenthesis or NUL is replaced by a backslash and two hex
            // digits, so "j(doe)*" becomes "j\28doe\29\2a"; all other characters pass through
            // unchanged.
            var escaped = new StringBuilder();
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Checks whether the credentials passed are authenticated against AD
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="usr"></param>
        /// <param name="pwd"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="email"></param>
        public static bool IsLDAPAuthenticated(ADConfiguration configuration, string usr, string pwd, out string firstName, out string lastName, out string email)
        {
            //This function takes three inputs - LDAP URL, User login ID and Password and returns the result if authentication was successful or not
            bool authentic = false;
            // The outputs start as null so that every failure path, including the caught
            // exceptions, leaves them null.
            firstName = null;
            lastName = null;
            email = null;

            //We will use the Directory Entry Class (This class is defined in the system.directoryservices namespace)
            try
            {
                //This piece of code will check whether the passed on LDAP URL, User name and Pwd combination are valid or not
                using (DirectoryEntry entry = new DirectoryEntry(configuration.ConnectionString, usr, pwd))
                {
                    // The entry binds with the caller's own credentials, so a wrong password makes
                    // the search fail with an exception that is caught and logged below.
                    using (DirectorySearcher adSearcher = new DirectorySearcher(entry))
                    {
                        // Only the part after the last backslash is used as the account name, so
                        // "CORP\jdoe" searches for samAccountName=jdoe.
                        adSearcher.Filter = "(samAccountName=" + EscapeLdapFilterValue(usr.Split('\\').Last()) + ")";
                        adSearcher.PropertiesToLoad.Add("givenName");
                        adSearcher.PropertiesToLoad.Add("sn");
                        adSearcher.PropertiesToLoad.Add("mail");

                        var result = adSearcher.FindOne();

                        // No match, or a disabled account, returns false directly with nothing
                        // logged.
                        if (result == null) return false;

                        var userEntry = result.GetDirectoryEntry();
                        if (!IsLDAPAccountActive(userEntry))
                            return false;

                        // Names are read from the found user's own entry, and a missing attribute
                        // gives null for first and last name.
                        firstName = userEntry.Properties["givenName"] != null && userEntry.Properties["givenName"].Value != null ? userEntry.Properties["givenName"].Value.ToString() : null;
                        lastName = userEntry.Properties["sn"] != null && userEntry.Properties["sn"].Value != null ? userEntry.Properties["sn"].Value.ToString() : null;
                        email = (userEntry.Properties["mail"] != null && userEntry.Properties["mail"].Value != null) ? userEntry.Properties["mail"].Value.ToString() : "Unavailable"; //extra check as email address maybe left empty - we want login to be successful with empty values if they are not set
                        var nativeObject = entry.NativeObject;
                        authentic = true; //Authentication is successful

                    }
                }
            }
            catch (DirectoryServicesCOMException directoryError)
            {
                // COM errors log the inner exception when there is one; both handlers swallow the
                // error, so the caller only sees false.
                log.Error("LDAP Authentication Error: (" + usr + ")", directoryError.InnerException ?? directoryError);
            }
            catch (Exception error)
            {
                log.Error("LDAP Authentication Error: (" + usr + ")", error);
            }
            return authentic; //Return the result
        }

        /// <summary>
        /// Creates a session store item for an authenticated Administrator
        /// </summary>
        /// <param name="authService">The current request context object reference</param>
        /// <param name="tenant">The tenant the administrator belongs to</param>
        /// <param name="db">A database context instance for looking up the required partition data</param>
        /// <param name="admin">The logged in admin account</param>
        private static HCCustomSession BuildAdminSession(IServiceBase authService, MultiTenantConfigurationItem tenant, MainDatabaseContext db, Administrator admin)
        {
            // Reuses the current session, which must be an HCCustomSession; any other session type
            // makes the cast yield null and the next assignment throw.
            var session = authService.GetSession(false) as HCCustomSession;
            session.IsAuthenticated = true;
            session.CustomerId = admin.CustomerId;
            session.UserName = admin.Credentials.Username;
            session.DisplayName = admin.FullName;
            session.Email = admin.Username;
            session.FirstName = admin.FirstName;
            session.LastName = admin.LastName;
            session.AdministratorId = admin.Id;
            session.FullName = admin.FullName;
            session.IsSysAdmin = admin.SystemAdmin;
            session.Tenant = tenant;
            
            // dont return partition privileges for sysadmins
            if (!session.IsSysAdmin)
                session.Partitions = (from app in db.AdministratorPartitionPrivileges.Cast<AdministratorPartitionPrivilege>()
                                      where app.AdministratorId == admin.Id
                                      group app by app.PartitionId into appGroup
                                      select new PartitionInfo
                                      {
                                          // Privilege rows are grouped by partition, so rows
                                          // (5,1), (5,2), (7,1) become partition 5 with
                                          // permissions [1,2] and partition 7 with [1].
                                          Id = appGroup.Key,
                                          Permissions = appGroup.Select(a => a.AvailablePermissionId).ToList()
                                      }).ToList();
            else
                session.Partitions = new System.Collections.Generic.List<PartitionInfo>();

            return session;
        }

        /// <summary>
        /// Overrides the base hook only to mark the session authenticated and store it for
        /// SessionExpiry; tokens and authInfo are not used.
        /// </summary>
        public override void OnAuthenticated(IServiceBase authService, IAuthSession session, IOAuthTokens tokens, Dictionary<string, string> authInfo)
        {
            //We need only username data
            session.IsAuthenticated = true;
            authService.SaveSession(session, SessionExpiry);
        }

        /// <summary>
        /// The input is lowercased because the pattern lists only lowercase letters; s must not be
        /// null.
        /// </summary>
        private bool IsValidEmailAddress(string s)
        {
            var regex = new System.Text.RegularExpressions.Regex("^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?");
            return regex.IsMatch(s.ToLower());
        }
    }
}
