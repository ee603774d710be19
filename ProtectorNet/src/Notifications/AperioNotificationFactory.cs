/*
 * Turns Aperio events that arrive through a hardware panel into INotification objects, with one
 * factory method per event kind. Each method returns a new Notification dated by the event's
 * EventDate. Every method follows one pattern: it picks a NotificationType, a resource format
 * string and a level, formats the door name into that string, and passes the site, door and panel
 * on to the Notification constructor. The class declares no fields, so the methods share no state
 * here and can be called in any order.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Notifications
{
    using ProtectorNet.Resources;

    /// <summary>
    /// The using of ProtectorNet.Resources sits inside the namespace block, so it is searched
    /// before the outer ProtectorNet namespace. As a result, the name Notifications in the format
    /// calls binds to a type from Resources rather than to the enclosing namespace
    /// ProtectorNet.Notifications, unless this namespace itself declares a type with that name.
    /// Moving that using above the namespace would change the binding. All 27 methods are internal,
    /// so only this assembly, or one given access to its internals, can call them.
    /// </summary>
    public class AperioNotificationFactory : NotificationFactoryBase
    {
        /// <summary>
        /// Builds a Debug-level notification for a door-mode reset on the given door. Its time
        /// comes from panelEvent.EventDate, not from the clock at call time, so a notification
        /// processed late still carries the event's own date. panelEvent must be non-null because
        /// its EventDate is read first.
        /// </summary>
        internal INotification CreateAperioDebugEventResetDoorMode(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // The same formatted string fills both message arguments. A null site gives the name
            // "Unknown Site" and id 0, so a notification is still built when the site is not
            // known. For example, a site with Id 7 and Name "Main" passes "Main" and 7 instead.
            // door and panel pass through unchanged, and the four trailing arguments are null.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDebugResetDoorMode,

                NotificationLevel.Debug,
                string.Format(
                    Notifications.AperioDebugNotificationResetDoorMode,
                    doorName),
                string.Format(
                    Notifications.AperioDebugNotificationResetDoorMode,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null);
        }

        /// <summary>
        /// Follows the same shape as the reset method above and differs only in
        /// NotificationType.AperioDebugSetDoorModeUnlock and its resource text. Together with the
        /// reset method, it is one of the only two methods here that use NotificationLevel.Debug.
        /// </summary>
        internal INotification CreateAperioDebugEventSetDoorModeUnlock(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // string.Format with one argument fills placeholder {0} with doorName, and a null
            // doorName is formatted as an empty string. If the resource text referenced any index
            // above 0, string.Format would throw FormatException, because only one argument is
            // supplied.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDebugSetDoorModeUnlock,
                NotificationLevel.Debug,
                string.Format(
                    Notifications.AperioDebugNotificationSetDoorModeUnlock,
                    doorName),
                string.Format(
                    Notifications.AperioDebugNotificationSetDoorModeUnlock,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports the lock's version at Info level. major, minor and build appear only in the
        /// formatted message text. Like site, door and panel, they are not passed as separate
        /// constructor arguments.
        /// </summary>
        internal INotification CreateAperioVersion(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName, byte major, byte minor, short build)
        {
            // The values take format positions 0 to 3 in the order doorName, major, minor, build.
            // They are boxed and formatted with the current culture. For door "Lobby", major 2,
            // minor 5 and build 301, placeholders {1}, {2} and {3} render as 2, 5 and 301. build
            // is a short, so it can only carry values from -32768 to 32767.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioVersionNumber,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioVersion,
                    doorName, major, minor, build
                    ),
                string.Format(
                    Notifications.AperioVersion,
                    doorName, major, minor, build
                    ),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports a watchdog reset of the lock's state at Info level, built the same way as the
        /// other state methods that follow.
        /// </summary>
        internal INotification CreateAperioStateWatchdogReset(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Each call constructs a new Notification. Calling it twice for the same event gives
            // two separate objects, and nothing in this class detects or removes duplicates.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioStateWatchDogReset,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioStateNotificationWatchdogReset,
                    doorName),
                string.Format(
                    Notifications.AperioStateNotificationWatchdogReset,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that a radio disturbance has cleared. The detected case below uses its own
        /// NotificationType, so consumers can tell the two apart by type without reading message
        /// text.
        /// </summary>
        internal INotification CreateAperioStateDisturbanceCleared(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioStateRadioDisturbanceCleared together with the resource
            // key AperioStateNotificationRadioDisturbanceCleared, so the type and the text stay
            // matched for this event.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioStateRadioDisturbanceCleared,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioStateNotificationRadioDisturbanceCleared,
                    doorName),
                string.Format(
                    Notifications.AperioStateNotificationRadioDisturbanceCleared,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that a radio disturbance was detected. It uses Info level, the same as the
        /// cleared case, so the level alone does not separate disturbance from recovery.
        /// </summary>
        internal INotification CreateAperioStateRadioDisturbanceDetected(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // The site fallback matches every other method here. The null check runs once for Name
            // and once for Id, and no other Site member is read.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioStateRadioDisturbanceDetected,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioStateNotificationRadioDisturbanceDetected,
                    doorName),
                string.Format(
                    Notifications.AperioStateNotificationRadioDisturbanceDetected,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }


        /// <summary>
        /// Reports the device coming online as a state event. The door online method near the end
        /// uses a different NotificationType and resource key, so the two remain distinct
        /// notifications even when they describe the same door.
        /// </summary>
        internal INotification CreateAperioStateDeviceOnline(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Only the NotificationType and resource key differ from the offline counterpart
            // below. The level, component, category and attached objects are identical.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioStateDeviceOnline,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioStateNotificationDeviceOnline,
                    doorName),
                string.Format(
                    Notifications.AperioStateNotificationDeviceOnline,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports the device going offline, the counterpart of the online state method above.
        /// </summary>
        internal INotification CreateAperioStateDeviceOffline(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // A null door is still passed through unchanged. The message relies only on doorName,
            // so the text can name a door even when no Door object is attached.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioStateDeviceOffline,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioStateNotificationDeviceOffline,
                    doorName),
                string.Format(
                    Notifications.AperioStateNotificationDeviceOffline,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the battery is fine, at Info level.
        /// </summary>
        internal INotification CreateAperioStateBatteryOK(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // The battery OK, low and flat methods share everything except type and resource key.
            // Urgency therefore has to be read from NotificationType, because all three use
            // NotificationLevel.Info.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioStateBatteryOk,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioStateNotificationBatteryOK,
                    doorName),
                string.Format(
                    Notifications.AperioStateNotificationBatteryOK,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports a low battery at Info level, the same level as battery OK.
        /// </summary>
        internal INotification CreateAperioStateBatteryLow(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Pairs NotificationType.AperioStateBatteryLow with the resource
            // AperioStateNotificationBatteryLow, formatted with doorName as argument 0.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioStateBatteryLow,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioStateNotificationBatteryLow,
                    doorName),
                string.Format(
                    Notifications.AperioStateNotificationBatteryLow,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports a flat battery. It still uses Info level, not a higher one.
        /// </summary>
        internal INotification CreateAperioStateBatteryFlat(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // The resource string is read when this call runs, so the text reflects whatever the
            // resource provides at that moment.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioStateBatteryFlat,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioStateNotificationBatteryFlat,
                    doorName),
                string.Format(
                    Notifications.AperioStateNotificationBatteryFlat,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports a restart of the lock's state, using the NotificationType member
        /// AperioStateRestared as it is spelled.
        /// </summary>
        internal INotification CreateAperioStateRestarted(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // The formatting, site fallback and trailing null arguments are the same as in the
            // other state methods.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioStateRestared,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioStateNotificationRestarted,
                    doorName),
                string.Format(
                    Notifications.AperioStateNotificationRestarted,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports a jammed lock at Info level. No method in this class raises the level above Info
        /// for a fault, so any escalation has to come from outside this factory.
        /// </summary>
        internal INotification CreateAperioLockJammed(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioLockJammed with the resource key
            // AperioLockNotificationJammed.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioLockJammed,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioLockNotificationJammed,
                    doorName),
                string.Format(
                    Notifications.AperioLockNotificationJammed,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the lock is secured. It is one of five lock-status methods (jammed,
        /// secured, locked, unlocked, unknown), and each has its own type and resource key.
        /// </summary>
        internal INotification CreateAperioLockSecured(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // As in every method here, the component is CommunicationServer and the category is
            // System, whatever the event kind.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioLockSecured,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioLockNotificationSecured,
                    doorName),
                string.Format(
                    Notifications.AperioLockNotificationSecured,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the lock is locked, at Info level.
        /// </summary>
        internal INotification CreateAperioLockLocked(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // The door name is formatted into both message arguments. If doorName is an empty
            // string, the placeholder renders as nothing rather than failing.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioLockLocked,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioLockNotificationLocked,
                    doorName),
                string.Format(
                    Notifications.AperioLockNotificationLocked,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the lock is unlocked, the counterpart of the locked method above.
        /// </summary>
        internal INotification CreateAperioLockUnlocked(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioLockUnlocked with the resource key
            // AperioLockNotificationUnlocked.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioLockUnlocked,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioLockNotificationUnlocked,
                    doorName),
                string.Format(
                    Notifications.AperioLockNotificationUnlocked,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the lock's state is unknown, under its own NotificationType and not folded
        /// into locked or unlocked.
        /// </summary>
        internal INotification CreateAperioLockUnknown(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // The resource key is AperioLockNotificationLockUnknown, which differs in wording from
            // the method name. The pairing with NotificationType.AperioLockUnknown is what ties
            // this case together.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioLockUnknown,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioLockNotificationLockUnknown,
                    doorName),
                string.Format(
                    Notifications.AperioLockNotificationLockUnknown,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the door activator is active, using the NotificationType member
        /// AperiodoorActivatorActive as it is spelled.
        /// </summary>
        internal INotification CreateAperioDoorActivatorActive(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // The resource key is AperioDoorNotificationActivatorActivated.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperiodoorActivatorActive,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioDoorNotificationActivatorActivated,
                    doorName),
                string.Format(
                    Notifications.AperioDoorNotificationActivatorActivated,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the door activator is not active. It is the second of three activator
        /// methods (active, not active, unknown).
        /// </summary>
        internal INotification CreateAperioDoorActivatorNotActive(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioDoorActivatorNotActive with the resource
            // AperioDoorNotificationActivatorNotActivated.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDoorActivatorNotActive,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioDoorNotificationActivatorNotActivated,
                    doorName),
                string.Format(
                    Notifications.AperioDoorNotificationActivatorNotActivated,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the door activator state is unknown, under its own type and not as either
        /// active or not active.
        /// </summary>
        internal INotification CreateAperioDoorActivatorUnknown(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioDoorActivatorUnknown with the resource
            // AperioDoorNotificationActivatorUnknown.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDoorActivatorUnknown,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioDoorNotificationActivatorUnknown,
                    doorName),
                string.Format(
                    Notifications.AperioDoorNotificationActivatorUnknown,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the door was tampered with, at Info level like the non-tampered and unknown
        /// cases.
        /// </summary>
        internal INotification CreateAperioDoorTampered(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioDoorTampered with the resource
            // AperioDoorNotificationDoorTampered. The level gives no sign that this differs in
            // importance from other events.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDoorTampered,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioDoorNotificationDoorTampered,
                    doorName),
                string.Format(
                    Notifications.AperioDoorNotificationDoorTampered,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the door is not tampered with. The method name uses TamperNot while the
        /// resource key reads DoorNotTampered.
        /// </summary>
        internal INotification CreateAperioDoorTamperNot(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioDoorTamperNot. The site, door and panel are carried
            // exactly as in the tampered method above.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDoorTamperNot,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioDoorNotificationDoorNotTampered,
                    doorName),
                string.Format(
                    Notifications.AperioDoorNotificationDoorNotTampered,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports an unknown tamper state for the door, as a third case separate from tampered and
        /// not tampered.
        /// </summary>
        internal INotification CreateAperioDoorTamperUnknown(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioDoorTamperUnknown with the resource
            // AperioDoorNotificationTamperUnknown.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDoorTamperUnknown,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioDoorNotificationTamperUnknown,
                    doorName),
                string.Format(
                    Notifications.AperioDoorNotificationTamperUnknown,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the door handle was used, at Info level.
        /// </summary>
        internal INotification CreateAperioDoorHandleUsed(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioDoorHandleUsed with the resource
            // AperioDoorNotificationDoorHandleUsed.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDoorHandleUsed,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioDoorNotificationDoorHandleUsed,
                    doorName),
                string.Format(
                    Notifications.AperioDoorNotificationDoorHandleUsed,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports that the door handle is not in use, the counterpart of the handle-used method
        /// above.
        /// </summary>
        internal INotification CreateAperioDoorHandleNotUsed(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioDoorHandleNotUsed with the resource
            // AperioDoorNotificationDoorHandleNotUsed.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDoorHandleNotUsed,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioDoorNotificationDoorHandleNotUsed,
                    doorName),
                string.Format(
                    Notifications.AperioDoorNotificationDoorHandleNotUsed,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports the door coming online. This is separate from the device online state method
        /// earlier, with its own NotificationType.
        /// </summary>
        internal INotification CreateAperioDoorOnline(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioDoorOnline with the resource
            // AperioDoorNotificationDoorOnline. A null site still produces "Unknown Site" and id
            // 0.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDoorOnline,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioDoorNotificationDoorOnline,
                    doorName),
                string.Format(
                    Notifications.AperioDoorNotificationDoorOnline,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }

        /// <summary>
        /// Reports the door going offline, the counterpart of the door online method above and
        /// distinct from the device offline state method.
        /// </summary>
        internal INotification CreateAperioDoorOffline(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Door door, string doorName)
        {
            // Uses NotificationType.AperioDoorOffline with the resource
            // AperioDoorNotificationDoorOffline, and passes the same trailing null arguments as
            // every other method in this class.
            return new Notification(panelEvent.EventDate,
                ComponentType.CommunicationServer,
                NotificationCategory.System,
                NotificationType.AperioDoorOffline,
                NotificationLevel.Info,
                string.Format(
                    Notifications.AperioDoorNotificationDoorOffline,
                    doorName),
                string.Format(
                    Notifications.AperioDoorNotificationDoorOffline,
                    doorName),
                site != null ? site.Name : "Unknown Site",
                site != null ? site.Id : 0,
                door,
                panel,
                null,
                null,
                null,
                null
                );
        }



    }
}
