/*
 * Builds the table the IOC resolver uses once at startup, mapping each interface to a factory.
 * Configure must run before anything resolves through IOC. The factories are wrapped in Lazy
 * values, so none runs until its interface is first requested, and each later request returns that
 * same instance. The connection string, installation settings and the passed cache client are
 * captured by the factories and shared by every instance made from them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ProtectorNet.AD;
using ProtectorNet.APB;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.ByteTable;
using ProtectorNet.CommServer;
using ProtectorNet.Licensing;
using ProtectorNet.Linking.Logging;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.Linking.Server;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.StatusManager;
using ProtectorNet.TaskManager;
using ServiceStack.CacheAccess;
using ServiceStack.OrmLite;

namespace ProtectorNet.StartupHelpers
{
    /// <summary>
    /// Maps every interface the program resolves through IOC to its implementation. Each one is
    /// made once, on its first resolution, so an object whose field initializers resolve others
    /// finds them whatever order they are listed in.
    /// </summary>
    internal static class IOCConfiguration
    {
        /// <param name="cacheClient">The web server's session cache, also resolved as ICacheClient.</param>
        public static void Configure(ICacheClient cacheClient)
        {
            // Read once here, so later changes to the settings do not reach ByteTableManager or
            // ADPersistenceManager.
            var settings = WebServerRegistryManager.WebServerSettings;
            // The indexer yields null when no entry has this name, so Configure then throws before
            // any registration is made.
            var connectionString = ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString;

            // A collection initializer adds entries one by one, so listing a type twice throws
            // ArgumentException here. Each interface maps to exactly one factory.
            var registrations = new Dictionary<Type, Func<object>>
            {
                { typeof(ICacheClient), () => cacheClient },
                { typeof(IDbConnectionFactory), () => new SqlConnectionFactory(connectionString) },
                { typeof(ITimeProvider), () => new SystemTimeProvider() },
                { typeof(IMultiTenantConfigurationManager), () => new MultiTenantConfigurationManager() },
                { typeof(ILicenseManager), () => new LocalLicenseManager() },
                { typeof(ITenantCacheClient), () => new TenantCacheClient() },
                { typeof(IPanelDataManager), () => new PanelDataManagerV1() },
                { typeof(IPanelStateManager), () => new PanelStateManager() },
                { typeof(IRealtimeNotificationReporter), () => new LocalRealtimeNotificationReporter() },
                { typeof(IEmailNotifier), () => new LocalEmailNotifier() },
                { typeof(INotificationManager), () => new NotificationManager() },
                { typeof(IByteTableManager), () => new ByteTableManager(settings.PathToInstallation) },
                { typeof(IByteTableScheduler), () => new UnavailableByteTableScheduler() },
                { typeof(IPanelChangeTracker), () => new PanelChangeTrackerV1() },
                { typeof(ITableUpdateManager), () => new TableUpdateManager() },
                { typeof(IUnknownPanelTracker), () => new UnknownPanelTracker() },
                { typeof(IFirmwareUpdateNotifier), () => new FirmwareUpdateNotifier() },
                { typeof(IPanelFirmwareUpdateManager), () => new LocalPanelFirwmareUpdateManager() },
                { typeof(IEventProcessor), () => new EventProcessor() },
                { typeof(IPanelDirector), () => new PanelDirectorV1() },
                { typeof(ICommServerLink), () => new LocalCommServerLink() },
                { typeof(IWebServerLink), () => new LocalWebServerLink() },
                { typeof(IStatusManager), () => new StatusManager.StatusManager() },
                { typeof(IAPBManager), () => new APBManager() },
                { typeof(ITaskManager), () => new LocalTaskManager() },
                { typeof(IADPersistenceManager), () => new ADPersistenceManager(settings.PathToInstallation) },
                { typeof(IADDataManager), () => new ADDataManager() },
                { typeof(IADManager), () => new ADManager() },
                { typeof(ILinkingDataManager), () => new LinkingDataManager() },
                { typeof(ILinkingCachedDataManager), () => new LinkingCachedDataManager() },
                { typeof(ILinkingLoggingManager), () => new LinkingLoggingManager() },
                { typeof(ISubscribedTriggerManager), () => new SubscribedTriggerManager() },
                { typeof(IPanelCommunicator), () => new PanelCommunicator() },
                { typeof(ILinkingManager), () => new LinkingManager(new ActionScheduler()) },
            };

            // Lazy makes one instance even when two threads ask for it at once.
            var instances = registrations.ToDictionary(r => r.Key, r => new Lazy<object>(r.Value));

            // Types with no entry resolve to null rather than throwing.
            IOC.Configure(type =>
            {
                Lazy<object> instance;
                // Reading Value runs the factory on first use only. If the factory throws, Lazy
                // keeps that exception and rethrows it on every later resolution of the same type.
                return instances.TryGetValue(type, out instance) ? instance.Value : null;
            });
        }
    }
}
