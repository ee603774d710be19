/*
 * Serves customer-wide settings: reading and updating the customer record, SMTP settings, clearing
 * panel change tracking, a live status overview, first-time setup, a software version check and
 * the server hostname. Most endpoints open a MainDatabaseContext for the admin session and first
 * load the customer whose Id matches the session's CustomerId. Get(GetOverview) collects the
 * upper-cased MACs of connected panels and passes them to one of the Build*StatusQuery helpers,
 * which match panels against that list. Post(InitialConfiguration) must run before any other
 * endpoint can find a customer, and it refuses to run once a customer exists. The three service
 * fields are resolved from the IOC container when each service instance is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using DataAnnotationsExtensions;
using Newtonsoft.Json;
using ProtectorNet.Common;
using ProtectorNet.CommServer;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Licensing;
using ProtectorNet.Dao;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.StartupHelpers;
using ProtectorNet.StatusManager;
using StatusDeviceType = ProtectorNet.StatusManager.StatusDeviceType;
using ProtectorWeb.Helpers;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using System.Reflection;
using System.Threading.Tasks;
using ProtectorNet.ByteTable;

namespace ProtectorNet.WebServices.CustomerService
{

    [ServiceDescription("Customer Service", "Manage options that affect the customer (global object). These options are shared accross all partitions")]
    public partial class CustomerService : HCServiceBase
    {

        /// <summary>
        /// Used by Get(GetConfiguration) to compute license status for the loaded customer.
        /// </summary>
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>();

        /// <summary>
        /// Used by Post(ClearChangeTrackerRequest) to drop pending panel changes per partition.
        /// </summary>
        private IPanelChangeTracker changeTracker = IOC.R<IPanelChangeTracker>();

        /// <summary>
        /// Its table data is cleared by Put(UpdateCustomerSettings) when the request names
        /// ServerAddress.
        /// </summary>
        private IByteTableManager byteTableManager = IOC.R<IByteTableManager>();

        [RequiresSysAdmin]
        [ServiceStack.ServiceInterface.Authenticate]
        [ServiceMethodDescription("Get Customer Configuration")]
        [ServiceReturnType(typeof(GetConfigurationResponse))]
        public object Get(GetConfiguration request)
        {

            var session = this.AdminSession;

            using (MainDatabaseContext context = new MainDatabaseContext(session, -1))
            {

                // Email and LDAP credential settings are loaded in the same query so
                // GetConfigurationResponse can read them from the customer. FirstOrDefault yields
                // null when the session's customer does not exist.
                Customer customer = context.Customers.IncludeProperties("EmailConfiguration", "LDAPCredentialConfigurationItems").Where(e => e.Id == session.CustomerId).FirstOrDefault();

                // A missing customer throws here, while Put(UpdateCustomerSettings) answers the
                // same case with a validation error.
                if (customer == null)
                {
                    throw new InvalidOperationException("Invalid Customer");
                }

                LicenseInfo licenceInfo = licenseManager.Status(customer);

                return new GetConfigurationResponse(customer, licenceInfo);

            }        
        }

        /// <summary>
        /// Carries no Authenticate attribute, so the version check answers without a login.
        /// </summary>
        [ServiceMethodDescription("Get latest software version info")]
        [ServiceReturnType(typeof(GetLatestSoftwareVersionResponse))]
        public object Get(GetLatestSoftwareVersion request)
        {
            string _cacheKey = "latest_software_version";
            // TimeSpan(0, 10, 0) is ten minutes; within that window every caller gets the cached
            // response under the one fixed key.
            TimeSpan _expireCacheIn = new TimeSpan(0, 10, 0);

            // The factory runs only on a cache miss, so the remote download happens at most once
            // per expiry window while the cache holds the entry.
            return RequestContext.ToOptimizedResultUsingCache<GetLatestSoftwareVersionResponse>(Cache, _cacheKey, _expireCacheIn,
                () =>
                {
                    // The current version is the version of the assembly that contains this
                    // service.
                    AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
                    Version currentVersion = assemblyName.Version;

                    WebClient wc = new WebClient();
                    wc.Headers.Add("User-Agent", "Nobody");
                    string versionInfo = wc.DownloadString(new Uri("http://updates.example/content/softwareVersions.json"));
                    VersionInfo info = JsonConvert.DeserializeObject<VersionInfo>(versionInfo);
                    // Version.Parse throws on a malformed releaseVersion, and that exception
                    // propagates out of the factory to the caller.
                    Version latestVersion = Version.Parse(info.valnebexAC.releaseVersion);

                    return new GetLatestSoftwareVersionResponse()
                    {
                        AvailableVersion = latestVersion,
                        CurrentVersion = currentVersion,
                        NewerAvailable = latestVersion > currentVersion
                    };
                }
            );
        }

        [RequiresSysAdmin]
        [ServiceStack.ServiceInterface.Authenticate]
        [ServiceMethodDescription("Update Customer Settings")]
        [ServiceReturnType(typeof(UpdateCustomerSettingsResponse))]
        public object Put(UpdateCustomerSettings request)
        {

            var session = this.AdminSession;

            // Changes are applied to the tracked customer entity and written only by the
            // SaveChanges call further down.
            using (MainDatabaseContext context = new MainDatabaseContext(session, -1))
            {

                Customer customer = context.Customers.Include("EmailConfiguration").Where(e => e.Id == session.CustomerId).FirstOrDefault();

                if (customer == null)
                {
                    // A missing customer is reported as a validation error on the Id member
                    // instead of an exception.
                    return ReturnValidationError(Request, Response, request, new ValidationResult[] { new ValidationResult("No Customer Found", new String[] { "Id" }) });
                }

                try
                {
                    // Bind copies each named property value onto the customer; a property that
                    // fails validation is turned into a validation response before anything is
                    // saved.
                    ModelBinder.Bind(customer, request.Properties, context);
                }
                catch (InvalidPropertyValidationException ex)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult[] { new ValidationResult(ex.ValidationResult.ErrorMessage, ex.ValidationResult.MemberNames) });
                }
                              
                // Only the presence of a ServerAddress entry is checked, so the byte table data is
                // cleared even when the value sent equals the stored one.
                if (request.Properties.FirstOrDefault(e=>e.Name == "ServerAddress")!=null)
                {
                    byteTableManager.ClearTableData();
                }

                // Called before SaveChanges, while the bound values are still pending in the
                // context.
                AdminLogFactory.CustomerActivity(context, ActivityType.Modify, session, customer, this.FindChanges<Customer, int>(context, customer.Id, e => e.Entity.Id));

                if (this.Validate(customer))
                {

                    // SaveChanges returns the number of entity entries written, which is passed
                    // back as Changes alongside the request's Id.
                    int changes = context.SaveChanges();

                    return new UpdateCustomerSettingsResponse() { Changes = changes, Id = request.Id };
                }
                else
                {
                    return null;
                }

            }

        }

        [ServiceStack.ServiceInterface.Authenticate]
        [ServiceMethodDescription("Update Email Settings")]
        [ServiceReturnType(typeof(ClearChangeTrackerResponse))]
        [RequiresAccessToAnyPartition(Permissions.Update_Panel)]
        public object Post(ClearChangeTrackerRequest request)
        {
            var session = this.AdminSession;

            using (MainDatabaseContext context = new MainDatabaseContext(session, -1))
            {

                // With a PartitionId only that one partition is cleared.
                if (request.PartitionId != null)
                {
                    changeTracker.ClearChanges(session, session.CustomerId, request.PartitionId.Value);
                }
                else
                {                    
                    // Without one, the query is enumerated by the foreach below, inside the using
                    // block, and yields the non-deleted partitions this session may update; each
                    // gets its own ClearChanges call.
                    IQueryable<Partition> partitionResults = context.Partitions.FilterPartitionByAccess(session, Permissions.Update_Panel).FilterSoftDeleted();
                    foreach (Partition p in partitionResults)
                    {                       
                        changeTracker.ClearChanges(session, session.CustomerId, p.Id);
                    }
                }

            }

            // The response is the same empty object whether one partition or many were cleared.
            return new ClearChangeTrackerResponse();
        }

        [RequiresSysAdmin]
        [ServiceStack.ServiceInterface.Authenticate]
        [ServiceMethodDescription("Update Email Settings")]
        [ServiceReturnType(typeof(UpdateEmailSettingsResponse))]
        public object Put(UpdateEmailSettings request)
        {

            var session = this.AdminSession;

            using (MainDatabaseContext context = new MainDatabaseContext(session, -1))
            {

                // Only the session's own customer is loaded, with its EmailConfiguration, so the
                // settings below attach to that customer.
                Customer customer = context.Customers.Include("EmailConfiguration").Where(e => e.Id == session.CustomerId).FirstOrDefault();

                EmailConfiguration config = customer.EmailConfiguration;

                // A non-empty HostAddress means create or update; an empty or null one means
                // delete the stored configuration.
                if (!String.IsNullOrEmpty(request.HostAddress))
                {

                    // A customer without settings gets a new EmailConfiguration added to the
                    // context before the fields are filled in.
                    if (config == null)
                    {
                        config = new EmailConfiguration();
                        context.EmailConfiguration.Add(config);
                    }

                    config.Username = request.Username;

                    // An empty or null Password leaves the stored password unchanged, so the other
                    // fields can be resaved without sending it again.
                    if (!String.IsNullOrEmpty(request.Password))
                    {
                        byte[] plainTextBytes = Encoding.UTF8.GetBytes(request.Password);
                        config.Password = Convert.ToBase64String(plainTextBytes);
                    }

                    config.HostAddress = request.HostAddress;
                    config.HostPort = request.HostPort;
                    config.ReplyAddress = request.ReplyAddress;
                    config.EnableSSL = request.EnableSSL;
                    config.CustomerId = customer.Id;

                    customer.EmailConfiguration = config; 

                    // The settings are saved before any test email, so they persist even when the
                    // test send fails.
                    context.SaveChanges();

                    // Only a requested test that fails reports false; when no test is requested
                    // TestEmailSent stays true.
                    bool sentTestEmail = true;

                    if(request.SendTestEmail){
                        sentTestEmail = SendTestEmail(config);
                    }

                    return new UpdateEmailSettingsResponse() { TestEmailSent = sentTestEmail};
                }
                else
                {
                    // Removing is skipped when no configuration exists, and SaveChanges still runs
                    // with nothing to write.
                    if (config != null)
                    {
                        context.EmailConfiguration.Remove(config);
                    }

                    context.SaveChanges();

                    return new UpdateEmailSettingsResponse() { TestEmailSent = false };
                }

            }

        }

        /// <summary>
        /// Sends one message from the reply address to itself through the client built from the
        /// configuration; returns true only when Send completes without throwing.
        /// </summary>
        private static bool SendTestEmail(EmailConfiguration record)
        {
            bool status = false;

            // GetClient is called before the try block, so an exception from it propagates to the
            // caller instead of producing false.
            var client = record.GetClient();

            try
            {
                System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(record.ReplyAddress, record.ReplyAddress);
                message.Body = "Your email settings appear to be configured correctly";
                message.Subject = "VAX Test Message";
                client.Send(message);
                status = true;
            }
            catch
            {
                status = false;
            }
            finally
            {
                client = null;
            }

            return status;
        }

        [ServiceStack.ServiceInterface.Authenticate]
        [ServiceMethodDescription("Get an overview of the current system status")]
        [ServiceReturnType(typeof(GetOverviewResponse<>))]
        public object Get(GetOverview request)
        {

            var session = this.AdminSession;

            // When the request gives no permission, View_Status is the access checked by the tree
            // builders.
            Permissions accessNeeded = request.Permission ?? Permissions.View_Status;

            using (MainDatabaseContext context = new MainDatabaseContext(session, -1))
            {

                IPanelStateManager stateManager = IOC.R<IPanelStateManager>(true);

                // Connected is asynchronous; it is run on a thread-pool task and waited on, so the
                // request blocks until the connected sessions are known.
                Task<IEnumerable<IPanelSession>> task = Task.Run(async () =>
                {
                    return await stateManager.Connected(session);
                });

                task.Wait();

                // Sessions with a null MAC are dropped and the rest upper-cased, e.g. "ab:cd"
                // becomes "AB:CD", matching the builders' comparison against each panel MAC's
                // ToUpper.
                List<String> macs =
                (from IPanelSession a in task.Result
                 where a.MacAddress != null
                 select a.MacAddress.ToUpper()).ToList();

                // Mode selects one tree builder; any mode not listed falls to the doors-and-floors
                // tree. Only the doors tree takes OnlyManaged and only the inputs tree takes
                // OnlyIO.
                switch (request.Mode)
                {
                    case StatusDeviceType.Elevators:
                        return new GetOverviewResponse<StatusTree>() { Status = BuildFloorStatusQuery(accessNeeded, session, context, macs, request.PartitionIds) };
                    case StatusDeviceType.Doors:
                        return new GetOverviewResponse<StatusTree>() { Status = BuildDoorStatusQuery(accessNeeded, session, context, request.OnlyManaged, macs, request.PartitionIds) };
                    case StatusDeviceType.Relays:
                        return new GetOverviewResponse<StatusTree>() { Status = BuildRelayStatusQuery(accessNeeded, session, context, macs, request.PartitionIds) };
                    case StatusDeviceType.Panel:
                        return new GetOverviewResponse<StatusTree>() { Status = BuildPanelStatusQuery(accessNeeded, session, context, macs, request.PartitionIds) };
                    case StatusDeviceType.Inputs:
                        return new GetOverviewResponse<StatusTree>() { Status = BuildInputStatusQuery(accessNeeded, session, context, macs, request.PartitionIds, request.OnlyIO) };
                    default:
                        return new GetOverviewResponse<StatusTree>() { Status = BuildDoorsAndFloorsStatusQuery(accessNeeded, session, context, macs, request.PartitionIds) };
                }

            }
        }

        /// <summary>
        /// Carries no Authenticate attribute; outside multi-tenant mode it returns an empty
        /// response, otherwise the server address and dealer details from the tenant configuration.
        /// </summary>
        public object Get(GetInitialSettings request)
        {

            if (!this.multiTenantConfigurationManager.MultiTenantMode)
            {
                return new GetInitialSettingsResponse();
            }

            MultiTenantConfiguration config = this.multiTenantConfigurationManager.LoadConfiguration();

            return new GetInitialSettingsResponse()
            {
                ServerAddress = config.ServerAddress,
                DealerName = config.DealerName,
                DealerEmail = config.DealerEmail,
                DealerPhone = config.DealerPhone,
                DealerSite = config.DealerSite
            };

        }

        [ServiceMethodDescription("Peform initial customer configuration. This can only be done if a customer does not exist in the deployed version")]
        [ServiceReturnType(typeof(InitialConfigurationResponse))]
        public object Post(InitialConfiguration request)
        {

            // The context is opened from the connection string rather than an admin session, as
            // this endpoint carries no Authenticate attribute and no administrator exists yet.
            using (MainDatabaseContext context = new MainDatabaseContext(this.GetConnectionString(), -1))
            {

                // Any existing customer row blocks setup, so the seeding below can run only once
                // per database.
                if (context.Customers.Count() > 0)
                {
                    throw new InvalidOperationException("Customer Already Created. Initial Configuration Cannot be Run");
                }

                try
                {
                    // Adds the configured SM user to the backup operator, data writer and data
                    // reader database roles.
                    context.Database.ExecuteSqlCommand("EXEC sp_addrolemember 'db_backupoperator', {0}", StartupHelpers.WebServerRegistryManager.WebServerSettings.SMUser);
                    context.Database.ExecuteSqlCommand("EXEC sp_addrolemember 'db_datawriter', {0}", StartupHelpers.WebServerRegistryManager.WebServerSettings.SMUser);
                    context.Database.ExecuteSqlCommand("EXEC sp_addrolemember 'db_datareader', {0}", StartupHelpers.WebServerRegistryManager.WebServerSettings.SMUser);
                }
                catch 
                {
                }

                // The three keys from RequestLic are handed to the new Customer's constructor.
                byte[] dKey = RequestLic.GetDKey();
                byte[] mKey = RequestLic.GetMKey();
                byte[] fKey = RequestLic.GetFKey();

                // The same salt is used to encrypt the first administrator's password and is
                // stored with it.
                int salt = ProtectorWeb.Helpers.CyvonixSecurityProvider.GetSalt();

                Customer customer = context.Customers.Add(new Customer(request.Name, request.Description, fKey, dKey, mKey)
                    {
                        ServerAddress = request.ServerAddress,
                        ServerPort = 9876,
                        DealerName = request.DealerName,
                        DealerEmail = request.DealerEmail,
                        DealerPhoneNumber = request.DealerPhoneNumber,
                        DealerWebsite = request.DealerWebsite,
                        LDAPAutoGeneratedPinSize = 5
                    });

                // Email settings are created only when a host address is given; the password is
                // stored in the same form that Put(UpdateEmailSettings) uses.
                if (!String.IsNullOrEmpty(request.EmailHostAddress))
                {

                    string password = null;

                    if (!String.IsNullOrEmpty(request.EmailPassword))
                    {
                        password = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(request.EmailPassword));
                    }

                    customer.EmailConfiguration = new EmailConfiguration()
                    {
                        EnableSSL = request.EmailEnableSSL,
                        HostAddress = request.EmailHostAddress,
                        Name = "Email Configuration",
                        Password = password,
                        Username = request.EmailUsername,
                        ReplyAddress = request.EmailReplyAddress,
                        HostPort = request.EmailHostPort
                    };

                    context.EmailConfiguration.Add(customer.EmailConfiguration);
                }

                // One default partition is created for the customer, with configuration options
                // set up and auto update enabled at a timer value of 15.
                Partition partition = context.Partitions.Add(new Partition("Default Partition", null) { Customer = customer }).SetupConfigurationOptions();
                partition.EnableAutoUpdate = true;
                partition.AutoUpdateTimer = 15;

                // The default site takes the request's time zone and belongs to the default
                // partition.
                Site site = context.Sites.Add(new Site("Default Site", "Default Site Created By VAX", request.TimeZone)
                {
                    Customer = customer,
                    Partition = partition
                });

                // Area number 0 is seeded as the area outside any user-defined anti-passback area.
                context.Areas.Add(new Area()
                {
                    Name = "No Area",
                    Description = "Represents the area outside user defined anti-passback areas",
                    AreaNumber = 0,
                    Site = site,
                    Partition = partition 
                });

                // The first administrator is created with the flag true and credentials built from
                // the encrypted password and its salt.
                context.Administrators.Add(new Administrator(request.FirstName, request.LastName, request.Username, true) { Customer = customer }).SetCredentialInfo(CyvonixSecurityProvider.Encrypt(request.Password, salt), salt);

                // Sixteen security levels, numbered 0 to 15, are seeded; levels 0, 1, 7 and 15
                // pass false as the last argument and the other twelve pass true.
                context.SecurityLevels.Add(new SecurityLevel(0, "Default: Follow Schedule", null, DoorTimeZoneMode.Card, false) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(1, "Code Yellow", null, DoorTimeZoneMode.Card, false) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(2, "Level 3", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(3, "Level 4", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(4, "Level 5", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(5, "Level 6", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(6, "Level 7", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(7, "Code Orange", null, DoorTimeZoneMode.Card, false) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(8, "Level 9", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(9, "Level 10", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(10, "Level 11", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(11, "Level 12", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(12, "Level 13", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(13, "Level 14", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(14, "Level 15", null, DoorTimeZoneMode.Card, true) { Customer = customer });
                context.SecurityLevels.Add(new SecurityLevel(15, "Code Red", null, DoorTimeZoneMode.Card, false) { Customer = customer });

                // A single SaveChanges writes the customer, email settings, partition, site, area,
                // administrator and security levels together.
                context.SaveChanges();

                // The test email's result is not reported; the response is the same either way.
                if (request.SendTestEmail && !String.IsNullOrEmpty(request.EmailHostAddress))
                {
                    SendTestEmail(customer.EmailConfiguration);
                }

                // enable multitenant config for future logins if disabled by default
                MultiTenantConfiguration multiTenantConfig = this.multiTenantConfigurationManager.LoadConfiguration();
                // When multi-tenant configuration is enabled and has items, this endpoint's tenant
                // item is switched on if it was disabled, and the configuration is saved only when
                // that change is made.
                if ((multiTenantConfig.Enabled) && (multiTenantConfig.ConfigurationItems.Count > 0))
                {
                    MultiTenantConfigurationItem item = multiTenantConfig.GetTenantConfigByEndpoint(this.GetTenantEndpoint());
                    if ((item != null) && !item.Enabled)
                    {
                        item.Enabled = true;
                        this.multiTenantConfigurationManager.SaveConfiguration(multiTenantConfig);
                    }
                }

                return new InitialConfigurationResponse();

            }

        }

        /// <summary>
        /// Carries no Authenticate attribute; the response holds the fully qualified domain name
        /// from DnsHelper.
        /// </summary>
        [ServiceMethodDescription("Gets servers hostname if available")]
        [ServiceReturnType(typeof(GetServerHostNameResponse))]
        public object Get(GetServerHostName request)
        {
            return new GetServerHostNameResponse() { Hostname = DnsHelper.GetFQDN() };
        }

    }
}
