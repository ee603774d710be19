using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using ProtectorNet.AD;
using ProtectorNet.APB;
using ProtectorNet.Announcer;
using ProtectorNet.CommServer;
using ProtectorNet.Linking.Server;
using ProtectorNet.RealTime;
using ProtectorNet.Resources;
using ProtectorNet.StartupHelpers;
using ProtectorNet.TaskManager;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.LinkingService;
using ServiceStack.CacheAccess.Providers;

namespace ProtectorNet
{
    /// <summary>
    /// Starts the server: registers the dependencies, brings the database up to date, starts the
    /// components in order and runs until Ctrl+C, then stops them in reverse order.
    /// </summary>
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        public static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();

            log.Info(WardenResource.StartupRegisteringDependencies);
            // One cache for the web sessions; the realtime hub reads them through IOC.
            var cacheClient = new MemoryCacheClient();
            IOCConfiguration.Configure(cacheClient);
            log.Info(WardenResource.StartupRegisteringDependenciesComplete);

            log.Info(WardenResource.StartupMigrationsStarted);
            try
            {
                DbSetupHelper.SetupDB();
                log.Info(WardenResource.StartupMigrationsSuccess);
            }
            catch (Exception e)
            {
                log.Error(WardenResource.StartupMigrationsFailed, e);
            }

            var settings = WebServerRegistryManager.WebServerSettings;

            var tcpConfig = new TCPServerConfiguration();
            tcpConfig.SetDefaults();
            ReadAppSettings(tcpConfig, "CommunicationServer.");
            tcpConfig.PortToListenOn = settings.CommHostPort;

            var announcerConfig = new AnnouncerConfiguration();
            announcerConfig.SetDefaults();
            ReadAppSettings(announcerConfig, "Announcer.");

            // Hub connections and calls need the signed-in session of the web server.
            var realtimeAuthorization = new RealtimeAuthorizationAttribute();
            GlobalHost.HubPipeline.AddModule(new AuthorizeModule(realtimeAuthorization, realtimeAuthorization));

            // The realtime server comes after the web server: both listen on the web port.
            var components = new List<IAppComponent>
            {
                IOC.R<ILinkingManager>(),
                new CommunicationServer(tcpConfig),
                IOC.R<ITaskManager>(),
                IOC.R<IAPBManager>(),
                new Announcer.Announcer(announcerConfig),
                IOC.R<IADManager>(),
                new AppHost(cacheClient, settings.PathToWebApp, string.Format("http://*:{0}/", settings.HostPort)),
                new RealtimeServerManager()
            };

            log.Info(WardenResource.ComponentStarting);
            var allStarted = true;
            foreach (var component in components)
            {
                log.InfoFormat(WardenResource.ComponentRegistered, component.Description);
                try
                {
                    component.Start().Wait();
                }
                catch (Exception e)
                {
                    log.Error(string.Format(WardenResource.ComponentStartingFailed, component.Description), e);
                    allStarted = false;
                }
            }
            if (allStarted)
            {
                log.Info(WardenResource.ComponentStartingFinished);
            }

            // Timer triggers are kept only in the database; the task manager, started above, runs them.
            ScheduleTimerTriggers(IOC.R<IMultiTenantConfigurationManager>(), IOC.R<ILinkingDataManager>(), IOC.R<ITaskManager>());

            // Mails the licence expiry warnings on its own timer.
            var emailLicenseNotifier = new EmailLicenseNotifier.EmailLicenseNotifier();

            var exit = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                exit.Set();
            };
            exit.WaitOne();

            log.Info(WardenResource.ComponentStopping);
            foreach (var component in Enumerable.Reverse(components))
            {
                component.Stop().Wait();
            }
            GC.KeepAlive(emailLicenseNotifier);
            log.Info(WardenResource.ComponentStopped);
        }

        /// <summary>
        /// Schedules the stored timer triggers as ActionPlanService does when one is added: those of
        /// the main database in single-tenant mode, of each tenant in multi-tenant mode. A database
        /// that fails is logged and the others go on.
        /// </summary>
        internal static void ScheduleTimerTriggers(IMultiTenantConfigurationManager multiTenantConfigurationManager, ILinkingDataManager dataManager, ITaskManager taskManager)
        {
            var tenants = multiTenantConfigurationManager.MultiTenantMode
                ? multiTenantConfigurationManager.LoadConfiguration().ConfigurationItems
                : new List<MultiTenantConfigurationItem> { new MultiTenantConfigurationItem { ConnectionString = ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString } };
            foreach (var tenant in tenants.Select(a => a.AsTenantConfig()))
            {
                try
                {
                    foreach (var trigger in dataManager.FindTimerTriggers(tenant).Result)
                    {
                        ActionPlanService.ScheduleTimer(taskManager, tenant, trigger, handle => IOC.R<ILinkingManager>(true).TriggerSystem(tenant, trigger.ActionPlanId, trigger.Logging));
                    }
                }
                catch (Exception e)
                {
                    log.Error(string.Format("Timer triggers of tenant {0} not scheduled", tenant.TenantId), e);
                }
            }
        }

        /// <summary>
        /// Sets each property of settings that appSettings names as prefix + property name, e.g.
        /// "Announcer.Enabled".
        /// </summary>
        private static void ReadAppSettings(object settings, string prefix)
        {
            foreach (var property in settings.GetType().GetProperties().Where(p => p.CanWrite))
            {
                var value = ConfigurationManager.AppSettings[prefix + property.Name];
                if (value != null)
                {
                    property.SetValue(settings, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
                }
            }
        }
    }
}
