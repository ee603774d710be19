/*
 * Sends notifications to three sinks in a fixed order: first the database write, then the realtime
 * reporter, then the e-mail notifier. The panel-session overload passes the session and panel on.
 * The action-plan overloads reduce both plan types to tenant, CustomerId and PartitionId and share
 * one private method. Each step is awaited before the next starts, so if one throws, the later
 * sinks are not reached.
 */
using System.Threading.Tasks;
using ProtectorNet.Db;
using ProtectorNet.Linking;
using ProtectorNet.Notifications;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Fans each notification out to the database, the realtime clients and the e-mail notifier.
    /// </summary>
    public class NotificationManager : INotificationManager
    {
        /// <summary>
        /// The three sinks are resolved from IOC once, when the instance is created.
        /// </summary>
        private readonly IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>(true);
        private readonly IRealtimeNotificationReporter realtimeReporter = IOC.R<IRealtimeNotificationReporter>(true);
        private readonly IEmailNotifier emailNotifier = IOC.R<IEmailNotifier>(true);

        public async Task SendNotifications(IPanelSession session, HardwarePanel panel, params INotification[] notifications)
        {
            await panelDataManager.WriteNotifications(session, notifications);
            await realtimeReporter.Send(session, panel, notifications);
            await emailNotifier.TrySendNotification(session, panel, notifications);
        }

        public Task SendNotifications(ITenantConfig tenant, IExecutableActionPlan actionPlan, params INotification[] notifications)
        {
            return SendNotifications(tenant, actionPlan.CustomerId, actionPlan.PartitionId, notifications);
        }

        public Task SendNotifications(ITenantConfig tenant, ActionPlan actionPlan, params INotification[] notifications)
        {
            return SendNotifications(tenant, actionPlan.CustomerId, actionPlan.PartitionId, notifications);
        }

        private async Task SendNotifications(ITenantConfig tenant, int customerId, int partitionId, INotification[] notifications)
        {
            await panelDataManager.WriteNotifications(tenant, customerId, partitionId, notifications);
            await realtimeReporter.Send(tenant, customerId, partitionId, notifications);
            await emailNotifier.TrySendNotification(tenant, customerId, partitionId, notifications);
        }

        /// <summary>
        /// Goes to the realtime clients only: the panel is not known to any customer yet.
        /// </summary>
        public Task Broadcast(IPanelSession session, INotification notification)
        {
            return realtimeReporter.Broadcast(session, notification);
        }

        /// <summary>
        /// Only the realtime reporter is told; nothing is written to the database or e-mailed.
        /// </summary>
        public Task LDAPConflictMessage(int customerId, int conflictCount)
        {
            return realtimeReporter.LDAPConflictMessage(customerId, conflictCount);
        }
    }
}
