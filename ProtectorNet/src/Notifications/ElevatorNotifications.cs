/*
 * Builds notifications for elevator floor events reported by a hardware panel, plus a panel cover
 * event. Each method takes entities and display names that the caller has already resolved and
 * returns one Notification. Every method stamps it with DateTime.UtcNow and
 * ComponentType.CommunicationServer. It then picks a category, type and level and formats message
 * text from a resource string. When the site is null, every method uses "Unknown Site" and id 0,
 * so callers may pass no site. The card variants also attach the user, the card, an image and the
 * raw site code, card number and user id as Data1 to Data3.
 */
using System;
using ProtectorNet.Db;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// The caller resolves the panel, elevator, floor, site, user and card beforehand and passes
    /// them here together with their display names. The methods use the name strings only for
    /// message text and attach the entity objects to the notification unchanged.
    /// </summary>
    public class ElevatorNotifications : NotificationFactoryBase
    {
        #region "Relay Manager"

        #region "Static Elevator Input"
        /// <summary>
        /// Reports a change on a static floor button input as an Info notification. The
        /// ElevatorFloorButton resource gets elevatorName as {0}, floorName as {1} and inputStatus
        /// as {2}. string.Format renders the enum through its ToString, so the text shows the
        /// member name.
        /// </summary>
        internal INotification CreateElevatorFloorButtonNotification(IPanelEvent panelEvent,
                                                                         Site site,
                                                                         HardwarePanel panel,
                                                                         string panelName,
                                                                         Elevator elevator,
                                                                         string elevatorName,
                                                                         Floor floor,
                                                                         string floorName,
                                                                         InputStatus inputStatus)
        {
            // Arguments follow the Notification constructor's order: time, component, category,
            // type, level, and two message strings (the same text twice here). Then come site name
            // and site id, and finally the related floor, elevator and panel. A null site gives
            // "Unknown Site" and 0 instead of throwing.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.Info,
                                    NotificationType.EventFloorFloorButton,
                                    NotificationLevel.Info,
                                    string.Format(Resources.Notifications.ElevatorFloorButton, elevatorName, floorName, inputStatus),
                                    string.Format(Resources.Notifications.ElevatorFloorButton, elevatorName, floorName, inputStatus),
                                    site?.Name ?? "Unknown Site",
                                    site?.Id ?? 0,
                                    floor,
                                    elevator,
                                    panel);
        }
        #endregion

        #region "Elevator Reader"
        /// <summary>
        /// Reports a card shown at an elevator reader for a floor it may not reach. user may be
        /// null when the card has no matched user. siteCode and cardNumber are plain ints, so they
        /// are always present. They feed the fallback display name and the Data fields.
        /// </summary>
        internal INotification CreateElevatorFloorNotAllowedWithCard(IPanelEvent panelEvent,
                                                                         Site site,
                                                                         HardwarePanel panel,
                                                                         User user,
                                                                         Card card,
                                                                         Elevator elevator,
                                                                         string elevatorName,
                                                                         Floor floor,
                                                                         string floorName,
                                                                         string userName,
                                                                         int siteCode,
                                                                         int cardNumber)
        {
            // {2} is userName when user is non-null and otherwise the credential written as
            // siteCode-cardNumber, while {3} is always that credential. For example, siteCode 12
            // and cardNumber 3456 with no user give "12-3456" for both {2} and {3}. The test is on
            // user, not userName, so a matched user whose userName is null formats {2} as empty.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.DeniedAccess,
                                    NotificationType.EventFloorFloorNotAllowedWithCard,
                                    NotificationLevel.Warning,
                                    string.Format(Resources.Notifications.ElevatorFloorNotAllowedWithCard, elevatorName, floorName, (user != null ? userName : (siteCode + "-" + cardNumber)), siteCode + "-" + cardNumber),
                                    string.Format(Resources.Notifications.ElevatorFloorNotAllowedWithCard, elevatorName, floorName, (user != null ? userName : (siteCode + "-" + cardNumber)), siteCode + "-" + cardNumber),
                                    site?.Name ?? "Unknown Site",
                                    site?.Id ?? 0,
                                    floor,
                                    user,
                                    panel,
                                    card, elevator)
                                {
                                    // The raw identifiers are copied as strings beside the
                                    // message. With site code 12, card 3456 and no user, Data1 is
                                    // "12", Data2 is "3456" and Data3 is "0". A user with Id 57
                                    // gives Data3 "57".
                                    CustomImage = GetImageForUserCard(card),
                                    Data1 = siteCode.ToString(),
                                    Data2 = cardNumber.ToString(),
                                    Data3 = (user?.Id ?? 0).ToString()
                                };
        }

        /// <summary>
        /// Reports a floor request refused with no card involved. Only the elevator and floor names
        /// go into the message, and no user, card, image or Data fields are attached.
        /// </summary>
        internal INotification CreateElevatorFloorNotAllowedWithoutCard(IPanelEvent panelEvent,
                                                                            Site site,
                                                                            HardwarePanel panel,
                                                                            string panelName,
                                                                            Elevator elevator,
                                                                            string elevatorName,
                                                                            Floor floor,
                                                                            string floorName)
        {
            // Uses the same DeniedAccess category and Warning level as the card variant. The
            // related objects are floor, panel and elevator, in that order.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.DeniedAccess,
                                    NotificationType.EventFloorFloorNotAllowedWithoutCard,
                                    NotificationLevel.Warning,
                                    string.Format(Resources.Notifications.ElevatorFloorNotAllowedWithoutCard, elevatorName, floorName),
                                    string.Format(Resources.Notifications.ElevatorFloorNotAllowedWithoutCard, elevatorName, floorName),
                                    site?.Name ?? "Unknown Site",
                                    site?.Id ?? 0,
                                    floor,
                                    panel,
                                    elevator);
        }

        /// <summary>
        /// Reports a floor unlocked by a card read. It uses the Access category, the Access level,
        /// and the UnlockedWithCard resource and type. Apart from those, it builds the notification
        /// the same way as CreateElevatorFloorNotAllowedWithCard, including the name fallback, the
        /// image and Data1 to Data3.
        /// </summary>
        internal INotification CreateElevatorFloorUnlockedWithCard(IPanelEvent panelEvent,
                                                                           Site site,
                                                                           HardwarePanel panel,
                                                                           User user,
                                                                           Card card,
                                                                           Elevator elevator,
                                                                           string elevatorName,
                                                                           Floor floor,
                                                                           string floorName,
                                                                           string userName,
                                                                           int siteCode,
                                                                           int cardNumber)
        {

            // With user null, siteCode 7 and cardNumber 100, both {2} and {3} become "7-100". With
            // a matched user, {2} is userName and {3} stays "7-100".
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.Access,
                                    NotificationType.EventFloorFloorUnlockedWithCard,
                                    NotificationLevel.Access,
                                    string.Format(Resources.Notifications.ElevatorFloorUnlockedWithCard, elevatorName, floorName, (user != null ? userName : (siteCode + "-" + cardNumber)), siteCode + "-" + cardNumber),
                                    string.Format(Resources.Notifications.ElevatorFloorUnlockedWithCard, elevatorName, floorName, (user != null ? userName : (siteCode + "-" + cardNumber)), siteCode + "-" + cardNumber),
                                    site?.Name ?? "Unknown Site",
                                    site?.Id ?? 0,
                                    floor,
                                    user,
                                    panel,
                                    card, elevator)
                                {
                                    // Data3 becomes "0" whenever user is null, because user?.Id ??
                                    // 0 replaces the missing Id before ToString runs.
                                    CustomImage = GetImageForUserCard(card),
                                    Data1 = siteCode.ToString(),
                                    Data2 = cardNumber.ToString(),
                                    Data3 = (user?.Id ?? 0).ToString()
                                };
        }

        /// <summary>
        /// Reports a floor unlocked without a card read, as an Access notification. Only
        /// elevatorName and floorName are formatted in.
        /// </summary>
        internal INotification CreateElevatorFloorUnlockedWithoutCard(IPanelEvent panelEvent,
                                                                          Site site,
                                                                          HardwarePanel panel,
                                                                          string panelName,
                                                                          Elevator elevator,
                                                                          string elevatorName,
                                                                          Floor floor,
                                                                          string floorName)
        {

            // Only floor, panel and elevator are attached, with no user or card, matching the
            // without-card denied variant.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.Access,
                                    NotificationType.EventFloorFloorUnlockedWithoutCard,
                                    NotificationLevel.Access,
                                    string.Format(Resources.Notifications.ElevatorFloorUnlockedWithoutCard, elevatorName, floorName),
                                    string.Format(Resources.Notifications.ElevatorFloorUnlockedWithoutCard, elevatorName, floorName),
                                    site?.Name ?? "Unknown Site",
                                    site?.Id ?? 0, floor, panel, elevator);
        }
        #endregion
        #region "Other"

        /// <summary>
        /// Reports that a time-zone mode override on a floor was turned off. The message names only
        /// the elevator and the floor, and no mode or time-out is passed in.
        /// </summary>
        internal INotification CreateElevatorFloorTzModeOverrideDisabled(IPanelEvent panelEvent,
                                                                             Site site,
                                                                             HardwarePanel panel,
                                                                             string panelName,
                                                                             Elevator elevator,
                                                                             string elevatorName,
                                                                             Floor floor,
                                                                             string floorName)
        {
            // Info category and Info level, with floor, panel and elevator attached after the site
            // fields.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.Info,
                                    NotificationType.EventFloorTzModeOverrideDisabled,
                                    NotificationLevel.Info,
                                    string.Format(Resources.Notifications.ElevatorFloorTzModeOverrideDisabled, elevatorName, floorName),
                                    string.Format(Resources.Notifications.ElevatorFloorTzModeOverrideDisabled, elevatorName, floorName),
                                    site?.Name ?? "Unknown Site",
                                    site?.Id ?? 0,
                                    floor,
                                    panel, elevator);
        }

        /// <summary>
        /// Reports that a time-zone mode override was turned on. floorTz is the chosen mode, and
        /// timeOut selects one of two message forms.
        /// </summary>
        internal INotification CreateElevatorFloorTzModeOverrideEnabled(IPanelEvent panelEvent,
                                                                            Site site,
                                                                            HardwarePanel panel,
                                                                            string panelName,
                                                                            Elevator elevator,
                                                                            string elevatorName,
                                                                            Floor floor,
                                                                            string floorName,
                                                                            FloorTimeZoneMode floorTz,
                                                                            uint timeOut)
        {
            // msg is always assigned by one of the two branches below before it is used.
            string msg = null;
            // timeOut is unsigned, so this test is true only when it is zero. Zero selects the
            // resource without a time-out, formatted with elevator, floor and mode as {0} to {2}.
            if (timeOut <= 0)
            {
                msg = string.Format(Resources.Notifications.ElevatorFloorTzModeOverrideEnabled, elevatorName, floorName, floorTz);
            }
            else
            {
                // A non-zero timeOut selects the WithTimeOut resource and adds the value as {3}.
                // For example, timeOut 30 is passed as 30 with no unit conversion here.
                msg = string.Format(Resources.Notifications.ElevatorFloorTzModeOverrideEnabledWithTimeOut, elevatorName, floorName, floorTz, timeOut);
            }
            // Both message arguments receive the string built above. The notification type stays
            // EventFloorTzModeOverrideEnabled whichever form was chosen.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.Info,
                                    NotificationType.EventFloorTzModeOverrideEnabled,
                                    NotificationLevel.Info,
                                    msg,
                                    msg,
                                    site?.Name ?? "Unknown Site",
                                    site?.Id ?? 0,
                                    floor,
                                    panel, elevator);
        }

        /// <summary>
        /// Same shape as CreateElevatorFloorTzModeOverrideEnabled, but for an override that resumes
        /// automatically. It uses the WithAutoResume resources and its own notification type.
        /// </summary>
        internal INotification CreateElevatorFloorTzModeOverrideEnabledWithAutoResume(IPanelEvent panelEvent,
                                                                             Site site,
                                                                             HardwarePanel panel,
                                                                             string panelName,
                                                                             Elevator elevator,
                                                                             string elevatorName,
                                                                             Floor floor,
                                                                             string floorName,
                                                                             FloorTimeZoneMode floorTz,
                                                                             uint timeOut)
        {
            string msg = null;
            // Because timeOut is unsigned, only zero reaches this branch. That formats the
            // auto-resume text without a time-out value.
            if (timeOut <= 0)
            {
                msg = string.Format(Resources.Notifications.ElevatorFloorTzModeOverrideEnabledWithAutoResume, elevatorName, floorName, floorTz);
            }
            else
            {
                // A non-zero timeOut is passed as {3} to the AutoResumeAndTimeOut resource, after
                // elevator, floor and mode.
                msg = string.Format(Resources.Notifications.ElevatorFloorTzModeOverrideEnabledWithAutoResumeAndTimeOut, elevatorName, floorName, floorTz, timeOut);
            }
            // The type EventFloorTzModeOverrideEnabledWithAutoResume is the same for both message
            // forms, so only the text shows whether a time-out applied.
            return new Notification(DateTime.UtcNow,
                                        ComponentType.CommunicationServer,
                                        NotificationCategory.Info,
                                        NotificationType.EventFloorTzModeOverrideEnabledWithAutoResume,
                                        NotificationLevel.Info,
                                        msg,
                        msg,
                                        site?.Name ?? "Unknown Site",
                                        site?.Id ?? 0,
                                        floor,
                                        panel, elevator);
        }

        /// <summary>
        /// Debug notification for a change of a floor's HTZ mode. It carries floorTz as the new
        /// mode and timeOut as an optional value.
        /// </summary>
        internal INotification CreateElevatorDebugFloorHTZModeChanged(IPanelEvent panelEvent,
                                                                            Site site,
                                                                            HardwarePanel panel,
                                                                            string panelName,
                                                                            Elevator elevator,
                                                                            string elevatorName,
                                                                            Floor floor,
                                                                            string floorName,
                                                                            FloorTimeZoneMode floorTz,
                                                                            uint timeOut)
        {
            string msg = null;
            // Both branches format ElevatorDebugFloorHTZModeChangedWithResume. The non-zero branch
            // differs only in passing timeOut as a fourth argument, {3}.
            if (timeOut <= 0)
            {
                msg = string.Format(Resources.Notifications.ElevatorDebugFloorHTZModeChangedWithResume, elevatorName, floorName, floorTz);
            }
            else
            {
                msg = string.Format(Resources.Notifications.ElevatorDebugFloorHTZModeChangedWithResume, elevatorName, floorName, floorTz, timeOut);
            }
            // Raised as EventDebugElevatorFloorHTZModeChanged with Info category and level,
            // carrying floor, panel and elevator.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.Info,
                                    NotificationType.EventDebugElevatorFloorHTZModeChanged,
                                    NotificationLevel.Info,
                                    msg,
                                    msg,
                                    site?.Name ?? "Unknown Site",
                                    site?.Id ?? 0,
                                    floor,
                                    panel, elevator);
        }

        /// <summary>
        /// Debug notification for a change of a floor's OTZ mode. It is built like the HTZ variant
        /// but uses the OTZ resource and notification type.
        /// </summary>
        internal INotification CreateElevatorDebugFloorOTZModeChanged(IPanelEvent panelEvent,
                                                                            Site site,
                                                                            HardwarePanel panel,
                                                                            string panelName,
                                                                            Elevator elevator,
                                                                            string elevatorName,
                                                                            Floor floor,
                                                                            string floorName,
                                                                            FloorTimeZoneMode floorTz,
                                                                            uint timeOut)
        {
            string msg = null;
            // Zero timeOut formats with three arguments. Otherwise the same
            // ElevatorDebugFloorOTZModeChangedWithResume resource gets timeOut as {3}.
            if (timeOut <= 0)
            {
                msg = string.Format(Resources.Notifications.ElevatorDebugFloorOTZModeChangedWithResume, elevatorName, floorName, floorTz);
            }
            else
            {
                msg = string.Format(Resources.Notifications.ElevatorDebugFloorOTZModeChangedWithResume, elevatorName, floorName, floorTz, timeOut);
            }
            // Typed EventDebugElevatorFloorOTZModeChanged, with Info category and level.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.Info,
                                    NotificationType.EventDebugElevatorFloorOTZModeChanged,
                                    NotificationLevel.Info,
                                    msg,
                                    msg,
                                    site?.Name ?? "Unknown Site",
                                    site?.Id ?? 0,
                                    floor,
                                    panel, elevator);
        }

        /// <summary>
        /// Debug notification for a change of a floor's TZ mode. It differs from the HTZ and OTZ
        /// variants only in resource and notification type.
        /// </summary>
        internal INotification CreateElevatorDebugFloorTZModeChanged(IPanelEvent panelEvent,
                                                                            Site site,
                                                                            HardwarePanel panel,
                                                                            string panelName,
                                                                            Elevator elevator,
                                                                            string elevatorName,
                                                                            Floor floor,
                                                                            string floorName,
                                                                            FloorTimeZoneMode floorTz,
                                                                            uint timeOut)
        {
            string msg = null;
            // Zero timeOut formats with three arguments. Otherwise the same
            // ElevatorDebugFloorTZModeChangedWithResume resource also gets timeOut as {3}.
            if (timeOut <= 0)
            {
                msg = string.Format(Resources.Notifications.ElevatorDebugFloorTZModeChangedWithResume, elevatorName, floorName, floorTz);
            }
            else
            {
                msg = string.Format(Resources.Notifications.ElevatorDebugFloorTZModeChangedWithResume, elevatorName, floorName, floorTz, timeOut);
            }
            // Typed EventDebugElevatorFloorTZModeChanged, with floor, panel and elevator attached.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.Info,
                                    NotificationType.EventDebugElevatorFloorTZModeChanged,
                                    NotificationLevel.Info,
                                    msg,
                                    msg,
                                    site?.Name ?? "Unknown Site",
                                    site?.Id ?? 0,
                                    floor,
                                    panel, elevator);
        }
        #endregion
        #endregion

        #region "Access Panel"
        /// <summary>
        /// Reports a panel's slave device cover being opened or closed, as chosen by isOpen. The
        /// message takes panelName as {0} and deviceIndex as {1}.
        /// </summary>
        internal INotification CreatePanelSlaveDeviceConvertNotification(IPanelEvent panelEvent,
                                                                Site site,
                                                                HardwarePanel panel,
                                                                string panelName,
                                                                DeviceType deviceType,
                                                                int deviceIndex,
                                                                bool isOpen)
        {
            // For example, isOpen true with panelName "Lobby" and deviceIndex 2 formats
            // PanelSlaveCoverOpenNotificationOpen with "Lobby" and 2. isOpen false uses the Closed
            // resource with the same arguments.
            string msg = (string.Format(isOpen ? Resources.Notifications.PanelSlaveCoverOpenNotificationOpen :
                                            Resources.Notifications.PanelSlaveCoverOpenNotificationClosed,
                                            panelName, deviceIndex));
            // The category is Alarm but the level is Info. EventPanelCover is the type for both
            // open and closed, so only the message text tells them apart. The explicit null checks
            // give the same "Unknown Site" and 0 fallback as elsewhere, and only the panel is
            // attached.
            return new Notification(DateTime.UtcNow,
                                    ComponentType.CommunicationServer,
                                    NotificationCategory.Alarm,
                                    NotificationType.EventPanelCover,
                                    NotificationLevel.Info,
                                    msg,
                                    msg,
                                    site != null ? site.Name : "Unknown Site",
                                    site != null ? site.Id : 0,
                                    panel);
        }


        #endregion
    }
}
