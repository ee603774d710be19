/*
 * Builds INotification objects for communication-server events about hardware panels: firmware out
 * of range on connect, unknown panel types, invalid connection attempts, command and table-update
 * outcomes, clock drift, logins, refused logins and disconnections. Each builder formats a title
 * and a message from Resources.Notifications strings, stamps DateTime.UtcNow and
 * ComponentType.CommunicationServer, and sets a fixed category, type and level for its event. A
 * null site becomes the name "Unknown Site" with id 0. Any panel argument is dereferenced without
 * a check, so it must not be null. The builders read no instance fields and only construct and
 * return the object, so they can be called in any order.
 */
using System;
using System.Linq;
using System.Net;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Resources;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Each method is a standalone builder. None of them depends on another or on earlier calls.
    /// </summary>
    public class CommServerNotificationFactory : NotificationFactoryBase
    {
        #region public notifications

        /// <summary>
        /// Firmware is below the supported minimum and the update cannot start yet. This shares its
        /// NotificationType with the request-sent variant, and Data2 = "queued" is what tells the
        /// two apart. The title carries panel name, current and minimum firmware, while the message
        /// carries only the minimum.
        /// </summary>
        internal INotification CreatePanelInvalidConnectionAttemptFirmwareTooOldNotificationUpdaterBusy(Site site, HardwarePanel HardwarePanel, string currentFirmware, string minSupportedFirmware)
        {
            String title = String.Format(Resources.Notifications.CommPanelInvalidFirmwareTooOldUpdaterBusyTitle, HardwarePanel.Name, currentFirmware, minSupportedFirmware);
            String message = String.Format(Resources.Notifications.CommPanelInvalidFirmwareTooOldUpdaterBusy, minSupportedFirmware);
            // Constructor arguments in order: UTC timestamp, component, category, type, level,
            // title, message, site name, site id and panel.
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status, NotificationType.PanelInvalidConnectionAttemptFirmwareTooOld, NotificationLevel.Warning, title, message, site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel)
                   {
                       Data1 = HardwarePanel.PanelMacAddress,
                       Data2 = "queued"
                   };
            return notification;
        }

        /// <summary>
        /// Same type and Warning level as the busy variant, but the text comes from the
        /// request-sent resources and Data2 is "accepted". Neither firmware-too-old variant sets
        /// SourceId or SourceType.
        /// </summary>
        internal INotification CreatePanelInvalidConnectionAttemptFirmwareTooOldNotificationUpdateRequestSent(Site site, HardwarePanel HardwarePanel, string currentFirmware, string minSupportedFirmware)
        {
            String title = String.Format(Resources.Notifications.CommPanelInvalidFirmwareTooOldUpdateRequestSentTitle, HardwarePanel.Name, currentFirmware, minSupportedFirmware);
            String message = String.Format(Resources.Notifications.CommPanelInvalidFirmwareTooOldUpdateRequestSent, minSupportedFirmware);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status, NotificationType.PanelInvalidConnectionAttemptFirmwareTooOld, NotificationLevel.Warning, title, message, site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel)
            {
                Data1 = HardwarePanel.PanelMacAddress,
                Data2 = "accepted"
            };
            return notification;
        }

        /// <summary>
        /// Counterpart for firmware above the supported maximum. It sets only Data1, the panel MAC,
        /// and leaves Data2 unset because this case has a single variant.
        /// </summary>
        internal INotification CreatePanelInvalidConnectionAttemptFirmwareTooNewNotification(Site site, HardwarePanel HardwarePanel, string currentFirmware, string maxSupportedFirmware)
        {
            String title = String.Format(Resources.Notifications.CommPanelInvalidFirmwareTooNewTitle, HardwarePanel.Name, currentFirmware, maxSupportedFirmware);
            String message = String.Format(Resources.Notifications.CommPanelInvalidFirmwareTooNewTitle, HardwarePanel.Name, currentFirmware, maxSupportedFirmware);
          var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status,
                                          NotificationType.PanelInvalidConnectionAttemptFirmwareTooNew,
                                          NotificationLevel.Warning, title, message,
                                          site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel)
                   {
                       Data1 = HardwarePanel.PanelMacAddress
                   };
            return notification;
        }

        /// <summary>
        /// No site or panel exists for this event, so the site name is null, the site id 0 and the
        /// panel null. The title is the resource string used as is, not formatted.
        /// </summary>
        internal INotification CreatePanelInvalidPanelTypeNotification(string macAddress)
        {
            String message = String.Format(Resources.Notifications.InvalidPanelType, macAddress);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer,
                                NotificationCategory.Status, NotificationType.PanelInvalidPanelType,
                                NotificationLevel.Warning, Resources.Notifications.InvalidPanelTypeTitle, message, null, 0, null);
            return notification;
        }

        /// <summary>
        /// Invalid connection attempt known only by its MAC address. Every detail after the MAC is
        /// optional and defaults to null. As with the invalid-type builder, no site or panel is
        /// attached.
        /// </summary>
        internal INotification CreatePanelInvalidConnectionAttemptNotification(string macAddress, int? panelModelId = null, TCPConnectionMode? connectionMode = null, IPAddress panelIP = null, IPAddress subnet = null, IPAddress gateway = null, IPAddress dns = null)
        {
            String title = String.Format(Resources.Notifications.CommPanelInvalidConnectionAttemptTitle, macAddress);
            String message = String.Format(Resources.Notifications.CommPanelInvalidConnectionAttempt, macAddress);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status,
                                                NotificationType.PanelInvalidConnectionAttempt,
                                                NotificationLevel.Warning, title, message, null, 0, null);
            // The raw MAC goes in Data1 as well as into the text, matching the firmware builders.
            notification.Data1 = macAddress;

            if (panelModelId.HasValue)
            {
                // Nullable<int>.ToString() yields the plain number, so model id 12 becomes "12".
                // Without a model id, Data2 is not assigned here.
                notification.Data2 = panelModelId.ToString();
            }

            // Network details are recorded only for DHCP mode. For any other mode, or no mode,
            // Data3 is not assigned even if addresses were passed.
            if (connectionMode.HasValue && connectionMode.Value == TCPConnectionMode.DHCP)
            {
                // Fixed order is IP, subnet, gateway, DNS, each replaced by "N/A" when null, so
                // Data3 always splits on ';' into four fields.
                var data = new[] { panelIP == null ? "N/A" : panelIP.ToString(), 
                                   subnet == null ? "N/A" : subnet.ToString(), 
                                   gateway == null ? "N/A" : gateway.ToString(), 
                                   dns == null ? "N/A" : dns.ToString()
                };
                notification.Data3 = String.Join(";", data);
            }

            return notification;
        }

        /// <summary>
        /// Overload taking a free-text command name. It files under NotificationCategory.Status,
        /// whereas the ServerPacketType overload uses Alarm. Both use PanelCommandFailed at Error
        /// level.
        /// </summary>
        internal INotification CreatePanelCommandFailedNotification(Site site, HardwarePanel HardwarePanel, string commandName)
        {
            String title = String.Format(Resources.Notifications.CommCommandFailedTitle, HardwarePanel.Name, commandName);
            String message = String.Format(Resources.Notifications.CommCommandFailed, HardwarePanel.Name, commandName);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status, NotificationType.PanelCommandFailed,
                            NotificationLevel.Error, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            // Ties the notification to the panel record by id. The later panel builders do the
            // same.
            notification.SourceId = HardwarePanel.Id;
            // Splitting the type's full name on '.' and keeping the last piece leaves the simple
            // name, so A.B.HardwarePanel becomes "HardwarePanel". The same expression recurs in
            // the later builders.
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            return notification;
        }

        /// <summary>
        /// Reports a completed table update. The packet type only selects a readable table label
        /// for the text.
        /// </summary>
        internal INotification CreatePanelUpdateCompletedNotification(Site site, HardwarePanel HardwarePanel, ServerPacketType commandType)
        {
            // Fallback label for any packet type not listed in the switch, so an unmapped command
            // still yields a notification instead of failing.
            string updateType = "Unknown Table";
            switch (commandType)
            {
                case ServerPacketType.UpdateFlashDoorCfgTable:
                    updateType = "Door Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorHgTable:
                    updateType = "Door Holiday Group Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorHtzTable:
                    updateType = "Door Holiday Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorOtzTable:
                    updateType = "Door One Time Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorTzTable:
                    updateType = "Door Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashIOCfgTable:
                    updateType = "IO Configuraiton Table";
                    break;
                case ServerPacketType.UpdateFlashPanelCfgTable:
                    updateType = "Panel Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashReaderCfgTable:
                    updateType = "Reader Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserHgTable:
                    updateType = "User Holiday Group Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserHtzTable:
                    updateType = "User Holiday Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserNameTable:
                    updateType = "User Name Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserTable:
                    updateType = "User Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserTzTable:
                    updateType = "User Time Zone Table";
                    break;
            }
            // The title names the panel and the table, while the message names only the table.
            String title = String.Format(Resources.Notifications.CommUpdateTableCompletedTitle, HardwarePanel.Name, updateType);
            String message = String.Format(Resources.Notifications.CommUpdateTableCompleted, updateType);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status, NotificationType.PanelTableUpdated,
                            NotificationLevel.Info, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            return notification;
        }

        /// <summary>
        /// Failure counterpart of the completed builder: same label mapping, but
        /// PanelTableUpdateFailed at Error level.
        /// </summary>
        internal INotification CreatePanelUpdateFailedNotification(Site site, HardwarePanel HardwarePanel, ServerPacketType commandType)
        {
            // This switch repeats the one in the completed builder. A packet type added to one
            // list must be added to the other, or success and failure texts will name the table
            // differently.
            string updateType = "Unknown Table";
            switch (commandType)
            {
                case ServerPacketType.UpdateFlashDoorCfgTable:
                    updateType = "Door Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorHgTable:
                    updateType = "Door Holiday Group Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorHtzTable:
                    updateType = "Door Holiday Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorOtzTable:
                    updateType = "Door One Time Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashDoorTzTable:
                    updateType = "Door Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashIOCfgTable:
                    updateType = "IO Configuraiton Table";
                    break;
                case ServerPacketType.UpdateFlashPanelCfgTable:
                    updateType = "Panel Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashReaderCfgTable:
                    updateType = "Reader Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserHgTable:
                    updateType = "User Holiday Group Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserHtzTable:
                    updateType = "User Holiday Time Zone Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserNameTable:
                    updateType = "User Name Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserTable:
                    updateType = "User Configuration Table";
                    break;
                case ServerPacketType.UpdateFlashUserTzTable:
                    updateType = "User Time Zone Table";
                    break;
            }
            String title = String.Format(Resources.Notifications.CommUpdateTableFailedTitle, HardwarePanel.Name, updateType);
            String message = String.Format(Resources.Notifications.CommUpdateTableFailed, updateType);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status, NotificationType.PanelTableUpdateFailed,
                            NotificationLevel.Error, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            return notification;
        }

        /// <summary>
        /// Clock-drift notice, filed under NotificationCategory.System rather than Status.
        /// </summary>
        internal INotification CreatePanelTimeNotInSyncNotification(Site site, HardwarePanel HardwarePanel, DateTime serverTime, DateTime panelTime)
        {
            // Drift is serverTime minus panelTime in whole seconds, truncated toward zero by the
            // int cast. Server 12:00:30 with panel 12:00:00 gives 30, and a panel 1.5 s ahead
            // gives -1. DateTime subtraction ignores Kind, so both values must be in the same time
            // base.
            String title = String.Format(Resources.Notifications.PanelTimeOutOfSyncTitle, HardwarePanel.Name, (int)(serverTime - panelTime).TotalSeconds);
            // Both raw times are written using the current culture's default DateTime format.
            String message = String.Format(Resources.Notifications.PanelTimeOutOfSync, HardwarePanel.Name, panelTime, serverTime);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.System, 
                NotificationType.PanelTimeOutOfSync,
                            NotificationLevel.Warning, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            return notification;
        }

        /// <summary>
        /// Of the builders that set SourceId and SourceType, this is the only one that also puts
        /// the panel MAC in Data1.
        /// </summary>
        internal INotification CreatePanelLoggedInNotification(Site site, HardwarePanel HardwarePanel)
        {
            String title = String.Format(Resources.Notifications.CommPanelConnectedTitle, HardwarePanel.Name);
            String message = String.Format(Resources.Notifications.CommPanelConnected, HardwarePanel.Name);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status, NotificationType.PanelConnectedAndLoggedIn,
                            NotificationLevel.Info, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            notification.Data1 = HardwarePanel.PanelMacAddress;
            return notification;
        }

        internal INotification CreatePanelCommandCompletedNotification(Site site, HardwarePanel HardwarePanel, ServerPacketType commandType)
        {
            // commandType.ToString() gives the enum member name, or the bare number for a value
            // with no named member.
            String title = String.Format(Resources.Notifications.CommPanelCommandCompletedTitle, HardwarePanel.Name, commandType.ToString());
            String message = String.Format(Resources.Notifications.CommPanelCommandCompleted, commandType.ToString());
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status, NotificationType.PanelCommandCompleted,
                            NotificationLevel.Info, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last(); 
            return notification;
        }

        /// <summary>
        /// Shares PanelRefusedCommand, Alarm and Warning with the refused-command builder. Here the
        /// message carries the caller's validation text instead of a denial reason.
        /// </summary>
        internal INotification CreatePanelUpdateCommandValidationFailedNotification(Site site, HardwarePanel HardwarePanel, ServerPacketType commandType, String validationMessage)
        {
            String title = String.Format(Resources.Notifications.CommPanelUpdateCommandValidationFailedTitle, HardwarePanel.Name, commandType.ToString());
            String message = String.Format(Resources.Notifications.CommPanelUpdateCommandValidationFailed, validationMessage);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Alarm, NotificationType.PanelRefusedCommand,
                            NotificationLevel.Warning, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last(); 
            return notification;
        }

        internal INotification CreatePanelCommandRefusedNotification(Site site, HardwarePanel HardwarePanel, ServerPacketType commandType, CommandDeniedReason reason)
        {
            // The CommandDeniedReason value is formatted through its ToString, so the text shows
            // the member name.
            String title = String.Format(Resources.Notifications.CommPanelCommandRefusedTitle, HardwarePanel.Name, commandType.ToString(), reason);
            String message = String.Format(Resources.Notifications.CommPanelCommandRefused, commandType.ToString(), reason);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Alarm, NotificationType.PanelRefusedCommand,
                            NotificationLevel.Warning, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            return notification;
        }

        /// <summary>
        /// Overload for a known packet type. It uses the Alarm category, and the message names only
        /// the command, not the panel.
        /// </summary>
        internal INotification CreatePanelCommandFailedNotification(Site site, HardwarePanel HardwarePanel, ServerPacketType commandType)
        {
            String title = String.Format(Resources.Notifications.CommPanelCommandFailedTitle, HardwarePanel.Name, commandType.ToString());
            String message = String.Format(Resources.Notifications.CommPanelCommandFailed, commandType.ToString());
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Alarm, NotificationType.PanelCommandFailed,
                            NotificationLevel.Error, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            return notification;
        }

        internal INotification CreatePanelCommandFailedToUpdateTimeNotification(Site site, HardwarePanel HardwarePanel)
        {
            String title = String.Format(Resources.Notifications.CommPanelFailedToUpdateTimeTitle, HardwarePanel.Name);
            // The empty argument array leaves a placeholder-free resource unchanged. If the
            // resource gains a placeholder such as {0}, String.Format throws FormatException here.
            String message = String.Format(Resources.Notifications.CommPanelFailedToUpdateTime, new object[] {  });
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status, NotificationType.PanelFailedToUpdateTime, NotificationLevel.Error, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            return notification;
        }

        /// <summary>
        /// A refused login stays in the Status category at Warning, unlike the refused-command
        /// builders, which use Alarm.
        /// </summary>
        internal INotification CreatePanelRefusedLoginNotification(Site site, HardwarePanel HardwarePanel)
        {
            String title = String.Format(Resources.Notifications.CommPanelLoginFailedTitle, HardwarePanel.Name);
            String message = String.Format(Resources.Notifications.CommandPanelLoginFailed, HardwarePanel.Name);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status, NotificationType.PanelRefusedLogin,
                            NotificationLevel.Warning, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            return notification;
        }

        internal INotification CreatePanelDisconnectedNotification(Site site, HardwarePanel HardwarePanel, PanelDisconnectionReason disconnectReason)
        {
            // The disconnect reason appears by enum member name in both title and message.
            String title = String.Format(Resources.Notifications.CommPanelDisconnectedTitle, HardwarePanel.Name, disconnectReason);
            String message = String.Format(Resources.Notifications.CommPanelDisconnected, HardwarePanel.Name, disconnectReason);
            var notification = new Notification(DateTime.UtcNow, ComponentType.CommunicationServer, NotificationCategory.Status, NotificationType.PanelDisconnected,
                            NotificationLevel.Warning, title, message,
                            site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, HardwarePanel);
            notification.SourceId = HardwarePanel.Id;
            notification.SourceType = typeof(HardwarePanel).ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            return notification;
        }
        #endregion public notifications        
    }
}
