/*
 * Serves the tenant REST routes. It lists, reads, adds, updates and deletes tenant entries in the
 * multi-tenant configuration, reports a tenant's license and backup schedule, lists panels with no
 * tenant, and converts a single-tenant install to multi-tenant mode. The add and update handlers
 * load the whole configuration, change it in memory, reject endpoint or panel MAC clashes with an
 * ArgumentException, update the unknown-panel tracker and only then save. Because of that order, a
 * rejected request leaves the stored configuration unchanged. A tenant's own database is opened
 * with its connection string to read the first customer and the panels that are not deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Web;
using ServiceStack.FluentValidation;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using ProtectorNet;
using ProtectorNet.Backup;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace SystemManagementWeb
{
    /// <summary>
    /// Used as the type of the backup interval in the license report, where only Daily and Weekly
    /// produce a schedule text.
    /// </summary>
    public enum BackupIntervalMode
    {
        Disabled,
        Daily,
        Weekly,
        Monthly
    }

    /// <summary>
    /// Authenticate makes ServiceStack refuse every route here unless the caller has an
    /// authenticated session.
    /// </summary>
    [Authenticate]
    public class TenantService : Service
    {
        private IMultiTenantConfigurationManager manager;
        private IUnknownPanelTracker unknownPanels;
        private BackupSettingsManager backupSettingsManager;
        /// <summary>
        /// This and the next two properties create their helper on first access and then reuse it
        /// for the rest of this service instance.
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

        public IUnknownPanelTracker UnknownPanelTracker
        {
            get
            {
                if (unknownPanels == null)
                {
                    unknownPanels = new UnknownPanelTracker();
                }
                return unknownPanels;
            }
        } 

        public BackupSettingsManager BackupSettingsManager
        {
            get
            {
                if (backupSettingsManager == null)
                {
                    backupSettingsManager = new BackupSettingsManager();
                }
                return backupSettingsManager;
            }
        } 

        public object ConfigurationManager { get; private set; }

        public object Get(GetTenants tenants)
        {
            return TenantConfigManager.LoadConfiguration().ConfigurationItems;
        }

        public object Get(GetTenant request)
        {
            return TenantConfigManager.LoadConfiguration().GetTenantConfig(request.Id);
        }

        /// <summary>
        /// Builds the license summary: the backup schedule from the tenant's backup settings, and
        /// the account number, expiry and package from the tenant database's first customer.
        /// </summary>
        public object Get(GetTenantLicense request)
        {
            MultiTenantConfigurationItem tenantConfigurationItem = TenantConfigManager.LoadConfiguration().GetTenantConfig(request.Id);
            if (tenantConfigurationItem == null)
            {
                throw new ArgumentException("Unable to find tenant with given Id.");
            }

            BackupRunnerSettings settings = BackupSettingsManager.Load(tenantConfigurationItem.Id);
            // This text stays in place when no settings exist or the interval is Disabled or
            // Monthly, since the switch handles only Daily and Weekly.
            string backupSchedule = "Not Scheduled";
            if (settings != null)
            {
                switch (settings.BackupInterval)
                {
                    case BackupIntervalMode.Daily:
                        // With an en-US culture and a selected time of 02:00, this gives "Daily @
                        // 2:00 AM". The weekly case gives, for example, "Monday @ 2:00 AM".
                        backupSchedule = string.Format("Daily @ {0}", settings.SelectedTime.Value.ToShortTimeString());
                        break;

                    case BackupIntervalMode.Weekly:
                        backupSchedule = string.Format("{0} @ {1}",
                            settings.WeeklyDayOfWeek.ToString(),
                            settings.SelectedTime.Value.ToShortTimeString());
                        break;
                }
            }

            using (MainDatabaseContext db = new MainDatabaseContext(tenantConfigurationItem.ConnectionString, -1))
            {
                if (db.Database.Exists())
                {
                    Customer customerAccount = db.Customers.FirstOrDefault();

                    if (customerAccount != null)
                    {
                        LocalLicenseManager manager = new LocalLicenseManager();
                        LicenseInfo info = manager.Status(customerAccount);
                        return new TenantLicense
                        {
                            AccountNumber = Convert.ToInt32(customerAccount.AccountNumber),
                            LicenseExpiry = info.ExpiryDate,
                            Package = info.Product.ToString(),
                            BackupSchedule = backupSchedule
                        };
                    }
                }
            }

            // Reached when the database does not exist or holds no customer. AccountNumber is then
            // 0 and LicenseExpiry is the DateTime default.
            return new TenantLicense
            {
                BackupSchedule = backupSchedule
            };
        }

        /// <summary>
        /// Adds a tenant with a fresh Guid and returns that Guid. The tenant is enabled only if its
        /// database can be reached and exists.
        /// </summary>
        public object Post(AddTenant request)
        {
            if (request.EndPoints == null || request.EndPoints.Count == 0)
            {
                throw new ArgumentException("You must provide at least one end point for a tenant.");
            }

            MultiTenantConfiguration tenantConfig = TenantConfigManager.LoadConfiguration();
            MultiTenantConfigurationItem newTenant = new MultiTenantConfigurationItem();
            newTenant.Id = Guid.NewGuid();
            newTenant.Name = request.Name;
            newTenant.Enabled = false;
            newTenant.ConnectionString = request.ConnectionString;
            // Stored endpoints are kept in their sanitized form, for example "Main Site-2" becomes
            // "mainsite2".
            newTenant.EndPoints = request.EndPoints.ConvertAll(e => Sanitize(e));
            newTenant.PanelMACs = request.PanelMACs;

            string existingEndpoint = request.EndPoints.FirstOrDefault(e => tenantConfig.GetTenantConfigByEndpoint(e) != null);
            if (existingEndpoint != null)
            {
                throw new ArgumentException(string.Format("Endpoint {0} is already defined to another tenant.", existingEndpoint));
            }

            // Any failure while probing the database is swallowed, so an unreachable database
            // still saves the tenant, disabled and with only the MACs from the request.
            try
            {
                using (MainDatabaseContext db = new MainDatabaseContext(newTenant.ConnectionString, 5))
                {
                    if (db.Database.Exists())
                    {
                        newTenant.Enabled = true;
                        // Merges the request's MACs with those of every panel not marked deleted,
                        // without duplicates. The clash check below runs after this step, so MACs
                        // read from the database are checked too.
                        newTenant.PanelMACs = request.PanelMACs.Union(db.Panels.Where(e => e.DeletedOn == null).Select(e => e.PanelMacAddress)).ToList();
                    }
                }
            }
            catch (Exception)
            {
            }

            string existingMac = newTenant.PanelMACs.FirstOrDefault(e => tenantConfig.GetTenantConfigByMAC(e) != null);
            if (existingMac != null)
            {
                throw new ArgumentException(string.Format("Panel {0} is already defined to another tenant.", existingMac));
            }

            // Links the tenant's panels to the new Id in the tracker before the configuration is
            // saved.
            UnknownPanelTracker.Associate(newTenant.PanelMACs, newTenant.Id);
            tenantConfig.ConfigurationItems.Add(newTenant);
            TenantConfigManager.SaveConfiguration(tenantConfig);
            return newTenant.Id;
        }

        /// <summary>
        /// Updates an existing tenant in place and returns its Id. A missing Id gives an
        /// ArgumentException.
        /// </summary>
        public object Put(UpdateTenant request)
        {
            MultiTenantConfiguration configuration = TenantConfigManager.LoadConfiguration();
            MultiTenantConfigurationItem tenant = configuration.GetTenantConfig(request.Id);
            if (tenant == null)
            {
                throw new ArgumentException("Unable to find tenant with given Guid.");
            }

            // The stored tenant object is changed before the clash checks, so the lookups below
            // already see the new values. If a check throws, nothing is saved.
            tenant.Name = request.Name;
            tenant.Enabled = request.Enabled;
            tenant.ConnectionString = request.ConnectionString;
            tenant.EndPoints = request.EndPoints.ConvertAll(e => Sanitize(e));
            // Where captures the old list before it is replaced on the next line, and runs later.
            // With old MACs [A, B] and new MACs [B, C], it yields A, so B and C are associated and
            // A is unassociated.
            var unregisteredMACs = tenant.PanelMACs.Where(e => !request.PanelMACs.Contains(e));
            tenant.PanelMACs = request.PanelMACs;

            // The object casts force a reference comparison: an endpoint counts as taken when its
            // lookup result is not this same tenant object.
            string existingEndpoint = request.EndPoints.FirstOrDefault(e => (object)configuration.GetTenantConfigByEndpoint(e) != (object)tenant);
            if (existingEndpoint != null)
            {
                throw new ArgumentException(string.Format("Endpoint {0} is already defined to another tenant.", existingEndpoint));
            }

            string existingMac = request.PanelMACs.FirstOrDefault(e => (object)configuration.GetTenantConfigByMAC(e) != (object)tenant);
            if (existingMac != null)
            {
                throw new ArgumentException(string.Format("Panel {0} is already defined to another tenant.", existingMac));
            }

            UnknownPanelTracker.Associate(request.PanelMACs, tenant.Id);
            foreach (string unregisteredMAC in unregisteredMACs)
            {
                UnknownPanelTracker.Unassociate(unregisteredMAC);
            }

            TenantConfigManager.SaveConfiguration(configuration);
            return tenant.Id;
        }

        /// <summary>
        /// Removes the tenant, drops all of its panel links in the tracker by tenant Id, saves, and
        /// returns the deleted Id.
        /// </summary>
        public object Delete(DeleteTenant request)
        {
            MultiTenantConfiguration configuration = TenantConfigManager.LoadConfiguration();
            MultiTenantConfigurationItem tenantToRemove = configuration.GetTenantConfig(request.Id);
            if (tenantToRemove == null)
            {
                throw new ArgumentException("Unable to find tenant with given Guid.");
            }

            configuration.ConfigurationItems.Remove(tenantToRemove);
            UnknownPanelTracker.Unassociate(request.Id);
            TenantConfigManager.SaveConfiguration(configuration);
            return request.Id;
        }

        /// <summary>
        /// Converts a single-tenant install into multi-tenant mode, turning the existing database
        /// into the first tenant. Steps run in order: migrate auth, stop the web server, read the
        /// database, save the tenant, move uploaded images, restart the server, then rebind backup
        /// settings.
        /// </summary>
        public object Post(EnableMultiTenant request)
        {
            if (TenantConfigManager.MultiTenantMode)
            {
                throw new InvalidOperationException("Multi-Tenant Mode is already enabled.");
            }

            MultiAuth auth = new MultiAuth();
            // Auth migration runs first, so if it fails nothing else has been changed yet.
            if (!auth.Migrate(SingleAuth.authFileName))
            {
                throw new InvalidOperationException("Failed to migrate auth to multi-auth.");
            }

            SystemSettingsViewModel settings = SystemSettingsDataSource.Load();

            // Migrate Tenant
            MultiTenantConfigurationItem tenant = new MultiTenantConfigurationItem();
            // This placeholder name remains when the database or its customer is missing, giving
            // the endpoint "tenant".
            tenant.Name = "Tenant";
            tenant.Id = Guid.NewGuid();
            tenant.Enabled = true;
            tenant.ConnectionString = settings.ConnectionString;

            // Restart server so all connections are recreated with the tenant Id.
            bool restartService = false;
            ServiceController sc = ServiceController.GetServices().FirstOrDefault(e=>e.ServiceName=="VAXWebServer");
            // The service is restarted later only when it was running here, and it is waited on
            // until fully stopped before the data changes begin.
            if (sc != null && sc.Status == ServiceControllerStatus.Running)
            {
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped);
                restartService = true;
            }

            using (MainDatabaseContext db = new MainDatabaseContext(tenant.ConnectionString, 5))
            {
                if (db.Database.Exists())
                {
                    Customer customerAccount = db.Customers.FirstOrDefault();
                    if (customerAccount != null)
                    {
                        tenant.Name = customerAccount.Name;
                        tenant.PanelMACs =
                            db.Panels.Where(e => e.DeletedOn == null)
                                .Select(e => e.PanelMacAddress)
                                .ToList();
                    }
                }
            }
            // The single endpoint is the sanitized customer name, for example "Main Site 2"
            // becomes "mainsite2".
            tenant.EndPoints.Add(Sanitize(tenant.Name));

            // Panels now owned by this tenant are removed from the tracker's unknown panels.
            foreach (string panel in tenant.PanelMACs)
            {
                UnknownPanelTracker.Unassociate(panel);
            }

            MultiTenantConfiguration config = TenantConfigManager.LoadConfiguration();
            config.ConfigurationItems.Add(tenant);
            TenantConfigManager.SaveConfiguration(config);

            // Moves existing profile pictures and maps into a subfolder named after the new tenant
            // Id.
            string uploadsPath = Path.Combine(settings.WebPath, "content", "Uploads", "UserProfilePictures");
            string mapsPath = Path.Combine(settings.WebPath, "content", "Uploads", "Maps");
            MigrateFolder(uploadsPath, tenant.Id.ToString());
            MigrateFolder(mapsPath, tenant.Id.ToString());

            if (restartService)
            {
                sc.Start();
            }

            // Update backup settings
            BackupRunnerSettings existingSettings = BackupSettingsManager.Load("Backup.settings");
            if (existingSettings != null)
            {
                existingSettings.TenantId = tenant.Id;
                existingSettings.OutputFileName = Sanitize(tenant.Name) + "_";
                BackupSettingsManager.Save(existingSettings);

                // Update scheduled task
                BackupTaskManager backupTask = new BackupTaskManager();
                // An existing scheduled task is replaced by one built for the tenant. If no task
                // exists, none is created.
                if (backupTask.IsTaskDefined())
                {
                    backupTask.RemoveTask();
                    BackupTaskManager newTask = new BackupTaskManager(tenant);
                    newTask.SetTask(existingSettings);
                }
            }
            return tenant.Id;
        }

        /// <summary>
        /// Moves files matching the pattern, "*.png" by default, from the top level of the path
        /// into path/tenantId. CreateDirectory does nothing if the folder already exists, and
        /// subfolders are not searched, so files already moved are not touched again. File.Move
        /// throws if a file of the same name is already in the destination.
        /// </summary>
        private void MigrateFolder(string path, string tenantId, string extension = "*.png")
        {
            string destFolder = Path.Combine(path, tenantId);
            Directory.CreateDirectory(destFolder);
            foreach (string fileName in Directory.EnumerateFiles(path, extension))
            {
                File.Move(fileName, Path.Combine(destFolder, Path.GetFileName(fileName)));
            }
        }

        /// <summary>
        /// Returns a new UnknownPanelConfig holding only the tracked panels with no tenant, where
        /// Tenant is null or Guid.Empty.
        /// </summary>
        public object Get(GetUnknownPanels request)
        {
            return new UnknownPanelConfig
            {
                Panels = UnknownPanelTracker.Config.Panels.Where(e => e.Tenant == null || e.Tenant == Guid.Empty).ToList()
            };
        }

        /// <summary>
        /// Removes every character that is not a letter, digit or underscore, then lowercases the
        /// result, so "Site_A-1!" becomes "site_a1". Regex.Replace throws on null input.
        /// </summary>
        internal static string Sanitize(string input)
        {
            return Regex.Replace(input, @"[^\w]", "", RegexOptions.None).ToLower();
        }
    }
}
