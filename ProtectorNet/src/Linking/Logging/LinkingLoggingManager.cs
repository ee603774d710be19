/*
 * Turns action plan events and messages into Notification objects and hands each one to the
 * notification manager resolved from IOC. Every method follows the same steps. It builds the text,
 * caps it at 512 characters and creates a CommunicationServer/System notification with a type and
 * level for the event. It then tags the notification with the plan and sends it with the tenant
 * and plan. The context's logging level decides what is sent. Debug messages need Debug. Info,
 * success, start and finish messages need anything but None. Errors and invalid-plan reports are
 * always sent.
 */
using log4net;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking.DocGenerator;
using ProtectorNet.Notifications;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Logging
{
    /// <summary>
    /// Logging implementation
    /// </summary>
    public class LinkingLoggingManager : ILinkingLoggingManager
    {
        /// <summary>
        /// The notification manager
        /// </summary>
        private ProtectorNet.CommServer.INotificationManager notificationManager = IOC.R<ProtectorNet.CommServer.INotificationManager>(true);

        /// <summary>
        /// The given action plan is not valid
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="invalidPlan"></param>
        /// <param name="message"></param>
        public async Task ActionPlanInvalid(ITenantConfig tenant, ActionPlan invalidPlan, String message)
        {
            // There is no context here, so no logging level is checked and an invalid plan is
            // always reported; the plan name and the reason fill the ActionPlanInvalid format.
            var msg = String.Format(LinkingMessages.ActionPlanInvalid, invalidPlan.Name, message);
            // A 600-character text keeps only its first 512 characters (indices 0 to 511), while
            // shorter text passes through unchanged.
            if (msg.Length > 512)
                msg = msg.Substring(0, 512);
            //Send the notification
            var n = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.System, NotificationType.ActionPlanError, NotificationLevel.Error, "Action Plan Error", msg, invalidPlan.Name,0, null);
            // SourceType, SourceId and Data1 tie the notification to the plan by kind, id and
            // name; every method in this class sets these same three fields.
            n.SourceType = "ActionPlan";
            n.SourceId = invalidPlan.Id;
            n.Data1 = invalidPlan.Name;
            await notificationManager.SendNotifications(tenant, invalidPlan, n);
        }
        /// <summary>
        /// A debug message is being sent from an action plan
        /// </summary>
        /// <param name="context"></param>
        /// <param name="message"></param>
        public async Task MessageDebug(IActionContext context, string message)
        {
            //Only send if logging is full
            if (context.Logging == LogLevel.Debug)
            {
                // This is reached only when context.Logging is exactly Debug, so Info or None
                // levels drop debug text entirely; a null message would throw at the Length check.
                var msg = message;
                if (msg.Length > 512)
                    msg = msg.Substring(0, 512);
                // Debug messages use the same ActionPlanMessage type and title as info messages
                // and differ only in NotificationLevel.Debug.
                var n = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.System, NotificationType.ActionPlanMessage, NotificationLevel.Debug, "Action Plan Message", msg, context.Plan.Name, 0, null);
                n.SourceType = "ActionPlan";
                n.SourceId = context.Plan.Id;
                n.Data1 = context.Plan.Name;
                await notificationManager.SendNotifications(context.Tenant, context.Plan, n);
            }
        }
        /// <summary>
        /// An information message is being sent from an action plan
        /// </summary>
        /// <param name="context"></param>
        /// <param name="message"></param>
        public async Task MessageInfo(IActionContext context, string message)
        {
            // Any level other than None lets info messages through, so both Debug and Info logging
            // include them.
            if (context.Logging != LogLevel.None)
            { 
                var msg = message;
                if (msg.Length > 512)
                    msg = msg.Substring(0, 512);
                // The level here is Info, which separates these notifications from MessageDebug's
                // notifications of the same type.
                var n = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.System, NotificationType.ActionPlanMessage, NotificationLevel.Info, "Action Plan Message", msg, context.Plan.Name, 0, null);
                n.SourceType = "ActionPlan";
                n.SourceId = context.Plan.Id;
                n.Data1 = context.Plan.Name;
                await notificationManager.SendNotifications(context.Tenant, context.Plan, n);
            }
        }

        /// <summary>
        /// An information message that an action has communicated with a panel
        /// </summary>
        /// <param name="context"></param>
        /// <param name="message"></param>
        public async Task MessageSuccess(IActionContext context, string message)
        {
            // Success messages use the same gate as info messages.
            if (context.Logging != LogLevel.None)
            {
                var msg = message;
                if (msg.Length > 512)
                    msg = msg.Substring(0, 512);
                var n = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.System, NotificationType.ActionPlanMessage, NotificationLevel.Info, "Action Plan Message", msg, context.Plan.Name, 0, null);
                n.SourceType = "ActionPlan";
                n.SourceId = context.Plan.Id;
                n.Data1 = context.Plan.Name;
                // Data2 set to "true" is the only thing that marks a success message; type, level
                // and title match MessageInfo's notification.
                n.Data2 = "true";
                await notificationManager.SendNotifications(context.Tenant, context.Plan, n);
            }
        }

        /// <summary>
        /// An error message is being sent from an action plan
        /// </summary>
        /// <param name="context"></param>
        /// <param name="message"></param>
        public async Task MessageError(IActionContext context, string message)
        {
            // Errors skip the logging-level check, so they are sent even when context.Logging is
            // None.
            var msg = message;
            if (msg.Length > 512)
                msg = msg.Substring(0, 512);
            // This uses the ActionPlanError type and Error level, the same pair as
            // ActionPlanInvalid, but takes the plan and tenant from the context.
            var n = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.System, NotificationType.ActionPlanError, NotificationLevel.Error, "Action Plan Error", msg, context.Plan.Name, 0, null);
            n.SourceType = "ActionPlan";
            n.SourceId = context.Plan.Id;
            n.Data1 = context.Plan.Name;
            await notificationManager.SendNotifications(context.Tenant, context.Plan, n);
        }

        /// <summary>
        /// The action plan has started
        /// </summary>
        /// <param name="context"></param>
        public async Task ActionPlanStarted(IActionContext context)
        {
            // Start and finish events use the same None check as info messages, so a plan with
            // logging set to None produces neither.
            if (context.Logging != LogLevel.None)
            {
                // The plan name fills the ActionPlanStarted format, and the result is then capped
                // like any other message.
                var msg = String.Format(LinkingMessages.ActionPlanStarted, context.Plan.Name);
                if (msg.Length > 512)
                    msg = msg.Substring(0, 512);
                // The dedicated ActionPlanStarted type separates this event from ordinary
                // ActionPlanMessage notifications.
                var n = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.System, NotificationType.ActionPlanStarted, NotificationLevel.Info, "Action Plan Started", msg, context.Plan.Name, 0, null);
                n.SourceType = "ActionPlan";
                n.SourceId = context.Plan.Id;
                n.Data1 = context.Plan.Name;
                await notificationManager.SendNotifications(context.Tenant, context.Plan, n);
            }
        }

        /// <summary>
        /// The action plan has ended.
        /// </summary>
        /// <param name="context"></param>
        public async Task ActionPlanFinished(IActionContext context)
        {
            if (context.Logging != LogLevel.None)
            {
                // This mirrors ActionPlanStarted but uses the ActionPlanFinished format.
                var msg = String.Format(LinkingMessages.ActionPlanFinished, context.Plan.Name);
                if (msg.Length > 512)
                    msg = msg.Substring(0, 512);
                // The ActionPlanFinished type and the "Action Plan Finished" title are the only
                // other differences from the start notification.
                var n = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.System, NotificationType.ActionPlanFinished, NotificationLevel.Info, "Action Plan Finished", msg, context.Plan.Name, 0, null);
                n.SourceType = "ActionPlan";
                n.SourceId = context.Plan.Id;
                n.Data1 = context.Plan.Name;
                await notificationManager.SendNotifications(context.Tenant, context.Plan, n);
            }
        }
    }
}
