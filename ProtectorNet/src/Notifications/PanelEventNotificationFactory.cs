/*
 * Turns decoded hardware-panel events into Notification objects for the communication server. Each
 * builder picks title and message templates from the notification resources and fills them with
 * display names and raw event parameters. It then creates a Notification tagged with category,
 * type and level and attaches the related site, panel, door, reader, input, relay, user or card
 * objects. Most builders then record a specific event code with SetPanelEvent. Card-read builders
 * also copy site code, card number and user id into Data1 to Data3 and attach a card image. Apart
 * from the static logger there is no shared state, and any exception caught inside a builder falls
 * back to the generic error notification from CreateFailedEventNotification.
 */
using System;
using log4net;
using ProtectorNet.ByteTools;
using ProtectorNet.CommServer;
using ProtectorNet.Data;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Db;
using ProtectorNet.Resources;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Builds one notification per call from an event and from entities and names the caller has
    /// already resolved. No lookups are made here, so the display names passed in are used exactly
    /// as given, even when the matching entity argument is null.
    /// </summary>
    public class PanelEventNotificationFactory : NotificationFactoryBase
    {
        /// <summary>
        /// log4net logger shared by all instances. CreateFailedEventNotification uses it to warn
        /// about events that could not become their normal notification, and the reader
        /// unknown-card-format builder uses it to record the exception it caught.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(PanelEventNotificationFactory));

        /// <summary>
        /// Reports a user changing area, tagged as APBUserChangedarea. user must be non-null
        /// because DisplayName is read without a guard; a null user throws inside the try and
        /// produces the failure notification instead. A null area is shown as "Unknown Area" but is
        /// still passed along as the area object. The event date is used as received, with no
        /// conversion to UTC.
        /// </summary>
        internal INotification CreateUserAreaChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Area area)
        {
            try
            {
                // A single formatted string fills both text arguments of the notification, so the
                // title and message read the same for this event.
                var message = string.Format(Resources.Notifications.UserAreaChangedNotification, user.DisplayName, area == null ? "Unknown Area" : area.Name);
                // Related objects are attached in the order area, user, panel, card, with the last
                // two slots left null. This builder records no SetPanelEvent code.
                return new Notification(
                    panelEvent.EventDate,
                    ComponentType.CommunicationServer,
                    NotificationCategory.Status,
                    NotificationType.APBUserChangedarea,
                    NotificationLevel.Info,
                    message, message, site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, area, user, panel, card, null, null);
            }
            catch 
            {
                // Passes no exception, so the warning logged by the fallback says that no
                // exception was raised even though one was caught here.
                return CreateFailedEventNotification(panelEvent, site, panel, null);
            }
        }
        /// <summary>
        /// Fallback returned by every catch block in this class. It builds a System-category,
        /// Error-level UnknownPanelEvent notification that shows the raw panel id, event type,
        /// device type, WParam and DParam, so the event still reaches the operator. panel must be
        /// non-null: panel.Id is read without a guard and this method has no catch, so a null panel
        /// makes the exception escape from the caller's own catch block.
        /// </summary>
        internal INotification CreateFailedEventNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Exception ex = null)
        {
            // InvalidNotificationMessage receives exactly these five arguments in this order. A
            // template with more placeholders would make string.Format throw, and that exception
            // would propagate because nothing here catches it.
            var message = string.Format(Resources.Notifications.InvalidNotificationMessage, panel.Id, panelEvent.EventType, panelEvent.DeviceType, panelEvent.WParam, panelEvent.DParam);

            // The two warnings differ only in whether ex.Message is appended. Both identify the
            // source by panelEvent.PanelId rather than panel.Id, so the log entry is still
            // complete when the entity's id differs from the id carried by the event.
            if (ex != null)
                log.WarnFormat("Failed to create notification for device {0} of type {1} for device type {2} due to {3}", panelEvent.PanelId, panelEvent.EventType, panelEvent.DeviceType, ex.Message);
            else
                log.WarnFormat("Failed to create notification for device {0}  of type {1} for device type {2}. No exception raised", panelEvent.PanelId, panelEvent.EventType, panelEvent.DeviceType);

            // Category, type and level are fixed for every failure. Only the panel is attached as
            // a related object, and the same string fills both text arguments.
            return new Notification(
                panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.UnknownPanelEvent,
                NotificationLevel.Error,
                message, message, site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, panel, null, null, null, null, null);
        }

        /// <summary>
        /// Builds the notification for an event that the caller has no specific builder for. It
        /// shares category, type and level with the failure notification but uses the
        /// UnknownNotificationMessage template, and unlike the fallback it writes nothing to the
        /// log. If formatting throws, the catch still hands over to CreateFailedEventNotification.
        /// </summary>
        internal INotification CreateUnknownEventNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel)
        {
            try
            {
                // Uses the same argument order as the failure message: panel id, event type,
                // device type, WParam, then DParam. Both templates can therefore use the same
                // placeholder positions.
                var message = string.Format(Resources.Notifications.UnknownNotificationMessage, panel.Id, panelEvent.EventType, panelEvent.DeviceType, panelEvent.WParam, panelEvent.DParam);
                return new Notification(
                               panelEvent.EventDate,
                                ComponentType.CommunicationServer,
                               NotificationCategory.System,
                               NotificationType.UnknownPanelEvent,
                               NotificationLevel.Error,
                               message, message, site != null ? site.Name : "Unknown Site", site != null ? site.Id : 0, panel, null, null, null, null, null);
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel, null); }
        }

        /// <summary>
        /// Reports a change on the panel's fire-alarm input. Unlike the door and reader builders,
        /// it converts the event date with ToUniversalTime. That call treats a Local or Unspecified
        /// DateTime as local time and returns a Utc value unchanged, so it is not converted twice.
        /// </summary>
        internal INotification CreatePanelEventFireAlarmInputChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, InputStatus inputStatus)
        {
            try
            {
                // Both text arguments are built from the same three values: the panel name, the
                // description of the action code taken from the low byte of WParam, and the
                // description of inputStatus. For example, a WParam of 0x0103 looks up action code
                // 3.
                var n = new Notification(
                    panelEvent.EventDate.ToUniversalTime(),
                    ComponentType.CommunicationServer,
                    NotificationCategory.Info,
                    NotificationType.EventPanelFireAlarmInputChanged,
                    NotificationLevel.Status,
                    string.Format(Resources.Notifications.PanelNotificationFireInputStatusChanged,
                                  panelName,
                                  DescriptiveEnumHelper.GetDescriptionForEnum<InputActionCodeOld>((InputActionCodeOld)(byte)panelEvent.WParam),
                                  DescriptiveEnumHelper.GetDescriptionForEnum<InputStatus>(inputStatus)),
                    string.Format(Resources.Notifications.PanelNotificationFireInputStatusChanged,
                                  panelName,
                                  DescriptiveEnumHelper.GetDescriptionForEnum<InputActionCodeOld>((InputActionCodeOld)(byte)panelEvent.WParam),
                                  DescriptiveEnumHelper.GetDescriptionForEnum<InputStatus>(inputStatus)),
                    site != null ? site.Name : "Unknown Site",
                    site != null ? site.Id : 0,
                    panel, null, null, null, null, null);
                // The event code is attached after construction through SetPanelEvent. This
                // builder uses EventPanelEmergencyAlarmInputChanged, which is what code that
                // matches on the panel event sees.
                n.SetPanelEvent(EventPanel.EventPanelEmergencyAlarmInputChanged);
                return n;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel, null); }
        }

        /// <summary>
        /// Reports a fire-alarm status change. It is laid out like the input-change builder but
        /// uses the FireAlarmStatusChanged template. inputStatus is passed as the raw enum rather
        /// than through GetDescriptionForEnum, so string.Format writes the member name, or the bare
        /// number for an undefined value.
        /// </summary>
        internal INotification CreatePanelEventFireAlarmStatusChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, InputStatus inputStatus)
        {
            try
            {
                // As in the other panel builders, the date is converted to UTC here. The same
                // format call is repeated for the second text argument, so title and message
                // match.
                var n = new Notification(
                   panelEvent.EventDate.ToUniversalTime(),
                    ComponentType.CommunicationServer,
                   NotificationCategory.Info,
                   NotificationType.EventPanelFireAlarmStatusChanged,
                    NotificationLevel.Status,
                   string.Format(Resources.Notifications.PanelNotificationFireAlarmStatusChanged,
                                 panelName,
                                 DescriptiveEnumHelper.GetDescriptionForEnum<InputActionCodeOld>((InputActionCodeOld)(byte)panelEvent.WParam),
                                 inputStatus),
                   string.Format(Resources.Notifications.PanelNotificationFireAlarmStatusChanged,
                                 panelName,
                                 DescriptiveEnumHelper.GetDescriptionForEnum<InputActionCodeOld>((InputActionCodeOld)(byte)panelEvent.WParam),
                                 inputStatus),
                   site != null ? site.Name : "Unknown Site",
                   site != null ? site.Id : 0,
                    panel, null, null, null, null, null);
                // EventPanelEmergencyAlarmStatusChanged is the code that separates this
                // notification from the input-change one built above.
                n.SetPanelEvent(EventPanel.EventPanelEmergencyAlarmStatusChanged);
                return n;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel, null); }
        }

        /// <summary>
        /// Reports a change on the external alarm input. It follows the fire-alarm input layout:
        /// UTC date, Info category, Status level, and descriptions for both the WParam action code
        /// and inputStatus.
        /// </summary>
        internal INotification CreatePanelEventPanelExternalAlarmStatusInputChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, InputStatus inputStatus)
        {
            try
            {
                // (InputActionCodeOld)(byte)panelEvent.WParam keeps only the low eight bits of
                // WParam. Any higher bits the panel sends are dropped before the enum description
                // is looked up.
                var n = new Notification(
                    panelEvent.EventDate.ToUniversalTime(),
                     ComponentType.CommunicationServer,
                    NotificationCategory.Info,
                    NotificationType.EventPanelExternalAlarmStatusInputChanged,
                     NotificationLevel.Status,
                    string.Format(Resources.Notifications.PanelExternalAlarmStatusInputChanged,
                                 panelName,
                                 DescriptiveEnumHelper.GetDescriptionForEnum<InputActionCodeOld>((InputActionCodeOld)(byte)panelEvent.WParam),
                                 DescriptiveEnumHelper.GetDescriptionForEnum<InputStatus>(inputStatus)),
                    string.Format(Resources.Notifications.PanelExternalAlarmStatusInputChanged,
                                 panelName,
                                 DescriptiveEnumHelper.GetDescriptionForEnum<InputActionCodeOld>((InputActionCodeOld)(byte)panelEvent.WParam),
                                 DescriptiveEnumHelper.GetDescriptionForEnum<InputStatus>(inputStatus)),
                    site != null ? site.Name : "Unknown Site",
                    site != null ? site.Id : 0,
                    panel, null, null, null, null, null);
                // The code recorded here, EventPanelExternalAlarmStatusInputChanged, has the same
                // name as the NotificationType used above.
                n.SetPanelEvent(EventPanel.EventPanelExternalAlarmStatusInputChanged);
                return n;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel, null); }
        }

        /// <summary>
        /// Reports a change on an auxiliary panel input. The NotificationType is chosen from
        /// inputStatus, while the event code stays EventPanelAuxInputChanged for every state.
        /// Consumers can therefore filter by type per state and by code for the whole family.
        /// </summary>
        internal INotification CreatePanelEventAuxInputChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, PanelInputConfiguration input, string inputName, InputStatus inputStatus)
        {
            try
            {
                // Starts from the unknown-state type. Any InputStatus value not matched by the
                // switch below keeps this default.
                var notificationType = NotificationType.EventPanelAuxInputUnknownState;
                // Maps NotConnected, Off, On and Short to Disconnected, Deactivated, Activated and
                // Shorted. For example, InputStatus.Short gives EventPanelAuxInputShorted.
                switch (inputStatus)
                {
                    case InputStatus.NotConnected:
                        notificationType = NotificationType.EventPanelAuxInputDisconnected;
                        break;
                    case InputStatus.Off:
                        notificationType = NotificationType.EventPanelAuxInputDeactivated;
                        break;
                    case InputStatus.On:
                        notificationType = NotificationType.EventPanelAuxInputActivated;
                        break;
                    case InputStatus.Short:
                        notificationType = NotificationType.EventPanelAuxInputShorted;
                        break;
                }

                // input is attached as a related object and must be non-null. The initializer
                // reads its IndexOnPanel, Name and Id, so a null input throws inside the try and
                // yields the failure notification.
                var n =
                    new Notification(panelEvent.EventDate.ToUniversalTime(),
                                     ComponentType.CommunicationServer,
                                     NotificationCategory.Info,
                                     notificationType ,
                                     NotificationLevel.Status,
                                     string.Format(Resources.Notifications.PanelEventAuxInputChanged, panelName, inputName, DescriptiveEnumHelper.GetDescriptionForEnum<InputStatus>(inputStatus)),
                                     string.Format(Resources.Notifications.PanelEventAuxInputChanged, panelName, inputName, DescriptiveEnumHelper.GetDescriptionForEnum<InputStatus>(inputStatus)),
                                     site != null ? site.Name : "Unknown Site",
                                     site != null ? site.Id : 0,
                                     panel, input, null, null, null, null)
                                     {
                                         // Data1 to Data3 carry the input's index on the panel,
                                         // its name and its id as strings, in that order. The
                                         // initializer runs after the constructor, so these values
                                         // override whatever the constructor set.
                                         Data1 = input.IndexOnPanel.ToString(),
                                         Data2 = input.Name,
                                         Data3 = input.Id.ToString(),
                                     };

                // Every aux input state records the same event code; only the NotificationType
                // chosen above varies.
                n.SetPanelEvent(EventPanel.EventPanelAuxInputChanged);
                return n;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel, null); }
        }

        /// <summary>
        /// Reports that the panel entered power-saving mode. It uses a UTC date, Info category and
        /// Status level, and attaches only the panel.
        /// </summary>
        internal INotification CreatePanelPowerSavingsModeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            try
            {
                // The title and message are formatted from two different templates, each receiving
                // only panelName.
                var n = new Notification(
                    panelEvent.EventDate.ToUniversalTime(),
                    ComponentType.CommunicationServer,
                    NotificationCategory.Info,
                    NotificationType.EventPanelPowerSavingMode,
                    NotificationLevel.Status,
                    string.Format(Resources.Notifications.PanelNotificationTitleNormalMode, panelName),
                    string.Format(Resources.Notifications.PanelNotificationPowerSavingsMode, panelName),
                    site != null ? site.Name : "Unknown Site",
                    site != null ? site.Id : 0,
                    panel, null, null, null, null, null);
                // The event code EventPanelPowerSavingMode is recorded after construction.
                n.SetPanelEvent(EventPanel.EventPanelPowerSavingMode);
                return n;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports the time the panel sent. time is formatted into both templates and also stored
        /// in Data1 through DateTime.ToString(), which uses the current culture, so Data1's text
        /// depends on the server's regional settings. The event date is passed without UTC
        /// conversion, and no SetPanelEvent code is recorded.
        /// </summary>
        internal INotification CreatePanelEventReportPanelTime(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, DateTime time)
        {            
			// Any formatting failure in the two templates is caught and turned into the failure
			// notification.
			try
			{
				// Both templates receive panelName as argument 0 and the DateTime as argument 1. A
				// format specifier in the template, such as {1:t}, controls how the time is shown.
				var title = string.Format(Resources.Notifications.PanelNotificationReportTimeTitle, panelName, time);
				// The message uses its own template but the same two arguments as the title.
				var message = string.Format(Resources.Notifications.PanelNotificationReportTime, panelName, time);

				// The object initializer below runs after construction, so Data1 is set on the
				// Notification instance being returned.
				return new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.PanelReportTime,
					NotificationLevel.Status,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null)
					{
						Data1 = time.ToString()
					};
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports the return to normal mode. It uses the same shape as the power-saving builder:
        /// UTC date, Info category, Status level, and the panel as the only related object.
        /// </summary>
        internal INotification CreatePanelEventNormalMode(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {            
			try
			{
				// The title comes from the normal-mode title template and the message from
				// PanelNotificationNormalMode, both formatted with panelName only.
				var n = new Notification(
					panelEvent.EventDate.ToUniversalTime(),
					ComponentType.CommunicationServer,
					NotificationCategory.Info,
					NotificationType.EventPanelNormalMode,
					NotificationLevel.Status,
					string.Format(Resources.Notifications.PanelNotificationTitleNormalMode, panelName),
					string.Format(Resources.Notifications.PanelNotificationNormalMode, panelName),
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventPanelNormalMode is the code that separates this notification from the
				// power-saving one.
				n.SetPanelEvent(EventPanel.EventPanelNormalMode);
				return n;
			}
            catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a panel start. WParam 0 selects the cold-start message; any other value gives
        /// the warm one.
        /// </summary>
        internal INotification CreatePanelStartNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            // Any failure in the three string lookups or the constructor is caught and turned into
            // the failure notification.
            try
            {
				var title = string.Format(Resources.Notifications.PanelNotificationTitlePanelStarted, panelName);
				// The comparison checks the whole WParam value, so only an exact 0 gives the
				// cold-start message.
				var message = string.Format(panelEvent.WParam == 0 ? Resources.Notifications.PanelNotificationStartedCold : Resources.Notifications.PanelNotificationStartedWarm, panelName);
				// The level is SystemStatus, whereas the neighbouring panel builders use Status.
				var level = NotificationLevel.SystemStatus;

				// The event date is used as received here, while the mode-change builders above
				// convert it to UTC.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Info,
					NotificationType.EventPanelStart,
					level,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);

				// EventPanelStart is recorded for both cold and warm starts; only the message text
				// differs between them.
				n.SetPanelEvent(EventPanel.EventPanelStart);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports that the panel entered firmware-update mode. One template fills both title and
        /// message. Data1 holds panel.PanelMacAddress, so a null panel throws in the initializer
        /// and again in the fallback, and the exception then reaches the caller.
        /// </summary>
        internal INotification CreatePanelFirmwareUpdateModeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            // Any failure in formatting or in the initializer is caught and turned into the
            // failure notification.
            try
            {
				// The title and the message come from the same template with the same single
				// argument, panelName.
				var title = string.Format(Resources.Notifications.PanelNotificationUpdatingFirmwareMode, panelName);
				var message = string.Format(Resources.Notifications.PanelNotificationUpdatingFirmwareMode, panelName);

				// The initializer sets Data1 after the constructor runs, so the MAC address is
				// stored on the returned instance.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Info,
					NotificationType.EventPanelFirmwareUpdateMode,
					NotificationLevel.Status,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null) { Data1 = panel.PanelMacAddress };

				// EventPanelFirmwareUpdateMode is the code recorded for this mode change.
				n.SetPanelEvent(EventPanel.EventPanelFirmwareUpdateMode);
				return n;
			}
			catch
			{ return CreateFailedEventNotification(panelEvent, site, panel); }
        }

		/// <summary>
		/// Reports the panel cover opening or closing. WParam 0 selects the closed message and any
		/// other value the open one. The chosen template also receives WParam and DParam as
		/// arguments 1 and 2, so it can show the raw values. The category is Alarm while the level
		/// stays Status.
		/// </summary>
		internal INotification CreatePanelEventCoverEventNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            try
            {
                // The title uses the tampered template whatever the cover state is; only the
                // message reflects open or closed.
                var title = string.Format(Resources.Notifications.PanelNotificationTitleCoverTampered, panelName);
                var message = string.Format(
                    panelEvent.WParam == 0 ?
                        Resources.Notifications.PanelNotificationPanelCoverEventClosed :
                        Resources.Notifications.PanelNotificationPanelCoverEventOpen,
                    panelName, panelEvent.WParam, panelEvent.DParam);
                // The event date is used as received, without UTC conversion.
                var v = new Notification(
                               panelEvent.EventDate,
                               ComponentType.CommunicationServer,
                               NotificationCategory.Alarm,
                               NotificationType.EventPanelCover,
                               NotificationLevel.Status,
                               title,
                               message,
                               site != null ? site.Name : "Unknown Site",
                               site != null ? site.Id : 0,
                               panel, null, null, null, null, null);
                // EventPanelCover is recorded for both the open and the closed state.
                v.SetPanelEvent(EventPanel.EventPanelCover);
                return v;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

		/// <summary>
		/// Reports the handicap-open relay switching on. Door builders attach the door first and
		/// the panel second, pass the event date unconverted, and use Status category and Status
		/// level unless noted otherwise.
		/// </summary>
		internal INotification CreateDoorEventDoorHandicapOpenRelayOnNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // The title and message come from separate templates, each filled with doorName only.
        var title = string.Format(Resources.Notifications.DoorNotificationTitleHandicapRelayOn, doorName);
        var message = string.Format(Resources.Notifications.DoorNotificationDoorHandicapOpenRelayOn, doorName);
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorHandicapOpenRelayOn,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // Door event codes come from the EventDoor family instead of EventPanel.
        n.SetPanelEvent(EventDoor.EventDoorHandicapOpenRelayOn);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports a door being unlocked, using the standard door layout with the Unlocked title and
/// message templates.
/// </summary>
internal INotification CreateDoorEventDoorUnlockedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // Both strings take doorName as their only argument.
        var title = string.Format(Resources.Notifications.DoorNotificationTitleUnlocked, doorName);
        var message = string.Format(Resources.Notifications.DoorNotificationDoorUnlocked, doorName);
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorUnlocked,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorUnlocked is recorded for this event.
        n.SetPanelEvent(EventDoor.EventDoorUnlocked);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Overload for an UnmanagedDoor. The compiler picks it from the static type of the door argument,
/// and it builds the same Closed notification as the Door overload below.
/// </summary>
internal INotification CreateDoorEventDoorClosedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, UnmanagedDoor door, string doorName)
{
    try
    {
        // These are the same templates as the Door overload, so the text is identical for both
        // door kinds.
        var title = string.Format(Resources.Notifications.DoorNotificationTitleClosed, doorName);
        var message = string.Format(Resources.Notifications.DoorNotificationDoorClosed, doorName);
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorClosed,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // Both overloads record EventDoorClosed.
        n.SetPanelEvent(EventDoor.EventDoorClosed);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports that a managed Door has closed; only the door type in the signature differs from the
/// overload above.
/// </summary>
internal INotification CreateDoorEventDoorClosedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // doorName is the only template argument.
        var title = string.Format(Resources.Notifications.DoorNotificationTitleClosed, doorName);
        var message = string.Format(Resources.Notifications.DoorNotificationDoorClosed, doorName);
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorClosed,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorClosed is recorded for this event.
        n.SetPanelEvent(EventDoor.EventDoorClosed);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports the handicap-open relay switching off. It pairs with the relay-on builder but uses the
/// Off templates, type and code.
/// </summary>
internal INotification CreateDoorEventDoorHandicapOpenRelayOffNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // Each template is filled with doorName only.
        var title = string.Format(Resources.Notifications.DoorNotificationTitleHandicapRelayOff, doorName);
        var message = string.Format(Resources.Notifications.DoorNotificationDoorHandicapOpenRelayOff, doorName);
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorHandicapOpenRelayOff,
           NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorHandicapOpenRelayOff is recorded for this event.
        n.SetPanelEvent(EventDoor.EventDoorHandicapOpenRelayOff);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports a door being locked, in the standard door layout.
/// </summary>
internal INotification CreateDoorEventDoorLockedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // doorName is the only argument for both strings.
        var title = string.Format(Resources.Notifications.DoorNotificationTitleLocked, doorName);
        var message = string.Format(Resources.Notifications.DoorNotificationDoorLocked, doorName);
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorLocked,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorLocked is recorded for this event.
        n.SetPanelEvent(EventDoor.EventDoorLocked);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports a door held open. Like the forced-open builder, it raises both category and level to
/// Alarm instead of the usual Status pair.
/// </summary>
internal INotification CreateDoorEventDoorHeldOpenNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // The HeldOpen title and message templates each receive doorName.
        var title = string.Format(Resources.Notifications.DoorNotificationTitleHeldOpen, doorName);
        var message = string.Format(Resources.Notifications.DoorNotificationDoorHeldOpen, doorName);
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Alarm,
            NotificationType.EventDoorHeldOpen,
            NotificationLevel.Alarm,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorHeldOpen is recorded for this event.
        n.SetPanelEvent(EventDoor.EventDoorHeldOpen);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Open notification for an UnmanagedDoor. It uses DoorNotificationDoorOpen for both title and
/// message and never reads DParam, so it does not make the motion distinction the Door overload
/// makes.
/// </summary>
internal INotification CreateDoorEventDoorOpenNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, UnmanagedDoor door, string doorName)
{
    try
    {
        // The same template and argument produce both strings.
        var title = string.Format(Resources.Notifications.DoorNotificationDoorOpen, doorName);
        var message = string.Format(Resources.Notifications.DoorNotificationDoorOpen, doorName);
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorOpen,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // Records EventDoorOpen, the same code as the Door overload.
        n.SetPanelEvent(EventDoor.EventDoorOpen);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Open notification for a managed Door. DParam equal to 1 selects the open-by-motion templates,
/// while 0 or any other value gives the plain open templates. Both cases share the EventDoorOpen
/// type and code.
/// </summary>
internal INotification CreateDoorEventDoorOpenNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // The variables are left unassigned here; both branches of the if below assign them, which
        // satisfies definite assignment.
        string title;
        string message;

        // Only the exact value 1 counts as opening by motion. For example, a DParam of 2 falls
        // through to the plain open text.
        if (panelEvent.DParam == 1)
        {
            title = string.Format(Resources.Notifications.DoorNotificationTitleOpenByMotion, doorName);
            message = string.Format(Resources.Notifications.DoorNotificationDoorOpenByMotion, doorName);
        }
        else
        {
            title = string.Format(Resources.Notifications.DoorNotificationTitleOpen, doorName);
            message = string.Format(Resources.Notifications.DoorNotificationDoorOpen, doorName);
        }

        // The notification is built the same way whichever text was chosen.
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorOpen,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorOpen is recorded for both the motion and the plain variant.
        n.SetPanelEvent(EventDoor.EventDoorOpen);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel, null); }
}
/// <summary>
/// Reports a forced-open door with Alarm category and Alarm level.
/// </summary>
internal INotification CreateDoorEventDoorForcedOpenNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // doorName fills both the ForcedOpen title and message templates.
        var title = string.Format(Resources.Notifications.DoorNotificationTitleForcedOpen, doorName);
        var message = string.Format(Resources.Notifications.DoorNotificationDoorForcedOpen, doorName);
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Alarm,
            NotificationType.EventDoorForcedOpen,
            NotificationLevel.Alarm,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorForcedOpen is recorded for this event.
        n.SetPanelEvent(EventDoor.EventDoorForcedOpen);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports a change on the door's exit-button input. Each InputStatus picks its own title and
/// message pair, while type and code stay EventDoorExitButton for every state.
/// </summary>
internal INotification CreateDoorEventDoorExitButtonNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName, InputStatus inputStatus)
{
    try
    {
        string title;
        string message;

        // The default branch handles values outside the four named states and also lets the
        // compiler prove title and message are assigned.
        switch (inputStatus)
        {
            // On and Off report the button's state; NotConnected and Short report wiring
            // conditions.
            case InputStatus.On:
                title = string.Format(Resources.Notifications.DoorNotificationTitleExitButtonOn, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorExitButtonOn, doorName);

                break;
            case InputStatus.Off:
                title = string.Format(Resources.Notifications.DoorNotificationTitleExitButtonOff, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorExitButtonOff, doorName);
                break;
            case InputStatus.NotConnected:
                title = string.Format(Resources.Notifications.DoorNotificationTitleExitButtonDisconnected, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorExitButtonDisconnected, doorName);
                break;
            case InputStatus.Short:
                title = string.Format(Resources.Notifications.DoorNotificationTitleExitButtonShorted, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorExitButtonShorted, doorName);
                break;
            // Any other InputStatus value uses the unknown-state templates.
            default:
                title = string.Format(Resources.Notifications.DoorNotificationTitleExitButtonUnknownState, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorExitButtonUnknownState, doorName);
                break;
        }

        // The notification is assembled identically whatever state was reported.
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorExitButton,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorExitButton is recorded for every state.
        n.SetPanelEvent(EventDoor.EventDoorExitButton);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports a change on the door's motion input. It follows the exit-button switch, with Motion
/// templates and the EventDoorMotion type and code.
/// </summary>
internal INotification CreateDoorEventDoorMotionNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName, InputStatus inputStatus)
{
    try
    {
        string title;
        string message;

        // Each case assigns both strings, and the default covers any InputStatus not named.
        switch (inputStatus)
        {
            // InputStatus.On selects the MotionOn title and message templates.
            case InputStatus.On:
                title = string.Format(Resources.Notifications.DoorNotificationTitleMotionOn, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorMotionOn, doorName);

                break;
            case InputStatus.Off:
                title = string.Format(Resources.Notifications.DoorNotificationTitleMotionOff, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorMotionOff, doorName);
                break;
            case InputStatus.NotConnected:
                title = string.Format(Resources.Notifications.DoorNotificationTitleMotionDisconnected, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorMotionDisconnected, doorName);
                break;
            case InputStatus.Short:
                title = string.Format(Resources.Notifications.DoorNotificationTitleMotionShorted, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorMotionShorted, doorName);
                break;
            // Values outside the four named states fall into this branch.
            default:
                // The default branch takes its title from DoorNotificationTitleMotionOn and its
                // message from the unknown-state template.
                title = string.Format(Resources.Notifications.DoorNotificationTitleMotionOn, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorMotionUnknownState, doorName);
                break;
        }

        // The Notification is built the same way for every motion state.
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorMotion,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorMotion is recorded for every motion state.
        n.SetPanelEvent(EventDoor.EventDoorMotion);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports that the door's time-zone mode override was disabled, in the standard door layout.
/// </summary>
internal INotification CreateDoorEventDoorTzModeOverrideDisabledNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // Both templates take doorName only.
        var title = string.Format(Resources.Notifications.DoorNotificationTitleTZOverrideDisabled, doorName);
        var message = string.Format(Resources.Notifications.DoorNotificationTZModeOverrideDisabled, doorName);
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorTzModeOverrideDisabled,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorTzModeOverrideDisabled is recorded for this event.
        n.SetPanelEvent(EventDoor.EventDoorTzModeOverrideDisabled);
        return n;
    }
    catch
    { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports a time-zone mode override that carries a timer. Unlike the other builders it has no
/// try/catch, so an exception from decoding, formatting or constructing propagates to the caller
/// instead of becoming the failure notification.
/// </summary>
internal INotification DoorTzModeOverrideEnabled2(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    DoorTimeZoneMode mode;
    // ByteHelpers.ExtractShiftedValues splits DParam with a shift of 16. It returns one part as
    // the remaining-time value and delivers the other through mode, which is then described.
    var remainingTime = ByteHelpers.ExtractShiftedValues<int, DoorTimeZoneMode>(panelEvent.DParam, 16, out mode);
    // The mode is shown by its enum description rather than its member name.
    var modeString = DescriptiveEnumHelper.GetDescriptionForEnum<DoorTimeZoneMode>(mode);
    // Title and message come from the same TitleTZOverrideWithTimer template, filled with door
    // name, mode description and remaining time.
    var title = string.Format(Resources.Notifications.DoorNotificationTitleTZOverrideWithTimer, doorName, modeString, remainingTime);
    var message = string.Format(Resources.Notifications.DoorNotificationTitleTZOverrideWithTimer, doorName, modeString, remainingTime);
    var n = new Notification(
        panelEvent.EventDate,
        ComponentType.CommunicationServer,
        NotificationCategory.Status,
        NotificationType.EventDoorTzModeOverrideEnabled,
        NotificationLevel.Status,
        title,
        message,
        site != null ? site.Name : "Unknown Site",
        site != null ? site.Id : 0,
        door, panel, null, null, null, null);
    // The event code EventDoorTzModeOverrideEnabled2 keeps this notification apart from the plain
    // enabled builder, which shares the EventDoorTzModeOverrideEnabled type.
    n.SetPanelEvent(EventDoor.EventDoorTzModeOverrideEnabled2);
    return n;
}
/// <summary>
/// Reports a mode override that resumes on its own. The whole DParam is cast to DoorTimeZoneMode,
/// so a value with no matching member is still described through GetDescriptionForEnum.
/// </summary>
internal INotification CreateDoorEventDoorTzModeOverrideEnabledAutoResumeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // The int cast comes before the enum cast, so DParam is first converted to an int and then
        // reinterpreted as the enum.
        var mode = DescriptiveEnumHelper.GetDescriptionForEnum<DoorTimeZoneMode>((DoorTimeZoneMode)(int)panelEvent.DParam);
        var title = string.Format(Resources.Notifications.DoorNotificationTitleTZOverrideAutoResumeEnabled, doorName, mode);
        var message = string.Format(Resources.Notifications.DoorNotificationTZModeOverrideAutoResumeEnabled, doorName, mode);
        // The notification type EventDoorTzModeOverrideEnabledWithAutoResume is set in the
        // constructor.
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorTzModeOverrideEnabledWithAutoResume,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // The code recorded here matches the auto-resume notification type.
        n.SetPanelEvent(EventDoor.EventDoorTzModeOverrideEnabledWithAutoResume);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports a time-zone mode override without a timer or auto-resume. The mode is again the whole
/// DParam cast to DoorTimeZoneMode and shown by its description.
/// </summary>
internal INotification CreateDoorEventDoorTzModeOverrideEnabledNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
{
    try
    {
        // This is the same decoding as the auto-resume builder; only the templates and the codes
        // differ.
        var mode = DescriptiveEnumHelper.GetDescriptionForEnum<DoorTimeZoneMode>((DoorTimeZoneMode)(int)panelEvent.DParam);
        var title = string.Format(Resources.Notifications.DoorNotificationTitleTZOverrideEnabled, doorName, mode);
        var message = string.Format(Resources.Notifications.DoorNotificationTZModeOverrideEnabled, doorName, mode);
        // The constructor sets the type EventDoorTzModeOverrideEnabled.
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorTzModeOverrideEnabled,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorTzModeOverrideEnabled is recorded for this event.
        n.SetPanelEvent(EventDoor.EventDoorTzModeOverrideEnabled);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }
}
/// <summary>
/// Reports a change on the door-contact input, using the same four-state switch as the exit-button
/// and motion builders.
/// </summary>
internal INotification CreateDoorEventDoorDoorContactNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName, InputStatus inputStatus)
{
    try
    {
        string title;
        string message;

        // The default branch covers undefined InputStatus values and keeps title and message
        // definitely assigned.
        switch (inputStatus)
        {
            // On and Off give contact on or off text; NotConnected and Short give wiring-fault
            // text.
            case InputStatus.On:
                title = string.Format(Resources.Notifications.DoorNotificationTitleContactOn, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorContactOn, doorName);

                break;
            case InputStatus.Off:
                title = string.Format(Resources.Notifications.DoorNotificationTitleContactOff, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorContactOff, doorName);
                break;
            case InputStatus.NotConnected:
                title = string.Format(Resources.Notifications.DoorNotificationTitleContactDisconnected, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorContactDisconnected, doorName);
                break;
            case InputStatus.Short:
                title = string.Format(Resources.Notifications.DoorNotificationTitleContactShorted, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorContactShorted, doorName);
                break;
            // Any other InputStatus uses the contact unknown-state templates.
            default:
                title = string.Format(Resources.Notifications.DoorNotificationTitleContactUnknownState, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationDoorContactUnknownState, doorName);
                break;
        }

        // The door-contact type is set in the constructor.
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorDoorContact,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorDoorContact is recorded for every contact state.
        n.SetPanelEvent(EventDoor.EventDoorDoorContact);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }

}
		
/// <summary>
/// Reports a change on the automatic door's open-to-enter button. Each InputStatus picks its own
/// template pair, while type and code do not vary.
/// </summary>
internal INotification CreateDoorAutoDoorOpenToEnterButtonNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName, InputStatus inputStatus)
{
    try
    {
        string title;
        string message;

        // A default branch is present, so every InputStatus value leads to an assigned title and
        // message.
        switch (inputStatus)
        {
            // Each named state has matching title and message templates.
            case InputStatus.On:
                title = string.Format(Resources.Notifications.DoorNotificationTitleAutoOpenToEnterOn, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationAutoOpenToEnterOn, doorName);

                break;
            case InputStatus.Off:
                title = string.Format(Resources.Notifications.DoorNotificationTitleAutoOpenToEnterOff, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationAutoOpenToEnterOff, doorName);
                break;
            case InputStatus.NotConnected:
                title = string.Format(Resources.Notifications.DoorNotificationTitleAutoOpenToEnterDisconnected, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationAutoOpenToEnterDisconnected, doorName);
                break;
            case InputStatus.Short:
                title = string.Format(Resources.Notifications.DoorNotificationTitleAutoOpenToEnterShorted, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationAutoOpenToEnterShorted, doorName);
                break;
            // Any unnamed InputStatus value lands here.
            default:
                title = string.Format(Resources.Notifications.DoorNotificationTitleAutoOpenToEnterUnknownState, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationAutoOpenToEnterUnknownState, doorName);
                break;
        }

        // The door and the panel are attached, as in the other door builders.
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorAutoOpenToEnterButton,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            door, panel, null, null, null, null);
        // EventDoorAutoDoorOpenToEnterButton is recorded for every state.
        n.SetPanelEvent(EventDoor.EventDoorAutoDoorOpenToEnterButton);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }

}
/// <summary>
/// Reports a change on the automatic door's open-to-exit button, with its own template pair per
/// state and fixed type and code.
/// </summary>
internal INotification CreateDoorAutoDoorOpenToExitButtonNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName, InputStatus inputStatus)
{
    try
    {
        string title;
        string message;

        // The default branch keeps the strings assigned for values outside the four named states.
        switch (inputStatus)
        {
            // InputStatus.On selects the AutoOpenToExitOn title and message templates.
            case InputStatus.On:
                title = string.Format(Resources.Notifications.DoorNotificationTitleAutoOpenToExitOn, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationAutoOpenToExitOn, doorName);

                break;
            case InputStatus.Off:
                title = string.Format(Resources.Notifications.DoorNotificationTitleAutoOpenToExitOff, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationAutoOpenToExitOff, doorName);
                break;
            case InputStatus.NotConnected:
                title = string.Format(Resources.Notifications.DoorNotificationTitleAutoOpenToExitDisconnected, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationAutoOpenToExitDisconnected, doorName);
                break;
            case InputStatus.Short:
                title = string.Format(Resources.Notifications.DoorNotificationTitleAutoOpenToExitShorted, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationAutoOpenToExitShorted, doorName);
                break;
            // Unnamed InputStatus values use the AutoOpenToExit unknown-state templates.
            default:
                title = string.Format(Resources.Notifications.DoorNotificationTitleAutoOpenToExitUnknownState, doorName);
                message = string.Format(Resources.Notifications.DoorNotificationAutoOpenToExitUnknownState, doorName);
                break;
        }

        // The first related-object slot receives the panel, and the remaining slots are null.
        var n = new Notification(
            panelEvent.EventDate,
            ComponentType.CommunicationServer,
            NotificationCategory.Status,
            NotificationType.EventDoorAutoOpenToExitButton,
            NotificationLevel.Status,
            title,
            message,
            site != null ? site.Name : "Unknown Site",
            site != null ? site.Id : 0,
            panel, null, null, null, null, null);
        // EventDoorAutoDoorOpenToExitButton is recorded for every state.
        n.SetPanelEvent(EventDoor.EventDoorAutoDoorOpenToExitButton);
        return n;
    }
    catch { return CreateFailedEventNotification(panelEvent, site, panel); }

}

        /// <summary>
        /// Reports a change in a door's security level. The template receives doorName and
        /// newLevel, and one string fills both title and message.
        /// </summary>
        internal INotification CreateDoorSecurityLevelChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName, string oldLevel, string newLevel)
        {
            try
            {
                // Title and message come from two identical format calls.
                var n = new Notification(
                    panelEvent.EventDate,
                    ComponentType.CommunicationServer,
                    NotificationCategory.Status,
                    NotificationType.EventDoorSecurityLevelChanged,
                    NotificationLevel.Status,
                    string.Format(Resources.Notifications.DoorNotificationSecurityLevelChanged, doorName, newLevel),
                    string.Format(Resources.Notifications.DoorNotificationSecurityLevelChanged, doorName, newLevel),
                    site != null ? site.Name : "Unknown Site",
                    site != null ? site.Id : 0,
                    door, panel, null, null, null, null);
                // EventDoorSecurityLevelChanged is recorded for this event.
                n.SetPanelEvent(EventDoor.EventDoorSecurityLevelChanged);
                return n;
            }
            catch { return CreateFailedEventNotification (panelEvent,site,panel); }
        }

        /// <summary>
        /// Reports a card in an unrecognised format. This is the only builder that logs the caught
        /// exception itself with log.Error before falling back; the fallback then adds its own
        /// warning without the exception text. No SetPanelEvent code is recorded.
        /// </summary>
        internal INotification CreateReaderEventReaderUnknownCardFormat(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName)
        {
            try
            {
                // The notification is returned straight from the constructor, with the reader and
                // then the panel as related objects.
                return new Notification(
                    panelEvent.EventDate,
                    ComponentType.CommunicationServer,
                    NotificationCategory.Access,
                    NotificationType.EventDebugReaderUnknownCardFormat,
                    NotificationLevel.Warning,
                    string.Format(Resources.Notifications.ReaderNotificationUnknownCardFormat, readerName),
                    string.Format(Resources.Notifications.ReaderNotificationUnknownCardFormat, readerName),
                    site != null ? site.Name : "Unknown Site",
                    site != null ? site.Id : 0,
                    reader, panel, null, null, null, null);
            }
            catch(Exception ex)
            {
                // log4net's Error(object) logs the exception object itself, so its details appear
                // in the log even though the fallback is given no exception.
                log.Error(ex);
                return CreateFailedEventNotification (panelEvent,site,panel, null); }
        }

        /// <summary>
        /// Reports an access denial caused by the time zone. The display name is userName when a
        /// user was resolved, otherwise "siteCode-cardNumber". With no user, siteCode 12 and
        /// cardNumber 3456, argument 0 is "12-3456", and the same credential text is always
        /// argument 3.
        /// </summary>
        internal INotification CreateReaderEventReaderWrongTimeZoneNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Card card, User user, string readerName, string userName, int siteCode, int cardNumber)
        {
            try
            {
                // InvalidTimeZoneMessage is passed as argument 2, the reason for the denial, into
                // the shared AccessDenied template.
                var title = string.Format(Resources.Notifications.ReaderNotificationTitleAccessDenied, user == null ? siteCode + "-" + cardNumber : userName, readerName, Resources.Notifications.InvalidTimeZoneMessage, siteCode + "-" + cardNumber);
                var message = string.Format(Resources.Notifications.ReaderNotificationTitleAccessDenied, user == null ? siteCode + "-" + cardNumber : userName, readerName, Resources.Notifications.InvalidTimeZoneMessage, siteCode + "-" + cardNumber);
                // The related objects are reader, user, panel and card, in that order, and the
                // user may be null.
                var n = new Notification(
                        panelEvent.EventDate,
                        ComponentType.CommunicationServer,
                        NotificationCategory.Access,
                        NotificationType.EventReaderWrongTimeZone,
                        NotificationLevel.Warning,
                        title, message,
                        site != null ? site.Name : "Unknown Site",
                        site != null ? site.Id : 0,
                        reader, user, panel, card, null, null);
                // The code comes from the EventReaderOld family used by most card-read builders in
                // this class.
                n.SetPanelEvent(EventReaderOld.EventReaderWrongTimeZone);
                // Data1 and Data2 hold the site code and card number in decimal, so the card can
                // be identified even when no user matched.
                n.Data1 = siteCode.ToString();
                n.Data2 = cardNumber.ToString();
                // Data3 is "0" when no user was resolved, so 0 marks a card with no known owner.
                n.Data3 = (user != null ? user.Id : 0).ToString();
                // CustomImage comes from the base-class helper GetImageForUserCard, which is given
                // the card as passed in, null included.
                n.CustomImage = GetImageForUserCard(card);
                return n;
            }
            catch(Exception ex) 
            { return CreateFailedEventNotification(panelEvent,site,panel,ex); }
        }

        /// <summary>
        /// Reports an access denial for missing privilege. It is laid out like the wrong-time-zone
        /// builder but has InvalidPrivilegeMessage as the reason. Its parameter order is reader,
        /// user, card, which differs from several other reader builders, so positional calls must
        /// be checked against each signature.
        /// </summary>
        internal INotification CreateReaderEventReaderNoPrivilegeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, User user, Card card, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// The display-name fallback is the same as before: userName for a known user,
				// otherwise "siteCode-cardNumber".
				var title = string.Format(Resources.Notifications.ReaderNotificationTitleAccessDenied, user == null ? siteCode + "-" + cardNumber : userName, readerName, Resources.Notifications.InvalidPrivilegeMessage, siteCode + "-" + cardNumber);
				var message = string.Format(Resources.Notifications.ReaderNotificationTitleAccessDenied, user == null ? siteCode + "-" + cardNumber : userName, readerName, Resources.Notifications.InvalidPrivilegeMessage, siteCode + "-" + cardNumber);
				// The related objects are again attached in the order reader, user, panel, card.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderNoPrivilege,
					NotificationLevel.Warning,
					title, message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null);
				// EventReaderNoPrivilege is recorded for this denial.
				n.SetPanelEvent(EventReaderOld.EventReaderNoPrivilege);
				// Data1 to Data3 follow the same site code, card number and user id layout as the
				// other card-read builders.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				// The user's card image is attached when available.
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch(Exception ex)
			{
                   // The caught exception is passed on, so the fallback's warning includes its
                   // message.
                   return CreateFailedEventNotification(panelEvent,site,panel,ex); }
        }

        /// <summary>
        /// Reports a first-card-in privilege being activated. The level is Access, not Warning, and
        /// the display name again falls back to "siteCode-cardNumber" when no user was resolved.
        /// </summary>
        internal INotification CreateReaderEventFirstFirstCardInPrivilegeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// The FirstCardInTitle template receives display name, reader name and credential
				// text, and fills both title and message.
				var title = string.Format(Resources.Notifications.ReaderNotificationFirstCardInTitle, user == null ? siteCode + "-" + cardNumber : userName, readerName, siteCode + "-" + cardNumber);
				var message = string.Format(Resources.Notifications.ReaderNotificationFirstCardInTitle, user == null ? siteCode + "-" + cardNumber : userName, readerName, siteCode + "-" + cardNumber);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderFirstCardInActivated,
					NotificationLevel.Access,
					title, message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null);
				// The event code is EventReaderCardFirstFirstCardInPrivilege.
				n.SetPanelEvent(EventReaderOld.EventReaderCardFirstFirstCardInPrivilege);
				// The same Data1 to Data3 layout as the other card-read builders is applied.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				// The card image is attached as well.
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch(Exception ex)
			{
                   // The exception is forwarded to the fallback so that it is logged.
                   return CreateFailedEventNotification (panelEvent,site,panel,ex); }
        }

        /// <summary>
        /// Reports a reader action triggered by a triple swipe. The title shows the description of
        /// actionCode, while Data1 stores actionCode.ToString(), the member name, so code that
        /// reads Data1 sees the name rather than the description.
        /// </summary>
        internal INotification CreateReaderEventTripleSwipeActionActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName, ReaderSpecialActionCode actionCode, uint wtf)
        {
			try
			{
				// The title takes the reader name and the action code's description.
				var title = string.Format(Resources.Notifications.ReaderNotificationTripleSwipeActionActivatedTitle, readerName, DescriptiveEnumHelper.GetDescriptionForEnum<ReaderSpecialActionCode>(actionCode));
				// string.Format with no arguments returns the template with doubled braces
				// collapsed. If the template contains any placeholder, this call throws
				// FormatException, which the catch turns into the failure notification.
				var message = string.Format(Resources.Notifications.ReaderNotificationTripleSwipeActionActivated);
				// The related objects are the reader and the panel, with no user or card.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderTripleSwipeActionActivated,
					NotificationLevel.Info,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, panel, null, null, null, null);
				// The event code is EventReaderTripleSwipeAction.
				n.SetPanelEvent(EventReaderOld.EventReaderTripleSwipeAction);
				// An undefined actionCode value would be written as its number.
				n.Data1 = actionCode.ToString();
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a card's triple swipe. The title shows the user or the "siteCode-cardNumber"
        /// fallback plus the reader; the message template takes no arguments.
        /// </summary>
        internal INotification CreateReaderEventTripleSwipeActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// The same display-name fallback as the other card-read builders is applied here.
				var title = string.Format(Resources.Notifications.ReaderNotificationTripleSwipeActivatedTitle, user == null ? siteCode + "-" + cardNumber : userName, readerName);
				// A no-argument format throws FormatException if the template contains
				// placeholders, and the catch turns that into the failure notification.
				var message = string.Format(Resources.Notifications.ReaderNotificationTripleSwipeActivated);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderTripleSwipeActivated,
					NotificationLevel.Info,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null);
				// The event code is EventReaderCardTripleSwipe.
				n.SetPanelEvent(EventReaderOld.EventReaderCardTripleSwipe);
				// Data1 to Data3 follow the standard card-read layout.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				// The card image is attached through the base-class helper.
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a card used at a reader that requires a different security level, at Warning
        /// level.
        /// </summary>
        internal INotification CreateReaderEventReaderCardWrongSecurityLevelNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// The title and message templates both receive the display name and the reader
				// name.
				var title = string.Format(Resources.Notifications.ReaderNotificationsTitleInvalidSecurityLevel, user == null ? siteCode + "-" + cardNumber : userName, readerName);
				var message = string.Format(Resources.Notifications.ReaderNotificationsInvalidSecurityLevel, user == null ? siteCode + "-" + cardNumber : userName, readerName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderSecurityLevelInvalid,
					NotificationLevel.Warning,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null);
				// EventReaderCardWrongSecurityLevel is recorded for this event.
				n.SetPanelEvent(EventReaderOld.EventReaderCardWrongSecurityLevel);
				// The standard Data1 to Data3 layout is applied.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				// The card image is attached.
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports an invalid card read. Unlike the other denial builders, it passes userName
        /// directly, without the "siteCode-cardNumber" fallback, so the caller's userName decides
        /// what is shown when no user matched.
        /// </summary>
        internal INotification CreateReaderEventReaderCardInvalidNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// InvalidCardRead is the reason argument, and the credential text is argument 3.
				var title = string.Format(Resources.Notifications.ReaderNotificationTitleAccessDenied, userName, readerName, Resources.Notifications.InvalidCardRead, siteCode + "-" + cardNumber);
				var message = string.Format(Resources.Notifications.ReaderNotificationTitleAccessDenied, userName, readerName, Resources.Notifications.InvalidCardRead, siteCode + "-" + cardNumber);
				// The object initializer sets CustomImage right after construction.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderCardInvalid,
					NotificationLevel.Warning,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null)
					{
						CustomImage = GetImageForUserCard(card)
					};
				// EventReaderCardInvalid is recorded for this read.
				n.SetPanelEvent(EventReaderOld.EventReaderCardInvalid);
				// The standard Data1 to Data3 layout is applied.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports an accepted card read at Access level. The title uses the display-name fallback,
        /// while the message is given readerName, userName and the raw WParam and DParam.
        /// </summary>
        internal INotification CreateReaderEventReaderCardValidNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, User user, Card card, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// The title template receives display name, reader name and credential text.
				var title = string.Format(Resources.Notifications.ReaderNotificationValidCardReadTitle, user == null ? siteCode + "-" + cardNumber : userName, readerName, siteCode + "-" + cardNumber);
				// WParam and DParam are passed as arguments 2 and 3, so the message template can
				// show the raw event values.
				var message = string.Format(Resources.Notifications.ReaderNotificationValidCardRead, readerName, userName, panelEvent.WParam, panelEvent.DParam);
				// The two text arguments are passed in the order message, title.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderCardValid,
					NotificationLevel.Access,
					message,
					title,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null)
					{
						CustomImage = GetImageForUserCard(card)
					};
				// EventReaderCardValid is recorded for this read.
				n.SetPanelEvent(EventReaderOld.EventReaderCardValid);
				// The standard Data1 to Data3 layout is applied.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a reader keypad being blocked for a while, with Status category and Warning
        /// level. The reader is attached first, a null fills the second slot, and the panel is
        /// third.
        /// </summary>
        internal INotification CreateReaderEventReaderKeypadBlockedTemperatelyNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName)
        {
			try
			{
				// The title and message templates each receive readerName only.
				var title = string.Format(Resources.Notifications.ReaderNotificationTitleKeypadBlockedTemporarily, readerName);
				var message = string.Format(Resources.Notifications.ReaderNotificationKeypadBlocked, readerName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventReaderKeypadBlockedTemperately,
					NotificationLevel.Warning,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, null, panel, null, null, null);
				// The event code is EventReaderKeypadBlockedTemperately.
				n.SetPanelEvent(EventReaderOld.EventReaderKeypadBlockedTemperately);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a wrong PIN at a reader. No user is known here, so the literal "User" is passed
        /// as the name argument.
        /// </summary>
        internal INotification CreateReaderEventReaderPinIncorrectNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName)
        {
			try
			{
				// The NoCredential variant of the denial template takes name, reader and reason,
				// with InvalidPin as the reason.
				var title = string.Format(Resources.Notifications.ReaderNotificationTitleAccessDeniedNoCredential, "User", readerName, Resources.Notifications.InvalidPin);
				var message = string.Format(Resources.Notifications.ReaderNotificationTitleAccessDeniedNoCredential, "User", readerName, Resources.Notifications.InvalidPin);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderPinIncorrect,
					NotificationLevel.Warning,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, null, panel, null, null, null);
				// EventReaderPinIncorrect is recorded for this event.
				n.SetPanelEvent(EventReaderOld.EventReaderPinIncorrect);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a door's holiday time-zone mode. The whole DParam is cast to
        /// DoorTimeZoneMode and passed unformatted, so string.Format writes the member name, or the
        /// number for an undefined value.
        /// </summary>
        internal INotification CreateDoorEventDebugDoorHTZModeChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
        {
			try
			{
				// The enum value is passed directly, not through GetDescriptionForEnum, so the
				// member name appears instead of the description.
				var title = string.Format(Resources.Notifications.DoorDebugNotificationTitleHTZChanged, doorName, (DoorTimeZoneMode)(int)panelEvent.DParam);
				var message = string.Format(Resources.Notifications.DoorDebugNotificationHTZChanged, doorName, (DoorTimeZoneMode)(int)panelEvent.DParam);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugDoorHTZModeChanged,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					door, panel, null, null, null, null);
				// Debug door codes come from the EventDebugDoor family.
				n.SetPanelEvent(EventDebugDoor.EventDebugDoorHTZModeChanged);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a door's standard time-zone mode, decoded from DParam like the holiday
        /// variant.
        /// </summary>
        internal INotification CreateDoorEventDebugDoorTZModeChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
        {
			try
			{
				// The title uses the TitleTZChanged template and the message uses
				// StandardTZChanged.
				var title = string.Format(Resources.Notifications.DoorDebugNotificationTitleTZChanged, doorName, (DoorTimeZoneMode)(int)panelEvent.DParam);
				var message = string.Format(Resources.Notifications.DoorDebugNotificationStandardTZChanged, doorName, (DoorTimeZoneMode)(int)panelEvent.DParam);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugDoorTZModeChanged,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					door, panel, null, null, null, null);
				// EventDebugDoorTZModeChanged is recorded for this event.
				n.SetPanelEvent(EventDebugDoor.EventDebugDoorTZModeChanged);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of the door's override time-zone mode change, using the OTR title and
        /// message templates.
        /// </summary>
        internal INotification CreateDoorEventDebugDoorOTZModeChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
        {
			try
			{
				// DParam is decoded the same way as in the other debug door mode builders.
				var title = string.Format(Resources.Notifications.DoorDebugNotificationTitleOTRChanged, doorName, (DoorTimeZoneMode)(int)panelEvent.DParam);
				var message = string.Format(Resources.Notifications.DoorDebugNotificationOTRChanged, doorName, (DoorTimeZoneMode)(int)panelEvent.DParam);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugDoorOTZModeChanged,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					door, panel, null, null, null, null);
				// EventDebugDoorOTZModeChanged is recorded for this event.
				n.SetPanelEvent(EventDebugDoor.EventDebugDoorOTZModeChanged);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a time-zone period starting. DParam 0 selects the standard time-zone
        /// text and any other value the holiday one; the same template fills both title and
        /// message.
        /// </summary>
        internal INotification CreateDoorEventDebugDoorTZStartNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName)
        {			
			try
			{
				// This and the message line apply the same DParam test, so title and message
				// always agree.
				var title = string.Format(panelEvent.DParam == 0 ? Resources.Notifications.DoorDebugNotificationStandardTZActivated : Resources.Notifications.DoorDebugNotificationHolidayTZActivated, doorName);
				var message = string.Format(panelEvent.DParam == 0 ? Resources.Notifications.DoorDebugNotificationStandardTZActivated : Resources.Notifications.DoorDebugNotificationHolidayTZActivated, doorName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugDoorTZStart,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					door, panel, null, null, null, null);
				// EventDebugDoorTZStart is recorded for both standard and holiday periods.
				n.SetPanelEvent(EventDebugDoor.EventDebugDoorTZStart);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug notice that the panel's debug mode started, with Debug level and the panel as the
        /// only related object.
        /// </summary>
        internal INotification CreatePanelEventDebugPanelStartNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				// The title and message templates each receive panelName.
				var title = string.Format(Resources.Notifications.PanelDebugNotificationTitleDebugStarted, panelName);
				var message = string.Format(Resources.Notifications.PanelDebugNotificationDebugModeStarted, panelName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugPanelStart,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// Debug panel codes come from the EventDebugPanel family.
				n.SetPanelEvent(EventDebugPanel.EventDebugPanelStart);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug notice that the panel's debug mode stopped, the counterpart of the start builder.
        /// </summary>
        internal INotification CreatePanelEventDebugPanelEndNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				// The title and message use the DebugStopped and DebugModeStopped templates.
				var title = string.Format(Resources.Notifications.PanelDebugNotificationTitleDebugStopped, panelName);
				var message = string.Format(Resources.Notifications.PanelDebugNotificationDebugModeStopped, panelName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugPanelEnd,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugPanelEnd is recorded for this event.
				n.SetPanelEvent(EventDebugPanel.EventDebugPanelEnd);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of the panel cover. WParam 0 selects the closed title and any other value
        /// the open title, while the message template is the same either way.
        /// </summary>
        internal INotification CreatePanelEventDebugPanelCoverNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				// The open or closed state appears only in the title.
				var title = string.Format(panelEvent.WParam == 0 ? Resources.Notifications.PanelDebugNotificationTitleCoverClosed : Resources.Notifications.PanelDebugNotificationTitleCoverOpen, panelName);
				var message = string.Format(Resources.Notifications.PanelDebugNotificationCover, panelName);
				var n = new Notification(
				   panelEvent.EventDate,
				   ComponentType.CommunicationServer,
				   NotificationCategory.Status,
				   NotificationType.EventDebugPanelCover,
				   NotificationLevel.Debug,
				   title,
				   message,
				   site != null ? site.Name : "Unknown Site",
				   site != null ? site.Id : 0,
				   panel, null, null, null, null, null);
				// EventDebugPanelCover is recorded for both states.
				n.SetPanelEvent(EventDebugPanel.EventDebugPanelCover);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a correct reader password. The message receives DParam as argument 1,
        /// and only the panel is attached, although a reader is passed in.
        /// </summary>
        internal INotification CreateReaderEventDebugReaderCorrectPasswordNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName)
        {
			try
			{
				var title = string.Format(Resources.Notifications.ReaderDebugNotificationTitleReaderCorrectPassword, readerName);
				// The raw DParam is formatted directly into the message.
				var message = string.Format(Resources.Notifications.ReaderDebugNotificationCorrectPassword, readerName, panelEvent.DParam);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugReaderCorrectPassword,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// Debug reader codes come from the EventDebugReader family.
				n.SetPanelEvent(EventDebugReader.EventDebugReaderCorrectPassword);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }
        /// <summary>
        /// Debug report of a keypad key press. DParam, passed as argument 1, fills both title and
        /// message.
        /// </summary>
        internal INotification CreateReaderEventDebugReaderKeypadNumberNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName)
        {
			try
			{
				// The title and the message each receive readerName and DParam.
				var title = string.Format(Resources.Notifications.ReaderDebugNotificationTitleReaderKeypadPressed, readerName, panelEvent.DParam);
				var message = string.Format(Resources.Notifications.ReaderDebugNotificationKeypadPressed, readerName, panelEvent.DParam);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugReaderKeypadNumber,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugReaderKeypadNumber is recorded for this event.
				n.SetPanelEvent(EventDebugReader.EventDebugReaderKeypadNumber);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a wrong reader password. It has the same shape as the correct-password
        /// builder and a different template and code.
        /// </summary>
        internal INotification CreateReaderEventDebugReaderWrongPasswordNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName)
        {
			try
			{
				var title = string.Format(Resources.Notifications.ReaderDebugNotificationTitleReaderIncorrectPassword, readerName);
				// The raw DParam is formatted into the message as argument 1.
				var message = string.Format(Resources.Notifications.ReaderDebugNotificationIncorrectPassword, readerName, panelEvent.DParam);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugReaderWrongPassword,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugReaderWrongPassword is recorded for this event.
				n.SetPanelEvent(EventDebugReader.EventDebugReaderWrongPassword);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a flash buffer released after a timeout. The message receives WParam as
        /// argument 1.
        /// </summary>
        internal INotification CreatePanelEventDebugFlashBufferSetFreeByTimeOutNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				var title = string.Format(Resources.Notifications.PanelDebugNotificationTitleFlashBufferSetFree, panelName);
				// The title uses the panel title template; the message uses the flash template
				// with panelName and WParam.
				var message = string.Format(Resources.Notifications.FlashDebugNotificationBufferSetFreeByTimeout, panelName, panelEvent.WParam);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugFlashBufferSetFreeByTimeOut,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// Flash debug codes come from the EventDebugFlash family.
				n.SetPanelEvent(EventDebugFlash.EventDebugFlashBufferSetFreeByTimeOut);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a user's holiday time-zone mode. The whole WParam is cast to
        /// UserTimeZoneMode and formatted by member name. The title also gets panelName, while the
        /// message gets only the mode.
        /// </summary>
        internal INotification CreateUserEventDebugUserHolidayTimeZoneModeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				// The cast is not checked, so an undefined WParam value is written as its number.
				var title = string.Format(Resources.Notifications.UserDebugNotificationTitleHolidayTimeZoneMode, (UserTimeZoneMode)panelEvent.WParam, panelName);
				var message = string.Format(Resources.Notifications.UserDebugNotificationHolidayTimeZoneMode, (UserTimeZoneMode)panelEvent.WParam);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugUserHolidayTimeZoneMode,
					NotificationLevel.Debug,
					title, message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// Debug user codes come from the EventDebugUser family.
				n.SetPanelEvent(EventDebugUser.EventDebugUserHolidayTimeZoneMode);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug notice that the panel expects a PIN. The message receives DParam as argument 0 and
        /// panelName as argument 1.
        /// </summary>
        internal INotification CreateUserEventDebugUserExpectingPinNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				var title = string.Format(Resources.Notifications.UserDebugNotificationTitlePinExpected, panelName);
				// The argument order differs from the title, where panelName is argument 0.
				var message = string.Format(Resources.Notifications.UserDebugNotificationPinExpected, panelEvent.DParam, panelName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugUserExpectingPin,
					NotificationLevel.Debug,
					title, message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugUserExpectingPin is recorded for this event.
				n.SetPanelEvent(EventDebugUser.EventDebugUserExpectingPin);
				return n;}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }
     
        /// <summary>
        /// Debug report of a user's holiday group index. The raw WParam number is argument 0 in
        /// both templates.
        /// </summary>
        internal INotification CreateUserEventDebugUserHolidayGroupIndexNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				// WParam is formatted as a plain number, with no enum cast.
				var title = string.Format(Resources.Notifications.UserDebugNotificationTitleHolidayGroupIndex, panelEvent.WParam, panelName);
				var message = string.Format(Resources.Notifications.UserDebugNotificationUserHolidayGroupIndex, panelEvent.WParam, panelName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugUserHolidayGroupIndex,
					NotificationLevel.Debug,
					title, message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugUserHolidayGroupIndex is recorded for this event.
				n.SetPanelEvent(EventDebugUser.EventDebugUserHolidayGroupIndex);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }
      
        /// <summary>
        /// Debug report of a user's time-zone mode. WParam is cast to UserTimeZoneMode and written
        /// by member name in both strings.
        /// </summary>
        internal INotification CreateUserEventDebugUserTimeZoneModeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				// The title and message receive the same two arguments, mode then panelName.
				var title = string.Format(Resources.Notifications.UserDebugNotificationTitleUserTimeZoneMode, (UserTimeZoneMode)panelEvent.WParam, panelName);
				var message = string.Format(Resources.Notifications.UserDebugNotificationUserTimeZoneMode, (UserTimeZoneMode)panelEvent.WParam, panelName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugUserTimeZoneMode,
					NotificationLevel.Debug,
					title, message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugUserTimeZoneMode is recorded for this event.
				n.SetPanelEvent(EventDebugUser.EventDebugUserTimeZoneMode);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }
      
        /// <summary>
        /// Debug report of a user whose last working date has passed. The date comes from the three
        /// upper bytes of DParam.
        /// </summary>
        internal INotification CreateUserEventDebugUserLastWorkingDateViolationNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				// The title receives panelName only.
				var title = string.Format(Resources.Notifications.UserDebugNotificationTitleLastWorkingDateViolation, panelName);
				// The arguments are the top byte plus 2000, then the second and third bytes; the
				// low byte is dropped. For DParam 0x18030F00 the arguments are 2024, 3 and 15,
				// followed by panelName.
				var message = string.Format(Resources.Notifications.UserDebugNotificationExpired, (panelEvent.DParam >> 24) + 2000, (panelEvent.DParam >> 16) & 0xff, (panelEvent.DParam >> 8) & 0xff, panelName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugUserLastWorkingDateViolation,
					NotificationLevel.Debug,
					title, message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugUserLastWorkingDateViolation is recorded for this event.
				n.SetPanelEvent(EventDebugUser.EventDebugUserLastWorkingDateViolation);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }
      
        /// <summary>
        /// Debug report of a user whose start working date has not been reached. DParam is decoded
        /// exactly as in the last-working-date builder.
        /// </summary>
        internal INotification CreateUserEventDebugUserStartWorkingDateViolationNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				var title = string.Format(Resources.Notifications.UserDebugNotificationTitleStartWorkingDateViolation, panelName);
				// DParam 0x19010200 gives 2025, 1 and 2, followed by panelName as argument 3.
				var message = string.Format(Resources.Notifications.UserDebugNotificationStartWorkingDateViolation, (panelEvent.DParam >> 24) + 2000, (panelEvent.DParam >> 16) & 0xff, (panelEvent.DParam >> 8) & 0xff, panelName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugUserStartWorkingDateViolation,
					NotificationLevel.Debug,
					title, message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugUserStartWorkingDateViolation is recorded for this event.
				n.SetPanelEvent(EventDebugUser.EventDebugUserStartWorkingDateViolation);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }
     
        /// <summary>
        /// Debug notice that the user is a master user; both templates receive panelName.
        /// </summary>
        internal INotification CreateUserEventDebugUserIsMasterNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				// No event parameters are used, only the panel name.
				var title = string.Format(Resources.Notifications.UserDebugNotificationTitleUserIsMaster, panelName);
				var message = string.Format(Resources.Notifications.UserDebugNotificationUserIsMaster, panelName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugUserIsMaster,
					NotificationLevel.Debug,
					title, message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugUserIsMaster is recorded for this event.
				n.SetPanelEvent(EventDebugUser.EventDebugUserIsMaster);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a card used before its start working date, with Status category and Warning
        /// level. The denial text uses the display-name fallback and InvalidStartWorkDate as the
        /// reason, while the second template receives only readerName.
        /// </summary>
        internal INotification CreateReaderEventReaderCardStartWorkingDateInvalidNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// The standard AccessDenied template is given the StartWorkDate reason and the
				// credential text.
				var title = string.Format(Resources.Notifications.ReaderNotificationTitleAccessDenied, user == null ? siteCode + "-" + cardNumber : userName, readerName, Resources.Notifications.InvalidStartWorkDate, siteCode + "-" + cardNumber);
				var message = string.Format(Resources.Notifications.ReaderNotificationStartWorkingDateInvalid, readerName);
				// The two text arguments are passed in the order message, title.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventReaderCardStartWorkingDateInvalid,
					NotificationLevel.Warning,
					message,
					title,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null);
				// EventReaderCardStartWorkingDateInvalid is recorded for this event.
				n.SetPanelEvent(EventReaderOld.EventReaderCardStartWorkingDateInvalid);
				// The standard Data1 to Data3 layout is applied.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				// The card image is attached.
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch(Exception ex)
			{ return CreateFailedEventNotification(panelEvent,site,panel,ex); }
        }

        /// <summary>
        /// Reports a card used after its last working date. It mirrors the start-date builder with
        /// the InvalidLastWorkDate reason and the LastWorkingDateInvalid template.
        /// </summary>
        internal INotification CreateReaderEventReaderCardLastWorkingDateInvalidNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)         
        {            
			try
			{
				// The display name falls back to "siteCode-cardNumber" when user is null.
				var title = string.Format(Resources.Notifications.ReaderNotificationTitleAccessDenied, user == null ? siteCode + "-" + cardNumber : userName, readerName, Resources.Notifications.InvalidLastWorkDate, siteCode + "-" + cardNumber);
				var message = string.Format(Resources.Notifications.ReaderNotificationLastWorkingDateInvalid, readerName);
				// Message and title are passed in that order, as in the start-date builder.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventReaderCardLastWorkingDateInvalid,
					NotificationLevel.Warning,
					message,
					title,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null);
				// EventReaderCardLastWorkingDateInvalid is recorded for this event.
				n.SetPanelEvent(EventReaderOld.EventReaderCardLastWorkingDateInvalid);
				// The standard Data1 to Data3 layout is applied.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch(Exception ex)
			{
                  // The exception is forwarded so that the fallback logs its message.
                  return CreateFailedEventNotification(panelEvent,site,panel,ex); }
        }

        /// <summary>
        /// Reports a master card used at a reader, at Access level. The title passes userName
        /// directly, without the "siteCode-cardNumber" fallback.
        /// </summary>
        internal INotification CreateReaderEventReaderCardMasterNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// The title template receives userName, readerName and the credential text.
				var title = string.Format(Resources.Notifications.ReaderNotificationCardMasterTitle, userName, readerName, siteCode + "-" + cardNumber);
				// No arguments are given, so a placeholder in the template makes this throw
				// FormatException and take the failure path.
				var message = string.Format(Resources.Notifications.ReaderNotificationCardMaster);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventReaderCardMaster,
					NotificationLevel.Access,
					message,
					title,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null);
				// EventReaderCardMaster is recorded for this event.
				n.SetPanelEvent(EventReaderOld.EventReaderCardMaster);
				// The standard Data1 to Data3 layout is applied.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}       
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a reader waiting for a PIN after a card read. Only the panel is attached and no
        /// Data fields are set; reader, user and card serve only as inputs to the text.
        /// </summary>
        internal INotification CreateReaderEventReaderCardExpectPinNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, User user, Card card, string readerName, string userName)
        {
			try
			{
				// The title and message templates both receive readerName and userName.
				var title = string.Format(Resources.Notifications.ReaderNotificationExceptingPinTitle, readerName, userName);
				var message = string.Format(Resources.Notifications.ReaderNotificationExceptingPin, readerName, userName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventReaderCardExpectPin,
					NotificationLevel.Info,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventReaderCardExpectPin is recorded for this event.
				n.SetPanelEvent(EventReaderOld.EventReaderCardExpectPin);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a correct PIN after a card, at Access level. One template fills both title and
        /// message. Of the Data fields only Data3, the user id or "0", is set.
        /// </summary>
        internal INotification CreateReaderEventReaderCardPinValidNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, User user, Card card, string readerName, string userName, int pinNumber)
        {
			try
			{
				// The same PinValidTitle template and arguments produce both strings.
				var title = string.Format(Resources.Notifications.EventReaderCardPinValidTitle, userName, readerName);
				var message = string.Format(Resources.Notifications.EventReaderCardPinValidTitle, userName, readerName);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventReaderCardPinValid,
					NotificationLevel.Access,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null);
				// EventReaderCardPinValid is recorded for this event.
				n.SetPanelEvent(EventReaderOld.EventReaderCardPinValid);
				n.Data3 = (user != null ? user.Id : 0).ToString();
				// The card image is attached through the base-class helper.
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch {return  CreateFailedEventNotification (panelEvent,site,panel); }
        }

        /// <summary>
        /// Debug notice that the panel received a server command. The low byte of WParam is cast to
        /// ServerPacketType and written by member name; for WParam 0x0210 the packet type used is
        /// 0x10.
        /// </summary>
        internal INotification EventDebugPanelServerCommandReceivedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				// One template and the same arguments produce the title and the message.
				var title = string.Format(Resources.Notifications.PanelDebugServerCommandReceivedTitle, panelName, (ServerPacketType)(byte)panelEvent.WParam);
				var message = string.Format(Resources.Notifications.PanelDebugServerCommandReceivedTitle, panelName, (ServerPacketType)(byte)panelEvent.WParam);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugPanelServerCommandProcessed,
					NotificationLevel.Debug,
					title,
					message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugPanelServerCommandReceived is recorded for this event.
				n.SetPanelEvent(EventDebugPanel.EventDebugPanelServerCommandReceived);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a user's time-zone index. The title receives WParam and panelName, while
        /// the message receives only WParam.
        /// </summary>
        internal INotification CreateUserEventDebugUserTimeZoneIndex(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
			try
			{
				// WParam is formatted as a plain number.
				var title = string.Format(Resources.Notifications.UserDebugNotificationTitleUserTimeZoneIndex, panelEvent.WParam, panelName);
				var message = string.Format(Resources.Notifications.UserDebugNotificationUserTimeZoneIndex, panelEvent.WParam);
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Status,
					NotificationType.EventDebugUserTimeZoneIndex,
					NotificationLevel.Debug,
					title, message,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, null, null, null, null, null);
				// EventDebugUserTimeZoneIndex is recorded for this event.
				n.SetPanelEvent(EventDebugUser.EventDebugUserTimeZoneIndex);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a panel relay switching. DParam 0 is shown as "Off" and any other value as "On".
        /// The relay must be non-null because its fields are copied into Data1 to Data3; a null
        /// relay throws in the initializer and yields the failure notification.
        /// </summary>
        internal INotification CreatePanelEventRelayChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, PanelRelayConfiguration relay, string relayName)
        {
			try
			{
				// These literal words are inserted into the template as argument 2, so they are
				// not localised.
				var switchPosition = (panelEvent.DParam == 0) ? "Off" : "On";
				// The date is converted to UTC, as in the other panel I/O builders.
				var n = new Notification(
					panelEvent.EventDate.ToUniversalTime(),
					ComponentType.CommunicationServer,
					NotificationCategory.Info,
					NotificationType.EventPanelRelayStatusChanged,
					NotificationLevel.Status,
					string.Format(Resources.Notifications.PanelEventRelayChangedTitle, panelName, relayName, switchPosition),
					string.Format(Resources.Notifications.PanelEventRelayChangedTitle, panelName, relayName, switchPosition),
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, relay, null, null, null, null)
				{
					Data1 = relay.IndexOnPanel.ToString(),
					Data2 = relay.Name,
					Data3 = relay.Id.ToString(),
					Data4 = panelEvent.DParam.ToString()
				};
				// EventPanelRelayStatusChanged is recorded for both On and Off.
				n.SetPanelEvent(EventPanel.EventPanelRelayStatusChanged);
				return n;
			}
			catch{ return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a card read in a locked card format, at Warning level with a UTC date. The panel
        /// is attached before the reader, and no SetPanelEvent code is recorded.
        /// </summary>
        internal INotification CreateReaderLockedCardFormatNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName, string cardNumberFormatted)
        {
			try
			{
				// The notification is returned directly, with the same formatted string as title
				// and message.
				return new Notification(
					panelEvent.EventDate.ToUniversalTime(),
					ComponentType.CommunicationServer,
					NotificationCategory.Info,
					NotificationType.EventReaderLockedCardFormat,
					NotificationLevel.Warning,
					string.Format(Resources.Notifications.ReaderLockedCardFormat, readerName, cardNumberFormatted),					
					string.Format(Resources.Notifications.ReaderLockedCardFormat, readerName, cardNumberFormatted),
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, reader, null, null, null, null);
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports an unrecognised card format together with its bit count. The template receives
        /// readerName and numberOfBits, and no event code is set.
        /// </summary>
        internal INotification CreateReaderUnknownCardFormat(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName, int numberOfBits)
        {
			try
			{
				// The date is converted to UTC and the result is returned without further changes.
				return new Notification(
					panelEvent.EventDate.ToUniversalTime(),
					ComponentType.CommunicationServer,
					NotificationCategory.Info,
					NotificationType.EventReaderUnknownCardFormat,
					NotificationLevel.Warning,
					string.Format(Resources.Notifications.ReaderUnknownCardFormat, readerName, numberOfBits),
					string.Format(Resources.Notifications.ReaderUnknownCardFormat, readerName, numberOfBits),
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					panel, reader, null, null, null, null);
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports an anti-passback violation that denied access. The template is chosen from the
        /// card entity: a non-null card with SiteCode greater than 0 gets the WithCard text,
        /// otherwise the plain one. Both templates receive the siteCode parameter, not
        /// card.SiteCode.
        /// </summary>
        internal INotification CreateReaderApbViolatedNotAllowedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// For example, a card whose SiteCode is 0, or a null card, gets the plain template
				// even when the siteCode argument is non-zero.
				var msg = card != null && card.SiteCode > 0
					? string.Format(Resources.Notifications.ReaderNotificationApbViolatedNotAllowedWithCard, userName, readerName, siteCode + "-" + cardNumber)
					: string.Format(Resources.Notifications.ReaderNotificationApbViolatedNotAllowed, userName, readerName, siteCode + "-" + cardNumber);

				// The same text fills both title and message.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderApbViolatedNotAllowed,
					NotificationLevel.Warning,
					msg,
					msg,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null)
					{
						CustomImage = GetImageForUserCard(card)
					};
				// This code comes from the EventReader family, not EventReaderOld.
				n.SetPanelEvent(EventReader.EventReaderApbViolatedNotAllowed);
				// The standard Data1 to Data3 layout is applied.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports an anti-passback violation where access was still granted. The card.SiteCode
        /// &gt; 0 test chooses between the two templates, as in the not-allowed builder.
        /// </summary>
        internal INotification CreateReaderApbViolatedButAllowedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// A null card short-circuits the && before SiteCode is read, so no
				// NullReferenceException arises here.
				var txt = card != null && card.SiteCode > 0
					? string.Format(Resources.Notifications.ReaderNotificationApbViolatedButAllowedWithCard, userName, readerName, siteCode + "-" + cardNumber)
					: string.Format(Resources.Notifications.ReaderNotificationApbViolatedButAllowed, userName, readerName, siteCode + "-" + cardNumber);

				// The text is used as both title and message.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderApbViolatedButAllowed,
					NotificationLevel.Warning,
					txt,
					txt,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null)
					{
						CustomImage = GetImageForUserCard(card)
					};
				// EventReaderApbViolatedButAllowed is recorded from the EventReader family.
				n.SetPanelEvent(EventReader.EventReaderApbViolatedButAllowed);
				// The standard Data1 to Data3 layout is applied.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch
			{ return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports a card holder banned from unlocking the door, at Warning level. The template
        /// receives userName as given, the reader name and the credential text.
        /// </summary>
        internal INotification CreateReaderDoorBannedFromUnlockingNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)
        {
			try
			{
				// There is no display-name fallback here; the caller's userName is used as given.
				var txt = string.Format(Resources.Notifications.ReaderNotificationDoorBannedFromUnlocking, userName, readerName, siteCode + "-" + cardNumber);
				// The same text fills both title and message.
				var n = new Notification(
					panelEvent.EventDate,
					ComponentType.CommunicationServer,
					NotificationCategory.Access,
					NotificationType.EventReaderDoorBannedFromUnlocking,
					NotificationLevel.Warning,
					txt,
					txt,
					site != null ? site.Name : "Unknown Site",
					site != null ? site.Id : 0,
					reader, user, panel, card, null, null)
					{
						CustomImage = GetImageForUserCard(card)
					};
				// EventReaderDoorBannedFromUnlocking is recorded for this event.
				n.SetPanelEvent(EventReader.EventReaderDoorBannedFromUnlocking);
				// The standard Data1 to Data3 layout is applied.
				n.Data1 = siteCode.ToString();
				n.Data2 = cardNumber.ToString();
				n.Data3 = (user != null ? user.Id : 0).ToString();
				n.CustomImage = GetImageForUserCard(card);
				return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Reports the door's forbid-to-unlock input, with Alarm category and Alarm level. Only
        /// InputStatus.On selects the On template; Off, NotConnected, Short and every other value
        /// use the Off template.
        /// </summary>
        internal INotification CreateDoorForbidToUnlockInputNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Door door, string doorName, InputStatus inputStatus)
        {
			try
			{
				// The title and message apply the same test, so they always match.
				var title = string.Format(inputStatus == InputStatus.On ?Resources.Notifications.DoorForbidToUnlockInputOnNotification : Resources.Notifications.DoorForbidToUnlockInputOffNotification, doorName);
				var message = string.Format(inputStatus == InputStatus.On ? Resources.Notifications.DoorForbidToUnlockInputOnNotification : Resources.Notifications.DoorForbidToUnlockInputOffNotification, doorName);
				var n = new Notification(
						panelEvent.EventDate,
						ComponentType.CommunicationServer,
						NotificationCategory.Alarm,
						NotificationType.EventDoorForbidUnlockedInput,
						NotificationLevel.Alarm,
						title,
						message,
						site != null ? site.Name : "Unknown Site",
						site != null ? site.Id : 0,
						door, panel, null, null, null, null);
					// EventDoorForbidToUnlockInput is recorded for every state.
					n.SetPanelEvent(EventDoor.EventDoorForbidToUnlockInput);
					return n;
			}
			catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Returns null for every input, so callers must check the result before using it.
        /// </summary>
        internal INotification CreatePanelActionFinishedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            return null;
        }

        /// <summary>
        /// Returns null for every input; callers must handle null, as with the action-finished
        /// builder.
        /// </summary>
        internal INotification CreatePanelActionStartedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            return null;
        }

        /// <summary>
        /// Debug report of a relay's time-zone mode. tzMode is passed unformatted, so string.Format
        /// writes its member name, and one string fills both title and message.
        /// </summary>
        internal INotification EventDebugPanelRelayTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel,
                                                                 string panelName, PanelRelayConfiguration relay, string relayName,
                                                                 OutputTimeZoneMode tzMode)
        {
            try
            {
                // The template receives panelName, relayName and tzMode.
                var title = string.Format(Resources.Notifications.PanelDebugNotificationRelayTZModeChanged, panelName, relayName, tzMode);
                var n =
                    new Notification(panelEvent.EventDate,
                    ComponentType.CommunicationServer,
                    NotificationCategory.Status, NotificationType.EventDebugPanelRelayTZModeChanged,
                    NotificationLevel.Debug,
                    title, title, site != null ? site.Name : "Unknown Site",
                    site != null ? site.Id : 0,
                    panel, relay, null, null, null, null);
                // EventDebugPanelRelayTZModeChanged is recorded for this event.
                n.SetPanelEvent(EventDebugPanel.EventDebugPanelRelayTZModeChanged);
                return n;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a relay's holiday time-zone mode. It has the same shape as the standard
        /// relay builder with the HTZ template, type and code.
        /// </summary>
        internal INotification EventDebugPanelRelayHTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel,
                                                                 string panelName, PanelRelayConfiguration relay, string relayName,
                                                                 OutputTimeZoneMode tzMode)
        {
            try
            {
                // tzMode is written by member name.
                var title = string.Format(Resources.Notifications.PanelDebugNotificationRelayHTZModeChanged, panelName, relayName, tzMode);
                var n =
                    new Notification(panelEvent.EventDate,
                    ComponentType.CommunicationServer,
                    NotificationCategory.Status, NotificationType.EventDebugPanelRelayHTZModeChanged,
                    NotificationLevel.Debug,
                    title, title, site != null ? site.Name : "Unknown Site",
                    site != null ? site.Id : 0,
                    panel, relay, null, null, null, null);
                // EventDebugPanelRelayHTZModeChanged is recorded for this event.
                n.SetPanelEvent(EventDebugPanel.EventDebugPanelRelayHTZModeChanged);
                return n;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a relay mode changed by an action, using the ByAction template, type and
        /// code.
        /// </summary>
        internal INotification EventDebugPanelRelayTZModeChangedByAction(IPanelEvent panelEvent, Site site, HardwarePanel panel,
                                                                         string panelName, PanelRelayConfiguration relay, string relayName,
                                                                         OutputTimeZoneMode tzMode)
        {
            try
            {
                // The template arguments are panelName, relayName and tzMode, the same as the
                // other relay builders.
                var title = string.Format(Resources.Notifications.PanelDebugNotificationRelayTZModeChangedByAction, panelName, relayName, tzMode);
                var n =
                    new Notification(panelEvent.EventDate,
                    ComponentType.CommunicationServer,
                    NotificationCategory.Status, NotificationType.EventDebugPanelRelayTZModeChangedByAction,
                    NotificationLevel.Debug,
                    title, title, site != null ? site.Name : "Unknown Site",
                    site != null ? site.Id : 0,
                    panel, relay, null, null, null, null);
                // EventDebugPanelRelayTZModeChangedByAction is recorded for this event.
                n.SetPanelEvent(EventDebugPanel.EventDebugPanelRelayTZModeChangedByAction);
                return n;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a panel input's time-zone mode. The input is attached after the panel,
        /// and tzMode is an InputTimeZoneMode written by member name.
        /// </summary>
        internal INotification EventDebugPanelInputTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel,
                                                                 string panelName, PanelInputConfiguration input, string inputName, InputTimeZoneMode tzMode)
        {
            try
            {
                // The template receives panelName, inputName and tzMode.
                var title = string.Format(Resources.Notifications.PanelDebugNotificationInputTZModeChanged, panelName, inputName, tzMode);
                var n =
                    new Notification(panelEvent.EventDate,
                    ComponentType.CommunicationServer,
                    NotificationCategory.Status, NotificationType.EventDebugPanelInputTZModeChanged,
                    NotificationLevel.Debug,
                    title, title, site != null ? site.Name : "Unknown Site",
                    site != null ? site.Id : 0,
                    panel, input, null, null, null, null);
                // EventDebugPanelInputTZModeChanged is recorded for this event.
                n.SetPanelEvent(EventDebugPanel.EventDebugPanelInputTZModeChanged);
                return n;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }

        /// <summary>
        /// Debug report of a panel input's holiday time-zone mode. It mirrors the standard input
        /// builder with the HTZ template, type and code.
        /// </summary>
        internal INotification EventDebugPanelInputHTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel,
                                                                  string panelName, PanelInputConfiguration input, string inputName, InputTimeZoneMode tzMode)
        {
            try
            {
                // One formatted string fills both title and message.
                var title = string.Format(Resources.Notifications.PanelDebugNotificationInputHTZModeChanged, panelName, inputName, tzMode);
                var n =
                    new Notification(
                    panelEvent.EventDate,
                    ComponentType.CommunicationServer,
                    NotificationCategory.Status, NotificationType.EventDebugPanelInputHTZModeChanged,
                    NotificationLevel.Debug,
                    title, title, site != null ? site.Name : "Unknown Site",
                    site != null ? site.Id : 0,
                    panel, input, null, null, null, null);
                // EventDebugPanelInputHTZModeChanged is recorded for this event.
                n.SetPanelEvent(EventDebugPanel.EventDebugPanelInputHTZModeChanged);
                return n;
            }
            catch { return CreateFailedEventNotification(panelEvent, site, panel); }
        }
    }
}
