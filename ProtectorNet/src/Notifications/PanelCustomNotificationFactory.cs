/*
 * Builds the Status notification raised when a panel's clock has been corrected. It formats
 * panelName into the PanelTimeUpdated resource and stamps the notification with the current UTC
 * time.
 */
using System;
using ProtectorNet.Db;

namespace ProtectorNet.Notifications
{
    public class PanelCustomNotificationFactory : NotificationFactoryBase
    {
        #region Panel Clock
        internal INotification CreateCorrectedPanelTimeNotification(Site site,
                                                      HardwarePanel panel,
                                                      string panelName)
        {
            string msg = string.Format(Resources.Notifications.PanelTimeUpdated, panelName);
            // A null site falls back to "Unknown Site" and id 0. Only the panel is attached, and
            // the same text fills both message arguments.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.Status,
                                    NotificationType.PanelTimeUpdated,
                                    NotificationLevel.Status,
                                    msg,
                                    msg,
                                    site != null ? site.Name : "Unknown Site",
                                    site != null ? site.Id : 0,
                                    panel);

        }

        #endregion
    }
}
