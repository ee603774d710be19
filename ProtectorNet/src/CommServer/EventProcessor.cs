using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using log4net;
using DateTime = System.DateTime;
using ProtectorNet.Linking.Server;
namespace ProtectorNet.CommServer
{
    public class EventProcessor : IEventProcessor
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EventProcessor));

        private IPanelDataManager dataManager = IOC.R<IPanelDataManager>(true);
        private ProtectorNet.APB.IAPBManager apbManager = IOC.R<ProtectorNet.APB.IAPBManager>(true);
        private ProtectorNet.Linking.Server.ILinkingManager linkingManager = IOC.R<ProtectorNet.Linking.Server.ILinkingManager>(true);

        #region Converting Db Events to Normal Notification so Events can be streamed using SignalR

        public async Task<ProtectorNet.Notifications.INotification> ToNotification(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent, uint panelId)
        {
            var notification = await CreateNotification(session, panelEvent, panelId);

            if (notification != null)
            {
                return await PostNotificationProcessing(session, panelEvent, notification);
            }

            return null;
        }

        private async Task<ProtectorNet.Notifications.INotification> PostNotificationProcessing(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent, ProtectorNet.Notifications.INotification notification)
        {
            await SetCameraAssociationIfApplicable(session, notification);
            return notification;
        }

        /// <summary>
        /// Sets the notification's camera association (device, and the time in the camera's time zone) when its source or actor has a camera.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="notification"></param>
        /// <returns></returns>
        private async Task SetCameraAssociationIfApplicable(IPanelSession session, ProtectorNet.Notifications.INotification notification)
        {
            ICameraDeviceReturn cameraAssociation = null;

            if (notification.SourceType == "Door" || notification.SourceType == "UnmanagedDoor")
            {
                cameraAssociation = await dataManager.HasCameraForDoor(session, notification.SourceId.Value);
            }
            else if (notification.SourceType == "Floor")
            {
                cameraAssociation = await dataManager.HasCameraForFloor(session, notification.SourceId.Value);
            }
            else if (notification.SourceType == "Elevator")
            {
                cameraAssociation = await dataManager.HasCameraForElevator(session, notification.SourceId.Value);
            }
            else if (notification.SourceType == "Reader")
            {
                cameraAssociation = await dataManager.HasCameraForReader(session, notification.SourceId.Value);
            }
            else if (notification.SourceType == "HardwarePanel")
            {
                if (notification.Actor1Type == "Reader")
                {
                    cameraAssociation = await dataManager.HasCameraForReader(session, notification.Actor1Id.Value);
                }
                else if (notification.Actor1Type == "Door" || notification.Actor1Type == "UnmanagedDoor")
                {
                    cameraAssociation = await dataManager.HasCameraForDoor(session, notification.Actor1Id.Value);
                }
                else if (notification.Actor1Type == "Elevator")
                {
                    cameraAssociation = await dataManager.HasCameraForElevator(session, notification.Actor1Id.Value);
                }
                else if (notification.Actor1Type == "Floor")
                {
                    cameraAssociation = await dataManager.HasCameraForFloor(session, notification.Actor1Id.Value);
                }
            }

            if (cameraAssociation != null)
            {
                try
                {
                    notification.CameraAssociationDevice = cameraAssociation.DeviceType + "::" + cameraAssociation.DeviceId;

                    var clientTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameraAssociation.TimeZone);
                    var clientTime = TimeZoneInfo.ConvertTime(notification.UtcTime, TimeZoneInfo.Utc, clientTimeZone);
                    notification.CameraAssociationTime = clientTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                }
                catch (Exception ex)
                {
                    log.Error("Failed to build camera assocation to notification", ex);
                }
            }
        }

        /// <summary>
        /// Main Entry to create Notification from PanelEvent
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <param name="panelId"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> CreateNotification(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent, uint panelId)
        {
            switch (panelEvent.DeviceType)
            {
                case EventDeviceType.EventDeviceDebugUser:
                    return await HandleUserDebugEvent(session, panelEvent);

                case EventDeviceType.EventDeviceDebugDebug:
                    return await HandleDebugEvent(session, panelEvent);

                case EventDeviceType.EventDeviceDebugFlash:
                    return await HandleDebugFlashEvent(session, panelEvent);

                case EventDeviceType.EventDeviceDebugReader:
                    return await HandleDebugReaderEvent(session, panelEvent);

                case EventDeviceType.EventDeviceDebugPanel:
                    return await HandleDebugPanelEvent(session, panelEvent);

                case EventDeviceType.EventDeviceDebugDoor:
                    return await HandleDebugDoorEvent(session, panelEvent);

                case EventDeviceType.EventDeviceDebugAperio:
                    return await HandleDebugAperioEvent(session, panelEvent);

                case EventDeviceType.EventDeviceReader:
                    return await HandleReaderEvent(session, panelEvent, (4));

                case EventDeviceType.EventDeviceDoor:
                    return await HandleDoorEvent(session, panelEvent);

                case EventDeviceType.EventDevicePanel:
                    return await HandlePanelEvent(session, panelEvent);

                case EventDeviceType.EventDeviceAperio:
                    return await HandleAperioEvent(session, panelEvent);

                #region Elevator Services
                case EventDeviceType.EventDeviceDebugElevator:
                    return await HandleDebugElevatorEvent(session, panelEvent);

                case EventDeviceType.EventDeviceFloor:
                    return await HandleFloorEvent(session, panelEvent);

                case EventDeviceType.EventDeviceDoorReaderOutside:
                    return await HandleReaderEvent(session, panelEvent, (3));

                case EventDeviceType.EventDeviceDoorReaderInside:
                    return await HandleReaderEvent(session, panelEvent, (3));

                case EventDeviceType.EventDeviceElevatorReader:
                    return await HandleElevatorReaderEvent(session, panelEvent, (3));

                case EventDeviceType.EventDeviceStandAloneReader:
                    return await HandleReaderEvent(session, panelEvent, (3));

                case EventDeviceType.EventDeviceSpecial_FloorUnlockedWithCard:
                    return await HandleFloorUnlockedEvent(session, panelEvent);

                case EventDeviceType.EventDeviceSpecial_FloorNotAllowedWithCard:
                    return await HandleFloorNotAllowedWithCardEvent(session, panelEvent);
                #endregion

                case EventDeviceType.EventDeviceSpecial_DoorApbNewUserLocation:
                    return await HandleAPBAreaChange(session, panelEvent, panelId);

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        private async Task<ProtectorNet.Notifications.INotification> HandleAPBAreaChange(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent, uint panelId)
        {
            var areaNum = panelEvent.EventType;
            var siteCode = panelEvent.WParam;
            var cardNumber = panelEvent.DParam;

            var panel = await dataManager.FindPanel(session, (int)panelId);
            if (panel == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);
            var card = await dataManager.FindCard(session, siteCode, (int)cardNumber, true);
            // find user
            if (card == null || card.User == null)
            {
                // can't find user
                return null;
            }

            var cards = await dataManager.FindCardsForUser(session, card.UserId.Value);
            var area = await dataManager.FindArea(session, panel.SiteId, (int)areaNum);

            apbManager.UserIn(session, panelEvent.EventDate.ToUniversalTime().DateTime, card.User, cards, site, area);

            return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateUserAreaChangedNotification(panelEvent, site, panel, card.User, card, area);
        }

        /// <summary>
        /// Creates floor not allowed with card notification
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleFloorNotAllowedWithCardEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var realFloorNumber = (int)panelEvent.EventType;
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            var elevator = await dataManager.FindElevator(session, (int)session.PanelId, realFloorNumber);
            var floor = await dataManager.FindFloor(session, (int)session.PanelId, realFloorNumber);
            if (panel == null || elevator == null || floor == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);

            var card = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
            var userFullName = (card == null || card.User == null) ? "Unknown User" : card.User.FirstName + " " + card.User.LastName;

            return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorFloorNotAllowedWithCard(panelEvent, site, panel, card != null ? card.User : (ProtectorNet.Db.User)null, card, elevator, elevator.Name, floor, floor.Name, userFullName, panelEvent.WParam, (int)panelEvent.DParam);
        }

        /// <summary>
        /// Creates floor unlocked with card event notifications
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleFloorUnlockedEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var realFloorNumber = (int)panelEvent.EventType;
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            var elevator = await dataManager.FindElevator(session, (int)session.PanelId, realFloorNumber);
            var floor = await dataManager.FindFloor(session, (int)session.PanelId, realFloorNumber);
            if (panel == null || elevator == null || floor == null)
            {
                return null;
            }
            var reader = await dataManager.FindReader(session, elevator.ReaderId.HasValue ? elevator.ReaderId.Value : 0);
            var site = await dataManager.FindSite(session, panel.SiteId);

            var card = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
            var userFullName = (card == null || card.User == null) ? "Unknown User" : card.User.FirstName + " " + card.User.LastName;

            if (floor != null)
            {
                linkingManager.TriggerFloor(session, panelEvent, session, site, panel, floor, Linking.Triggers.FloorTriggers.Unlocked);
            }

            if (card != null)
            {
                linkingManager.TriggerReader(session, panelEvent, session, site, panel, elevator, reader, Linking.Triggers.ReaderTriggers.AccessGranted, card.User, card);
            }

            return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorFloorUnlockedWithCard(panelEvent, site, panel, card != null ? card.User : (ProtectorNet.Db.User)null, card, elevator, elevator.Name, floor, floor.Name, userFullName, panelEvent.WParam, (int)panelEvent.DParam);
        }

        /// <summary>
        /// Creates elevator floor event notification
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleFloorEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var realFloorNumber = panelEvent.WParam & 0x000000ff;
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            var elevator = await dataManager.FindElevator(session, (int)session.PanelId, realFloorNumber);
            var floor = await dataManager.FindFloor(session, (int)session.PanelId, realFloorNumber);
            if (panel == null || elevator == null || floor == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);

            var panelName = panel == null ? "Unknown: " + panelEvent.DeviceId : panel.Name;
            var elevatorName = elevator == null ? "Unknown: " + panelEvent.DeviceId : elevator.Name;
            var floorName = floor == null ? "Unknown: " + panelEvent.DeviceId : floor.Name;
            var floorEvent = (ProtectorNet.EventFloor)(panelEvent.EventType);

            switch (floorEvent)
            {
                case EventFloor.EventFloorFloorUnlockedWithCard:
                case EventFloor.EventFloorFloorNotAllowedWithCard:
                    return null;

                case EventFloor.EventFloorFloorButton:
                    var buttonStatus = (InputStatus)panelEvent.DParam;
                    return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorFloorButtonNotification(panelEvent, site, panel, panelName, elevator, elevatorName, floor, floorName, buttonStatus);

                case EventFloor.EventFloorFloorNotAllowedWithoutCard:
                    return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorFloorNotAllowedWithoutCard(panelEvent, site, panel, panelName, elevator, elevatorName, floor, floorName);

                case EventFloor.EventFloorFloorsUnlockedWithCard:
                    return null;

                case EventFloor.EventFloorFloorUnlockedWithoutCard:
                    if (floor != null)
                    {
                        linkingManager.TriggerFloor(session, panelEvent, session, site, panel, floor, Linking.Triggers.FloorTriggers.Unlocked);
                    }
                    return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorFloorUnlockedWithoutCard(panelEvent, site, panel, panelName, elevator, elevatorName, floor, floorName);

                case EventFloor.EventFloorTzModeOverrideDisabled:
                    return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorFloorTzModeOverrideDisabled(panelEvent, site, panel, panelName, elevator, elevatorName, floor, floorName);

                case EventFloor.EventFloorTzModeOverrideEnabled:

                    var mode1 = (FloorTimeZoneMode)(panelEvent.DParam & 0x000000FF);
                    uint resumeUnixTimeOverride1 = 0;
                    if ((panelEvent.DParam & 0xFFFF0000) != 0 && (panelEvent.DParam & 0xFFFF0000) != 0xFFFF0000)
                    {
                        resumeUnixTimeOverride1 = panelEvent.DParam >> 16;
                    }

                    return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorFloorTzModeOverrideEnabled(panelEvent, site, panel, panelName, elevator, elevatorName, floor, floorName, mode1, resumeUnixTimeOverride1);

                case EventFloor.EventFloorTzModeOverrideEnabledWithAutoResume:

                    var mode2 = (FloorTimeZoneMode)(panelEvent.DParam & 0x000000FF);
                    uint resumeUnixTimeOverride2 = 0;
                    if ((panelEvent.DParam & 0xFFFF0000) != 0 && (panelEvent.DParam & 0xFFFF0000) != 0xFFFF0000)
                    {
                        resumeUnixTimeOverride2 = panelEvent.DParam >> 16;
                    }
                    return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorFloorTzModeOverrideEnabledWithAutoResume(panelEvent, site, panel, panelName, elevator, elevatorName, floor, floorName, mode2, resumeUnixTimeOverride2);
                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        /// <summary>
        /// Debug IO event is not used. dont use it
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private Task<ProtectorNet.Notifications.INotification> HandleDebugIOEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            return null;
        }

        /// <summary>
        /// Created elevator debug event notification
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleDebugElevatorEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var realFloorNumber = panelEvent.WParam & 0x000000ff;
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            var elevator = await dataManager.FindElevator(session, (int)session.PanelId, realFloorNumber);
            var floor = await dataManager.FindFloor(session, (int)session.PanelId, realFloorNumber);
            if (panel == null || elevator == null || floor == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);

            var panelName = panel == null ? "Unknown: " + panelEvent.DeviceId : panel.Name;
            var elevatorName = elevator == null ? "Unknown: " + panelEvent.DeviceId : elevator.Name;
            var floorName = floor == null ? "Unknown: " + panelEvent.DeviceId : floor.Name;

            var mode = (FloorTimeZoneMode)(panelEvent.DParam & 0x000000FF);
            uint resumeUnixTimeOverride = 0;
            if ((panelEvent.DParam & 0xFFFF0000) != 0 && (panelEvent.DParam & 0xFFFF0000) != 0xFFFF0000)
            {
                resumeUnixTimeOverride = panelEvent.DParam >> 16;
            }

            switch ((EventDebugElevator)panelEvent.EventType)
            {
                case EventDebugElevator.EventDebugElevatorFloorHTZModeChanged:
                    return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorDebugFloorHTZModeChanged(panelEvent, site, panel, panelName, elevator, elevatorName, floor, floorName, mode, resumeUnixTimeOverride);

                case EventDebugElevator.EventDebugElevatorFloorOTZModeChanged:
                    return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorDebugFloorOTZModeChanged(panelEvent, site, panel, panelName, elevator, elevatorName, floor, floorName, mode, resumeUnixTimeOverride);

                case EventDebugElevator.EventDebugElevatorFloorTZModeChanged:
                    return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreateElevatorDebugFloorTZModeChanged(panelEvent, site, panel, panelName, elevator, elevatorName, floor, floorName, mode, resumeUnixTimeOverride);

                case EventDebugElevator.EventDebugElevatorFloorTZStart:
                case EventDebugElevator.EventDebugElevatorFloorFloorUnlockedWithCard:
                case EventDebugElevator.EventDebugElevatorFloorFloorNotAllowedWithCard:
                    return null;

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        private async Task<ProtectorNet.Notifications.INotification> HandleAperioEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var door = await dataManager.FindDoor(session, (int)session.PanelId, panelEvent.WParam);
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null || door == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);

#if true
            var doorName = door == null ? "Unknown: " + panelEvent.DeviceId : door.Name;
            var panelName = panel == null ? "Unknown: " + panelEvent.DeviceId : panel.Name; // we need panel name for more information, so we add a panelName here.
#endif
            var doorEvent = (EventAperio)panelEvent.EventType;

            switch (doorEvent)
            {
                case EventAperio.DoorEvent:
                    switch ((AperioDoorEvent)panelEvent.DParam)
                    {
                        case AperioDoorEvent.DoorOffline:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDoorOffline(panelEvent, site, panel, panelName, door, doorName);
                        case AperioDoorEvent.DoorOnline:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDoorOnline(panelEvent, site, panel, panelName, door, doorName);
                        case AperioDoorEvent.DoorHandleNotUSed:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDoorHandleNotUsed(panelEvent, site, panel, panelName, door, doorName);
                        case AperioDoorEvent.DoorHandleUsed:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDoorHandleUsed(panelEvent, site, panel, panelName, door, doorName);
                        case AperioDoorEvent.DoorTamperUnknown:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDoorTamperUnknown(panelEvent, site, panel, panelName, door, doorName);
                        case AperioDoorEvent.DoorTamperNot:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDoorTamperNot(panelEvent, site, panel, panelName, door, doorName);
                        case AperioDoorEvent.DoorTampered:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDoorTampered(panelEvent, site, panel, panelName, door, doorName);
                        case AperioDoorEvent.DoorActivatorUnknown:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDoorActivatorUnknown(panelEvent, site, panel, panelName, door, doorName);
                        case AperioDoorEvent.DoorActivatorNotActive:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDoorActivatorNotActive(panelEvent, site, panel, panelName, door, doorName);
                        case AperioDoorEvent.DoorActivatorActive:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDoorActivatorActive(panelEvent, site, panel, panelName, door, doorName);
                        case AperioDoorEvent.DoorStateUnknown:
                        case AperioDoorEvent.DoorStateNotUsed:
                        case AperioDoorEvent.DoorStateUsed:
                            return null;
                        default:
                            return await HandleUnknownEvent(session, panelEvent);
                    }
                case EventAperio.LockEvent:
                    switch ((AperioLockEvent)panelEvent.DParam)
                    {
                        case AperioLockEvent.LockUnknown:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioLockUnknown(panelEvent, site, panel, panelName, door, doorName);
                        case AperioLockEvent.LockUnlocked:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioLockUnlocked(panelEvent, site, panel, panelName, door, doorName);
                        case AperioLockEvent.LockLocked:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioLockLocked(panelEvent, site, panel, panelName, door, doorName);
                        case AperioLockEvent.LockSecured:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioLockSecured(panelEvent, site, panel, panelName, door, doorName);
                        case AperioLockEvent.LockJammed:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioLockJammed(panelEvent, site, panel, panelName, door, doorName);
                        default:
                            return await HandleUnknownEvent(session, panelEvent);
                    }
                case EventAperio.StateEvent:
                    switch ((AperioStateEvent)panelEvent.DParam)
                    {
                        case AperioStateEvent.Restated:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioStateRestarted(panelEvent, site, panel, panelName, door, doorName);
                        case AperioStateEvent.BatteryFlat:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioStateBatteryFlat(panelEvent, site, panel, panelName, door, doorName);
                        case AperioStateEvent.BatteryLow:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioStateBatteryLow(panelEvent, site, panel, panelName, door, doorName);
                        case AperioStateEvent.BatteryOK:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioStateBatteryOK(panelEvent, site, panel, panelName, door, doorName);
                        case AperioStateEvent.DeviceOffline:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioStateDeviceOffline(panelEvent, site, panel, panelName, door, doorName);
                        case AperioStateEvent.DeviceOnline:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioStateDeviceOnline(panelEvent, site, panel, panelName, door, doorName);
                        case AperioStateEvent.RadioDisturbanceDetected:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioStateRadioDisturbanceDetected(panelEvent, site, panel, panelName, door, doorName);
                        case AperioStateEvent.RatioDisturbanceCleared:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioStateDisturbanceCleared(panelEvent, site, panel, panelName, door, doorName);
                        case AperioStateEvent.WatchDogReset:
                            return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioStateWatchdogReset(panelEvent, site, panel, panelName, door, doorName);
                        default:
                            return await HandleUnknownEvent(session, panelEvent);
                    }
                case EventAperio.VersionEvent:
                    var bytes = BitConverter.GetBytes(panelEvent.DParam);
                    var major = bytes.Length >= 1 ? bytes[0] : (byte)0;
                    var minor = bytes.Length >= 2 ? bytes[1] : (byte)0;
                    var build = bytes.Length >= 3 ? BitConverter.ToInt16(bytes, 2) : (short)0;
                    return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioVersion(panelEvent, site, panel, panelName, door, doorName, major, minor, build);

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        private async Task<ProtectorNet.Notifications.INotification> HandleDebugAperioEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var door = await dataManager.FindDoor(session, (int)session.PanelId, panelEvent.WParam);
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);
            if (door == null)
            {
                return null;
            }

            var doorName = door == null ? "Unknown: " + panelEvent.DeviceId : door.Name;
            var panelName = panel == null ? "Unknown: " + panelEvent.DeviceId : panel.Name;
            var eventType = (EventDebugAperio)panelEvent.EventType;

            switch (eventType)
            {
                case EventDebugAperio.ResetDoorMode:
                    return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDebugEventResetDoorMode(panelEvent, site, panel, panelName, door, doorName);
                case EventDebugAperio.SetDoorModeUnlock:
                    return ProtectorNet.Notifications.NotificationFactory.AperioNotifications.CreateAperioDebugEventSetDoorModeUnlock(panelEvent, site, panel, panelName, door, doorName);
                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        private async Task<ProtectorNet.Notifications.INotification> HandleUnknownEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {

            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null)
            {
                return null;
            }
            return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateUnknownEventNotification(panelEvent, await dataManager.FindSite(session, panel.SiteId), panel);

        }

        private async Task<ProtectorNet.Notifications.INotification> HandlePanelEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);

            var panelName = panel == null ? "Unknown: " + panelEvent.DeviceId : panel.Name;

            var panelEvent_status = (ProtectorNet.EventPanel)panelEvent.EventType;
            switch (panelEvent_status)
            {
                case EventPanel.EventPanelActionStarted:
                case EventPanel.EventPanelActionFinished:
                    return null;

                case EventPanel.EventPanelSlaveDeviceOnlineStatusChanged:
                case EventPanel.EventPanelSlaveDevicePacketError:
                    return null;

                case EventPanel.EventPanelSlaveDeviceCover:
                    var deviceType = (DeviceType)(panelEvent.WParam >> 8);
                    var deviceNo = (panelEvent.WParam & 0xFF) + 1;
                    var status = panelEvent.DParam == 0;
                    return ProtectorNet.Notifications.NotificationFactory.ElevatorNotifications.CreatePanelSlaveDeviceConvertNotification(panelEvent, site, panel, panelName, deviceType, deviceNo, status);

                case EventPanel.EventPanelPowerSavingMode:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelPowerSavingsModeNotification(panelEvent, site, panel, panelName);

                case EventPanel.EventPanelNormalMode:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventNormalMode(panelEvent, site, panel, panelName);

                case EventPanel.EventPanelStart:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelStartNotification(panelEvent, site, panel, panelName);

                case EventPanel.EventPanelFirmwareUpdateMode:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelFirmwareUpdateModeNotification(panelEvent, site, panel, panelName);

                case EventPanel.EventPanelCover:
                    linkingManager.TriggerPanel(session, Linking.Triggers.PanelTriggers.TamperSensor, panelEvent);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventCoverEventNotification(panelEvent, site, panel, panelName);

                case EventPanel.EventPanelEmergencyAlarmInputChanged:
                    InputStatus fireStatus;
                    if (ProtectorNet.ByteTools.ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out fireStatus) == 0)
                    {
                        linkingManager.TriggerPanel(session, Linking.Triggers.PanelTriggers.EmergencyAlarm, panelEvent);
                    }
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventFireAlarmInputChanged(panelEvent, site, panel, panelName, fireStatus);

                case EventPanel.EventPanelExternalAlarmStatusInputChanged:
                    InputStatus status1;
                    ProtectorNet.ByteTools.ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out status1);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventPanelExternalAlarmStatusInputChanged(panelEvent, site, panel, panelName, status1);

                case EventPanel.EventPanelEmergencyAlarmStatusChanged:
                    InputStatus status2;
                    ProtectorNet.ByteTools.ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out status2);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventFireAlarmStatusChanged(panelEvent, site, panel, panelName, status2);

                case EventPanel.EventPanelAuxInputChanged:
                    InputStatus status3;
                    int inputIndex = session.IsNewFormat && session.PanelModel.FirmwareDeviceType != FirmwareVersion.FirmwareDeviceType.ELEVATOR64 && session.PanelModel.FirmwareDeviceType != FirmwareVersion.FirmwareDeviceType.IO64 ? (int)(panelEvent.WParam - 63) : (int)panelEvent.WParam;
                    ProtectorNet.ByteTools.ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out status3);
                    var input = await dataManager.FindInput(session, (int)session.PanelId, inputIndex);
                    var inputName = ((input != null) ? input.Name : "Unknown Input: " + inputIndex);
                    if (input != null)
                    {
                        var doorAssociatedWithInput = await IOC.R<IPanelDataManager>(true).FindUnmanagedDoorForInput(session, input);
                        if (doorAssociatedWithInput == null)
                        {
                            switch (status3)
                            {
                                case InputStatus.Off:
                                    linkingManager.TriggerInput(session, panelEvent, session, site, panel, input, Linking.Triggers.InputTriggers.Deactivated);
                                    break;
                                case InputStatus.On:
                                    linkingManager.TriggerInput(session, panelEvent, session, site, panel, input, Linking.Triggers.InputTriggers.Activated);
                                    break;
                                case InputStatus.Short:
                                    linkingManager.TriggerInput(session, panelEvent, session, site, panel, input, Linking.Triggers.InputTriggers.Shorted);
                                    break;
                                case InputStatus.NotConnected:
                                    linkingManager.TriggerInput(session, panelEvent, session, site, panel, input, Linking.Triggers.InputTriggers.Disconnected);
                                    break;    
                            }
                            return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventAuxInputChanged(panelEvent, site, panel, panelName, input, (input != null) ? input.Name : inputName, status3);
                        }

                        switch (status3)
                        {
                            case InputStatus.Off:
                                linkingManager.TriggerDoor(session, panelEvent, session, site, panel, input, Linking.Triggers.DoorTriggers.Closed);
                                return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorClosedNotification(panelEvent, site, panel, doorAssociatedWithInput, doorAssociatedWithInput.Name);
                            case InputStatus.On:
                                linkingManager.TriggerDoor(session, panelEvent, session, site, panel, input, Linking.Triggers.DoorTriggers.Open);
                                return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorOpenNotification(panelEvent, site, panel, doorAssociatedWithInput, doorAssociatedWithInput.Name);
                        }
                    }
                    return null;

                case EventPanel.EventPanelRelayStatusChanged:
                    int outputIndex = session.IsNewFormat && session.PanelModel.FirmwareDeviceType != FirmwareVersion.FirmwareDeviceType.ELEVATOR64 && session.PanelModel.FirmwareDeviceType != FirmwareVersion.FirmwareDeviceType.IO64 ? (int)(panelEvent.WParam - 64) : (int)panelEvent.WParam;
                    var relay = await dataManager.FindRelay(session, (int)session.PanelId, outputIndex);
                    var relayName = relay != null ? ((relay.RelayUsageVal == 5 || relay.RelayUsageVal == 16) ? relay.Name : "Output " + (relay.IndexOnPanel + 1).ToString()) : "Unknown Output: " + outputIndex;

                    if (relay != null)
                    {
                        if (panelEvent.DParam == 0)
                        {
                            linkingManager.TriggerOutput(session, panelEvent, session, site, panel, relay, Linking.Triggers.OutputTriggers.Off);
                        } 
                        else
                        {
                            linkingManager.TriggerOutput(session, panelEvent, session, site, panel, relay, Linking.Triggers.OutputTriggers.On);
                        }
                    }

                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventRelayChanged(panelEvent, site, panel, panelName, relay, relayName);

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        public Task<ProtectorNet.Notifications.INotification> HandleCustomPanelTimeRequestedEvent(ProtectorNet.Db.Site site, ProtectorNet.Db.HardwarePanel doorPanel, DateTime time)
        {
            var evt = new PanelEvent(DateTime.UtcNow, (uint)doorPanel.Id, EventDeviceType.EventDeviceDoor, 0);
            return Task.FromResult(ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventReportPanelTime(evt, site, doorPanel, doorPanel.Name, time));
        }



        private async Task<ProtectorNet.Notifications.INotification> HandleDoorEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var door = await dataManager.FindDoor(session, (int)session.PanelId, panelEvent.WParam);
            if (door == null)
            {
                return null;
            }
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);
            var doorName = door == null ? "Unknown: " + panelEvent.DeviceId : door.Name;

            var doorEvent = (ProtectorNet.EventDoor)panelEvent.EventType;
            switch (doorEvent)
            {
                case EventDoor.EventDoorHandicapOpenRelayOn:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorHandicapOpenRelayOnNotification(panelEvent, site, panel, door, doorName);

                case EventDoor.EventDoorUnlocked:
                    linkingManager.TriggerDoor(session, panelEvent, session, site, panel, door, Linking.Triggers.DoorTriggers.Unlocked);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorUnlockedNotification(panelEvent, site, panel, door, doorName);

                case EventDoor.EventDoorClosed:
                    linkingManager.TriggerDoor(session, panelEvent, session, site, panel, door, Linking.Triggers.DoorTriggers.Closed);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorClosedNotification(panelEvent, site, panel, door, doorName);

                case EventDoor.EventDoorHandicapOpenRelayOff:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorHandicapOpenRelayOffNotification(panelEvent, site, panel, door, doorName);

                case EventDoor.EventDoorLocked:
                    linkingManager.TriggerDoor(session, panelEvent, session, site, panel, door, Linking.Triggers.DoorTriggers.Locked);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorLockedNotification(panelEvent, site, panel, door, doorName);

                case EventDoor.EventDoorHeldOpen:
                    linkingManager.TriggerDoor(session, panelEvent, session, site, panel, door, Linking.Triggers.DoorTriggers.HeldOpen);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorHeldOpenNotification(panelEvent, site, panel, door, doorName);

                case EventDoor.EventDoorOpen:
                    linkingManager.TriggerDoor(session, panelEvent, session, site, panel, door, Linking.Triggers.DoorTriggers.Open);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorOpenNotification(panelEvent, site, panel, door, doorName);

                case EventDoor.EventDoorForcedOpen:
                    linkingManager.TriggerDoor(session, panelEvent, session, site, panel, door, Linking.Triggers.DoorTriggers.ForcedOpen);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorForcedOpenNotification(panelEvent, site, panel, door, doorName);

                case EventDoor.EventDoorExitButton:
                    InputStatus exitStatus;
                    if (ProtectorNet.ByteTools.ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out exitStatus) == 0)
                    {
                        if (exitStatus == InputStatus.On)
                        {
                            linkingManager.TriggerDoor(session, panelEvent, session, site, panel, door, Linking.Triggers.DoorTriggers.REXOn);
                        } else
                        {
                            linkingManager.TriggerDoor(session, panelEvent, session, site, panel, door, Linking.Triggers.DoorTriggers.REXOff);
                        }
                    }

                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorExitButtonNotification(panelEvent, site, panel, door, doorName, exitStatus);

                case EventDoor.EventDoorMotion:
                    InputStatus motionstatus;
                    if (ProtectorNet.ByteTools.ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out motionstatus) == 0)
                    {
                        if (motionstatus == InputStatus.On)
                        {
                            linkingManager.TriggerDoor(session, panelEvent, session, site, panel, door, Linking.Triggers.DoorTriggers.ExternalMotionOn);
                        } 
                        else
                        {
                            linkingManager.TriggerDoor(session, panelEvent, session, site, panel, door, Linking.Triggers.DoorTriggers.ExternalMotionOff);
                        }
                    }
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorMotionNotification(panelEvent, site, panel, door, doorName, motionstatus);

                case EventDoor.EventDoorTzModeOverrideDisabled:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorTzModeOverrideDisabledNotification(panelEvent, site, panel, door, doorName);

                case EventDoor.EventDoorTzModeOverrideEnabled:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorTzModeOverrideEnabledNotification(panelEvent, site, panel, door, doorName);

                case EventDoor.EventDoorTzModeOverrideEnabledWithAutoResume:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorTzModeOverrideEnabledAutoResumeNotification(panelEvent, site, panel, door, doorName);

                case ProtectorNet.EventDoor.EventDoorTzModeOverrideEnabled2:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.DoorTzModeOverrideEnabled2(panelEvent, site, panel, door, doorName);

                case ProtectorNet.EventDoor.EventDoorDoorContact:
                    InputStatus doorcontactstatus;
                    ProtectorNet.ByteTools.ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out doorcontactstatus);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDoorDoorContactNotification(panelEvent, site, panel, door, doorName, doorcontactstatus);

                case ProtectorNet.EventDoor.EventDoorAutoDoorOpenToExitButton:
                    InputStatus status;
                    ProtectorNet.ByteTools.ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out status);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorAutoDoorOpenToExitButtonNotification(panelEvent, site, panel, door, doorName, status);

                case ProtectorNet.EventDoor.EventDoorAutoDoorOpenToEnterButton:
                    InputStatus enterstatus;
                    ProtectorNet.ByteTools.ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out enterstatus);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorAutoDoorOpenToEnterButtonNotification(panelEvent, site, panel, door, doorName, enterstatus);

                case ProtectorNet.EventDoor.EventDoorForbidToUnlockInput:
                    InputStatus forbidstatus;
                    ProtectorNet.ByteTools.ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out forbidstatus);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorForbidToUnlockInputNotification(panelEvent, site, panel, door, doorName, forbidstatus);

                case ProtectorNet.EventDoor.EventDoorSecurityLevelChanged:
                    var crisisResultCodes = new ProtectorNet.Data.Utility.Nibble();
                    crisisResultCodes.values = (byte)panelEvent.DParam;

                    byte newLevel = crisisResultCodes.GetLowValue();
                    byte oldLevel = crisisResultCodes.GetHighValue();

                    string oldLevelName = await dataManager.FindNameOfCrisisLevel(session, (int)session.PanelId, oldLevel);
                    string newLevelName = await dataManager.FindNameOfCrisisLevel(session, (int)session.PanelId, newLevel);

                    if (string.IsNullOrEmpty(oldLevelName))
                    {
                        oldLevelName = oldLevel.ToString();
                    }

                    if (string.IsNullOrEmpty(newLevelName))
                    {
                        newLevelName = newLevel.ToString();
                    }

                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorSecurityLevelChangedNotification(panelEvent, site, panel, door, doorName, oldLevelName, newLevelName);

                // EventDoor has no emergency alarm members (those events come as EventPanel); they went to default.
                //case ProtectorNet.CommServer.EventDoor.EventDoorEmergencyAlarmInputChanged:
                //case ProtectorNet.CommServer.EventDoor.EventDoorEmergencyAlarmTampered:
                //case ProtectorNet.CommServer.EventDoor.EventDoorEmergencyAlarmLocked:
                //case ProtectorNet.CommServer.EventDoor.EventDoorEmergencyAlarmStatusChanged:
                //case ProtectorNet.CommServer.EventDoor.EventDoorEmergencyAlarmWrongSource:
                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }


        }

        private async Task<ProtectorNet.Notifications.INotification> HandleReaderEvent(
            IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent,
            int readerMod)
        {
            var readerType = panelEvent.EventType;
            var readerNuber = panelEvent.EventType >> readerMod & 1;
            var reader   = await dataManager.FindReader(session, (int)panelEvent.DeviceId);
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            
            if (reader == null || panel == null) { return null; }

            var door = await dataManager.FindDoorByReader(session, (int)session.PanelId, reader.Id);

            var site = await dataManager.FindSite(session, panel.SiteId);
            var readerName = reader==null?"Unknown: " + panelEvent.DeviceId:reader.Name;
            var eventType = (byte)(panelEvent.EventType >> readerMod);
            switch (eventType)
            {
                case 2:
                    var cardWrongTimeZone = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameWrongTimeZone = (cardWrongTimeZone == null || null == cardWrongTimeZone.User) ? "Unknown User" : cardWrongTimeZone.User.FirstName + " " + cardWrongTimeZone.User.LastName;

                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, door, reader, Linking.Triggers.ReaderTriggers.AccessDenied, cardWrongTimeZone != null ? cardWrongTimeZone.User : null, cardWrongTimeZone);

                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderWrongTimeZoneNotification(panelEvent, site, panel, reader, cardWrongTimeZone, (null == cardWrongTimeZone) ? null : cardWrongTimeZone.User, readerName, cardNameWrongTimeZone, panelEvent.WParam, (int)panelEvent.DParam);

                case 3: //EventReader.EventReaderNoPrivilege:
                    var cardNoPrivilege = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameNoPrivilege = (cardNoPrivilege == null || null == cardNoPrivilege.User) ? "Unknown User" : cardNoPrivilege.User.FirstName + " " + cardNoPrivilege.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, door, reader, Linking.Triggers.ReaderTriggers.AccessDenied, cardNoPrivilege != null ? cardNoPrivilege.User : null, cardNoPrivilege);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderNoPrivilegeNotification(panelEvent, site, panel, reader, (null == cardNoPrivilege) ? null : cardNoPrivilege.User, cardNoPrivilege, readerName, cardNameNoPrivilege, panelEvent.WParam, (int)panelEvent.DParam);

                case 0: //EventReader.EventReaderCardInvalid:
                    var cardInvalid = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameInvalid = (cardInvalid == null || null == cardInvalid.User) ? "Unknown User" : cardInvalid.User.FirstName + " " + cardInvalid.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, door, reader, Linking.Triggers.ReaderTriggers.AccessDenied, cardInvalid != null ? cardInvalid.User : null, cardInvalid);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardInvalidNotification(panelEvent, site, panel, cardInvalid == null ? null : cardInvalid.User, cardInvalid, reader, readerName, cardNameInvalid, panelEvent.WParam, (int)panelEvent.DParam);

                case 1: //EventReader.EventReaderCardValid:
                    var cardGranted = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameGranted = (cardGranted == null || null == cardGranted.User) ? "Unknown User" : cardGranted.User.FirstName + " " + cardGranted.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, door, reader, Linking.Triggers.ReaderTriggers.AccessGranted, cardGranted != null ? cardGranted.User : null, cardGranted);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardValidNotification(panelEvent, site, panel, reader, cardGranted == null ? null : cardGranted.User, cardGranted, readerName, cardNameGranted, panelEvent.WParam, (int)panelEvent.DParam);

                case 5: //EventReader.EventReaderKeypadBlockedTemporally:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderKeypadBlockedTemperatelyNotification(panelEvent, site, panel, reader, readerName);

                case 4: //EventReader.EventReaderPinIncorrect:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderPinIncorrectNotification(panelEvent, site, panel, reader, readerName);

                case 6: //EventReader.EventReaderCardStartWorkingDateInvalid:
                    var cardStartDateInvalid = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameStartDateInvalid = (cardStartDateInvalid == null || null == cardStartDateInvalid.User) ? "Unknown User" : cardStartDateInvalid.User.FirstName + " " + cardStartDateInvalid.User.LastName;
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardStartWorkingDateInvalidNotificaiton(panelEvent, site, panel, (null == cardStartDateInvalid) ? null : cardStartDateInvalid.User, cardStartDateInvalid, reader, readerName, cardNameStartDateInvalid, panelEvent.WParam, (int)panelEvent.DParam);

                case 7: //EventReader.EventReaderCardLastWorkingDateInvalid:
                    var cardLastDateInvalid = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameLastDateInvalid = (cardLastDateInvalid == null || null == cardLastDateInvalid.User) ? "Unknown User" : cardLastDateInvalid.User.FirstName + " " + cardLastDateInvalid.User.LastName;
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardLastWorkingDateInvalidNotificaiton(panelEvent, site, panel, (null == cardLastDateInvalid) ? null : cardLastDateInvalid.User, cardLastDateInvalid, reader, readerName, cardNameLastDateInvalid, panelEvent.WParam, (int)panelEvent.DParam);

                case 8: //EventReader.EventReaderCardMaster:
                    var cardMaster = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameMaster = (cardMaster == null || null == cardMaster.User) ? "Unknown User" : cardMaster.User.FirstName + " " + cardMaster.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, door, reader, Linking.Triggers.ReaderTriggers.AccessGranted, cardMaster != null ? cardMaster.User : null, cardMaster);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardMasterNotificaiton(panelEvent, site, panel, (null == cardMaster) ? null : cardMaster.User, cardMaster, reader, readerName, cardNameMaster, panelEvent.WParam, (int)panelEvent.DParam);

                case 9: //EventReader.EventReaderCardExpectPin:
                    var cardWaitingForPin = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameWaitingForPin = (cardWaitingForPin == null || null == cardWaitingForPin.User) ? "Unknown User" : cardWaitingForPin.User.FirstName + " " + cardWaitingForPin.User.LastName;
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardExpectPinNotificaiton(panelEvent, site, panel, reader, (null == cardWaitingForPin) ? null : cardWaitingForPin.User, cardWaitingForPin, readerName, cardNameWaitingForPin);

                case 10: //EventReader.EventReaderCardPinValid:
                    var cardPinValid = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNamePinValid = (cardPinValid == null || null == cardPinValid.User) ? "Unknown User" : cardPinValid.User.FirstName + " " + cardPinValid.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, door, reader, Linking.Triggers.ReaderTriggers.AccessGranted, cardPinValid != null ? cardPinValid.User : null, cardPinValid);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardPinValidNotificaiton(panelEvent, site, panel, reader, (null == cardPinValid) ? null : cardPinValid.User, cardPinValid, readerName, cardNamePinValid, (int)panelEvent.DParam);

                case 11: case 21: //EventReader.EventReaderCardFirstFirstCardInPrivilege, EventReader.EventReaderCardMasterFirstFirstCardInPrivilege:
                    var cardFirstCardIn = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameFirstCardIn = (cardFirstCardIn == null || null == cardFirstCardIn.User) ? "Unknown User" : cardFirstCardIn.User.FirstName + " " + cardFirstCardIn.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, door, reader, Linking.Triggers.ReaderTriggers.FirstCardIn, cardFirstCardIn != null ? cardFirstCardIn.User : null, cardFirstCardIn);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventFirstFirstCardInPrivilegeNotification(panelEvent, site, panel, (null == cardFirstCardIn) ? null : cardFirstCardIn.User, cardFirstCardIn, reader, readerName, cardNameFirstCardIn, panelEvent.WParam, (int)panelEvent.DParam);

                case 12: //EventReader.EventReaderCardTripleSwipe:
                    var cardTripleSwipe = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardName_TripleSwipeActivated = (cardTripleSwipe == null || null == cardTripleSwipe.User) ? "Unknown User" : cardTripleSwipe.User.FirstName + " " + cardTripleSwipe.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, door, reader, Linking.Triggers.ReaderTriggers.TripleSwipe, cardTripleSwipe != null ? cardTripleSwipe.User : null, cardTripleSwipe);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventTripleSwipeActivated(panelEvent, site, panel, (null == cardTripleSwipe) ? null : cardTripleSwipe.User, cardTripleSwipe, reader, readerName, cardName_TripleSwipeActivated, panelEvent.WParam, (int)panelEvent.DParam);

                case 13: //EventReader.EventReaderTripleSwipeAction:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventTripleSwipeActionActivated(panelEvent, site, panel, reader, readerName, (ReaderSpecialActionCode)panelEvent.DParam, panelEvent.WParam);

                case 14:
                    var cardWrongSecLevel = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameWrongSecLevel = (cardWrongSecLevel == null || null == cardWrongSecLevel.User) ? "Unknown User" : cardWrongSecLevel.User.FirstName + " " + cardWrongSecLevel.User.LastName;
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardWrongSecurityLevelNotification(panelEvent, site, panel, (null == cardWrongSecLevel) ? null : cardWrongSecLevel.User, cardWrongSecLevel, reader, readerName, cardNameWrongSecLevel, panelEvent.WParam, (int)panelEvent.DParam);

                case 20:
                    var cardBanned = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameBanned = (cardBanned == null || null == cardBanned.User) ? "Unknown User" : cardBanned.User.FirstName + " " + cardBanned.User.LastName;
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderDoorBannedFromUnlockingNotification(panelEvent, site, panel, (null == cardBanned) ? null : cardBanned.User, cardBanned, reader, readerName, cardNameBanned, panelEvent.WParam, (int)panelEvent.DParam);

                case 19: //EventReader.EventReaderApbViolatedButAllowed:
                    var cardapbforgiven = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardnameapbforgiven = (cardapbforgiven == null || null == cardapbforgiven.User) ? "Unknown User" : cardapbforgiven.User.FirstName + " " + cardapbforgiven.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, door, reader, Linking.Triggers.ReaderTriggers.APBSoftViolation, cardapbforgiven != null ? cardapbforgiven.User : null, cardapbforgiven);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderApbViolatedButAllowedNotification(panelEvent, site, panel, (null == cardapbforgiven) ? null : cardapbforgiven.User, cardapbforgiven, reader, readerName, cardnameapbforgiven, panelEvent.WParam, (int)panelEvent.DParam);

                case 18: //EventReader.EventReaderApbViolatedNotAllowed:
                    var cardApbviolatednoallowed = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardnameapbviolatednotallow = (cardApbviolatednoallowed == null || null == cardApbviolatednoallowed.User) ? "Unknown User" : cardApbviolatednoallowed.User.FirstName + " " + cardApbviolatednoallowed.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, door, reader, Linking.Triggers.ReaderTriggers.APBHardViolation, cardApbviolatednoallowed != null ? cardApbviolatednoallowed.User : null, cardApbviolatednoallowed);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderApbViolatedNotAllowedNotification(panelEvent, site, panel, (null == cardApbviolatednoallowed) ? null : cardApbviolatednoallowed.User, cardApbviolatednoallowed, reader, readerName, cardnameapbviolatednotallow, panelEvent.WParam, (int)panelEvent.DParam);

                case 30: //EventReader.EventReaderLockedCardFormat:
                    if (panel.SuppressInvalidCardFormatEvents) { return null; }
                    var readerformatnumber = panelEvent.WParam;
                    var readerformatcode = panelEvent.DParam;
                    var lockedCardFormat = string.Format("{0}-{1}", readerformatnumber, readerformatcode);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderLockedCardFormatNotification(panelEvent, site, panel, reader, readerName, lockedCardFormat);

                case 31: //EventReader.EventReaderUnknownCardFormat:
                    var isHigh = panelEvent.WParam > 0xff;
                    var numberOfBits = panelEvent.WParam & 0xff;
                    var hexData = panelEvent.DParam.ToString("X8");
                    if (panel.SuppressUnknownCardFormatEvents) { return null; }                     
                    log.WarnFormat("Unknown card format received. Number of bits: {0}, isHigh: {1}, data: {2}", numberOfBits, isHigh, hexData);
                    if (!isHigh)
                    {
                        return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderUnknownCardFormat(panelEvent, site, panel, reader, readerName, numberOfBits);
                    }
                    return null;

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        /// <summary>
        /// Creates elevator reader notifications
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <param name="readerMod"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleElevatorReaderEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent, int readerMod)
        {
            var readerType = panelEvent.EventType;
            var readerNuber = panelEvent.EventType >> readerMod & 1;
            var reader = await dataManager.FindReader(session, (int)panelEvent.DeviceId);
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (reader == null || panel == null)
            {
                return null;
            }

            var elevator = await dataManager.FindElevatorByReader(session, (int)session.PanelId, reader.Id);

            var site = await dataManager.FindSite(session, panel.SiteId);
            var readerName = reader == null ? "Unknown: " + panelEvent.DeviceId : reader.Name;
            var eventType = (byte)(panelEvent.EventType >> readerMod);
            switch (eventType)
            {
                case 2:
                    var cardWrongTimeZone = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameWrongTimeZone = (cardWrongTimeZone == null || null == cardWrongTimeZone.User) ? "Unknown User" : cardWrongTimeZone.User.FirstName + " " + cardWrongTimeZone.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, elevator, reader, Linking.Triggers.ReaderTriggers.AccessDenied, cardWrongTimeZone != null ? cardWrongTimeZone.User : null, cardWrongTimeZone);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderWrongTimeZoneNotification(panelEvent, site, panel, reader, cardWrongTimeZone, (null == cardWrongTimeZone) ? null : cardWrongTimeZone.User, readerName, cardNameWrongTimeZone, panelEvent.WParam, (int)panelEvent.DParam);

                case 3: //EventReader.EventReaderNoPrivilege:
                    var cardNoPrivilege = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameNoPrivilege = (cardNoPrivilege == null || null == cardNoPrivilege.User) ? "Unknown User" : cardNoPrivilege.User.FirstName + " " + cardNoPrivilege.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, elevator, reader, Linking.Triggers.ReaderTriggers.AccessDenied, cardNoPrivilege != null ? cardNoPrivilege.User : null, cardNoPrivilege);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderNoPrivilegeNotification(panelEvent, site, panel, reader, (null == cardNoPrivilege) ? null : cardNoPrivilege.User, cardNoPrivilege, readerName, cardNameNoPrivilege, panelEvent.WParam, (int)panelEvent.DParam);

                case 0: //EventReader.EventReaderCardInvalid:
                    var cardInvalid = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameInvalid = (cardInvalid == null || null == cardInvalid.User) ? "Unknown User" : cardInvalid.User.FirstName + " " + cardInvalid.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, elevator, reader, Linking.Triggers.ReaderTriggers.AccessDenied, cardInvalid != null ? cardInvalid.User : null, cardInvalid);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardInvalidNotification(panelEvent, site, panel, cardInvalid == null ? null : cardInvalid.User, cardInvalid, reader, readerName, cardNameInvalid, panelEvent.WParam, (int)panelEvent.DParam);

                case 1: //EventReader.EventReaderCardValid:
                    var cardGranted = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameGranted = (cardGranted == null || null == cardGranted.User) ? "Unknown User" : cardGranted.User.FirstName + " " + cardGranted.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, elevator, reader, Linking.Triggers.ReaderTriggers.AccessGranted, cardGranted != null ? cardGranted.User : null, cardGranted);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardValidNotification(panelEvent, site, panel, reader, cardGranted == null ? null : cardGranted.User, cardGranted, readerName, cardNameGranted, panelEvent.WParam, (int)panelEvent.DParam);

                case 5: //EventReader.EventReaderKeypadBlockedTemporally:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderKeypadBlockedTemperatelyNotification(panelEvent, site, panel, reader, readerName);

                case 4: //EventReader.EventReaderPinIncorrect:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderPinIncorrectNotification(panelEvent, site, panel, reader, readerName);

                case 6: //EventReader.EventReaderCardStartWorkingDateInvalid:
                    var cardStartDateInvalid = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameStartDateInvalid = (cardStartDateInvalid == null || null == cardStartDateInvalid.User) ? "Unknown User" : cardStartDateInvalid.User.FirstName + " " + cardStartDateInvalid.User.LastName;

                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardStartWorkingDateInvalidNotificaiton(panelEvent, site, panel, (null == cardStartDateInvalid) ? null : cardStartDateInvalid.User, cardStartDateInvalid, reader, readerName, cardNameStartDateInvalid, panelEvent.WParam, (int)panelEvent.DParam);

                case 7: //EventReader.EventReaderCardLastWorkingDateInvalid:
                    var cardLastDateInvalid = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameLastDateInvalid = (cardLastDateInvalid == null || null == cardLastDateInvalid.User) ? "Unknown User" : cardLastDateInvalid.User.FirstName + " " + cardLastDateInvalid.User.LastName;
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardLastWorkingDateInvalidNotificaiton(panelEvent, site, panel, (null == cardLastDateInvalid) ? null : cardLastDateInvalid.User, cardLastDateInvalid, reader, readerName, cardNameLastDateInvalid, panelEvent.WParam, (int)panelEvent.DParam);

                case 8: //EventReader.EventReaderCardMaster:
                    var cardMaster = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameMaster = (cardMaster == null || null == cardMaster.User) ? "Unknown User" : cardMaster.User.FirstName + " " + cardMaster.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, elevator, reader, Linking.Triggers.ReaderTriggers.AccessGranted, cardMaster != null ? cardMaster.User : null, cardMaster);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardMasterNotificaiton(panelEvent, site, panel, (null == cardMaster) ? null : cardMaster.User, cardMaster, reader, readerName, cardNameMaster, panelEvent.WParam, (int)panelEvent.DParam);

                case 9:
                    var cardWaitingForPin = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNameWaitingForPin = (cardWaitingForPin == null || null == cardWaitingForPin.User) ? "Unknown User" : cardWaitingForPin.User.FirstName + " " + cardWaitingForPin.User.LastName;
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardExpectPinNotificaiton(panelEvent, site, panel, reader, (null == cardWaitingForPin) ? null : cardWaitingForPin.User, cardWaitingForPin, readerName, cardNameWaitingForPin);

                case 10: //EventReader.EventReaderCardPinValid:
                    var cardPinValid = await dataManager.FindCard(session, panelEvent.WParam, (int)panelEvent.DParam, true);
                    var cardNamePinValid = (cardPinValid == null || null == cardPinValid.User) ? "Unknown User" : cardPinValid.User.FirstName + " " + cardPinValid.User.LastName;
                    linkingManager.TriggerReader(session, panelEvent, session, site, panel, elevator, reader, Linking.Triggers.ReaderTriggers.AccessGranted, cardPinValid != null ? cardPinValid.User : null, cardPinValid);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderCardPinValidNotificaiton(panelEvent, site, panel, reader, (null == cardPinValid) ? null : cardPinValid.User, cardPinValid, readerName, cardNamePinValid, (int)panelEvent.DParam);

                case 30: //EventReader.EventReaderLockedCardFormat:
                    var readerformatnumber = panelEvent.WParam;
                    var readerformatcode = panelEvent.DParam;
                    if (panel.SuppressInvalidCardFormatEvents) { return null; }
                    var lockedCardFormat = string.Format("{0}-{1}", readerformatnumber, readerformatcode);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderLockedCardFormatNotification(panelEvent, site, panel, reader, readerName, lockedCardFormat);

                case 31: //EventReader.EventReaderUnknownCardFormat:
                    var isHigh = panelEvent.WParam > 0xff;
                    var numberOfBits = panelEvent.WParam & 0xff;
                    var hexData = panelEvent.DParam.ToString("X8");
                    if (panel.SuppressUnknownCardFormatEvents) { return null; }
                    log.WarnFormat("Unknown card format received. Number of bits: {0}, isHigh: {1}, data: {2}", numberOfBits, isHigh, hexData);
                    if (!isHigh)
                    {
                        return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderUnknownCardFormat(panelEvent, site, panel, reader, readerName, numberOfBits);
                    }
                    return null;

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        /// <summary>
        /// Door debug event
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleDebugDoorEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var door = await dataManager.FindDoor(session, (int)session.PanelId, panelEvent.WParam);
            if (door == null)
            {
                return null;
            }
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);
            var doorName = door == null ? "Unknown: " + panelEvent.DeviceId : door.Name;
            var doorEvent = (ProtectorNet.EventDebugDoor)panelEvent.EventType;
            switch (doorEvent)
            {
                case ProtectorNet.EventDebugDoor.EventDebugDoorHTZModeChanged:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDebugDoorHTZModeChangedNotification(panelEvent, site, panel, door, doorName);

                case ProtectorNet.EventDebugDoor.EventDebugDoorTZModeChanged:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDebugDoorTZModeChangedNotification(panelEvent, site, panel, door, doorName);

                case ProtectorNet.EventDebugDoor.EventDebugDoorOTZModeChanged:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDebugDoorOTZModeChangedNotification(panelEvent, site, panel, door, doorName);

                case ProtectorNet.EventDebugDoor.EventDebugDoorTZStart:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateDoorEventDebugDoorTZStartNotification(panelEvent, site, panel, door, doorName);

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        /// <summary>
        /// Debug panel event
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleDebugPanelEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);
            var panelName = panel == null ? "Unknown: " + session.PanelId : panel.Name;
            var panelEvent_status = (ProtectorNet.EventDebugPanel)panelEvent.EventType;
            switch (panelEvent_status)
            {
                case ProtectorNet.EventDebugPanel.EventDebugPanelStart:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventDebugPanelStartNotification(panelEvent, site, panel, panelName);

                case ProtectorNet.EventDebugPanel.EventDebugPanelEnd:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventDebugPanelEndNotification(panelEvent, site, panel, panelName);

                case ProtectorNet.EventDebugPanel.EventDebugPanelCover:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventDebugPanelCoverNotification(panelEvent, site, panel, panelName);

                case ProtectorNet.EventDebugPanel.EventDebugPanelServerCommandReceived:
                    return null;

                case EventDebugPanel.EventDebugPanelRelayTZModeChanged:
                    var otzMode1 = (OutputTimeZoneMode)(panelEvent.DParam & 0x000000FF);
                    
                    var output = await dataManager.FindRelay(session, (int)session.PanelId, panelEvent.WParam);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.EventDebugPanelRelayTZModeChanged(panelEvent, site, panel, panelName, output, output != null ? output.Name : "Unknown Output: " + panelEvent.WParam, otzMode1);

                case EventDebugPanel.EventDebugPanelRelayHTZModeChanged:
                    var output1 = await dataManager.FindRelay(session, (int)session.PanelId, panelEvent.WParam);
                    var mode1 = (OutputTimeZoneMode)(panelEvent.DParam & 0x000000FF);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.EventDebugPanelRelayHTZModeChanged(panelEvent, site, panel, panelName, output1, output1 != null ? output1.Name : "Unknown Output: " + panelEvent.WParam, mode1);

                case ProtectorNet.EventDebugPanel.EventDebugPanelRelayTZModeChangedByAction:
                    var mode = (OutputTimeZoneMode)(panelEvent.DParam & 0x000000FF);
                    
                    var output2 = await dataManager.FindRelay(session, (int)session.PanelId, panelEvent.WParam);
                    
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.EventDebugPanelRelayTZModeChangedByAction(panelEvent, site, panel, panelName, output2, output2 != null ? output2.Name : "Unknown Output: " + panelEvent.WParam, mode);

                case ProtectorNet.EventDebugPanel.EventDebugPanelInputTZModeChanged:
                    var input2 = await dataManager.FindInput(session, (int)session.PanelId, panelEvent.WParam);
                    var mode2 = (InputTimeZoneMode)(panelEvent.DParam & 0x000000FF);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.EventDebugPanelInputTZModeChanged(panelEvent, site, panel, panelName, input2, input2 != null ? input2.Name : "Unknown Input: " + panelEvent.WParam, mode2);

                case ProtectorNet.EventDebugPanel.EventDebugPanelInputHTZModeChanged:
                    var input = await dataManager.FindInput(session, (int)session.PanelId, panelEvent.WParam);
                    var mode3 = (InputTimeZoneMode)(panelEvent.DParam & 0x000000FF);
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.EventDebugPanelInputHTZModeChanged(panelEvent, site, panel, panelName, input, input != null ? input.Name : "Unknown Input: " + panelEvent.WParam, mode3);

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        /// <summary>
        /// Debug reader event
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleDebugReaderEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var readerType = panelEvent.WParam & 0xF0;
            var reader = await dataManager.FindReader(session, (int)panelEvent.DeviceId);
            if (reader == null)
            {
                return null;
            }
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);

            var readerName = reader == null ? "Unknown: " + panelEvent.DeviceId : reader.Name;
            var eventEvent = (EventDebugReader)panelEvent.EventType;
            switch (eventEvent)
            {
                case EventDebugReader.EventDebugReaderCorrectPassword:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventDebugReaderCorrectPasswordNotification(panelEvent, site, panel, reader, readerName);

                case EventDebugReader.EventDebugReaderKeypadNumber:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventDebugReaderKeypadNumberNotification(panelEvent, site, panel, reader, readerName);

                case EventDebugReader.EventDebugReaderWrongPassword:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventDebugReaderWrongPasswordNotification(panelEvent, site, panel, reader, readerName);

                case EventDebugReader.EventDebugReaderUnknownCardFormat:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateReaderEventReaderUnknownCardFormat(panelEvent, site, panel,  reader, readerName);

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }



        }

        /// <summary>
        /// Debug flash event
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleDebugFlashEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);

            var panelName = panel == null ? "Unknown: " + panelEvent.DeviceId : panel.Name;
            var panelEvent_status = (ProtectorNet.EventDebugFlash)panelEvent.EventType;
            switch (panelEvent_status)
            {
                case EventDebugFlash.EventDebugFlashBufferSetFreeByTimeOut:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreatePanelEventDebugFlashBufferSetFreeByTimeOutNotification(panelEvent, site, panel, panelName);

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        /// <summary>
        /// Debug event
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleDebugEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);

            var panelName = panel != null ? panel.Name : "Unknown: " + panelEvent.DeviceId;
            var eventDebug = (ProtectorNet.EventDebugDebug)panelEvent.EventType;

            switch (eventDebug)
            {
                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        /// <summary>
        /// User debug event
        /// </summary>
        /// <param name="session"></param>
        /// <param name="panelEvent"></param>
        /// <returns></returns>
        private async Task<ProtectorNet.Notifications.INotification> HandleUserDebugEvent(IPanelSession session, ProtectorNet.Notifications.IPanelEvent panelEvent)
        {
            var panel = await dataManager.FindPanel(session, (int)session.PanelId);
            if (panel == null)
            {
                return null;
            }
            var site = await dataManager.FindSite(session, panel.SiteId);

            var panelName = panel == null ? "Unknown: " + panelEvent.DeviceId : panel.Name;
            var eventDebugUser = (ProtectorNet.EventDebugUser)panelEvent.EventType;

            switch (eventDebugUser)
            {
                case EventDebugUser.EventDebugUserHolidayTimeZoneMode:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateUserEventDebugUserHolidayTimeZoneModeNotification(panelEvent, site, panel, panelName);

                case EventDebugUser.EventDebugUserExpectingPin:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateUserEventDebugUserExpectingPinNotification(panelEvent, site, panel, panelName);

                case EventDebugUser.EventDebugUserHolidayGroupIndex:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateUserEventDebugUserHolidayGroupIndexNotification(panelEvent, site, panel, panelName);

                case EventDebugUser.EventDebugUserTimeZoneMode:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateUserEventDebugUserTimeZoneModeNotification(panelEvent, site, panel, panelName);

                case EventDebugUser.EventDebugUserLastWorkingDateViolation:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateUserEventDebugUserLastWorkingDateViolationNotification(panelEvent, site, panel, panelName);

                case EventDebugUser.EventDebugUserStartWorkingDateViolation:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateUserEventDebugUserStartWorkingDateViolationNotification(panelEvent, site, panel, panelName);

                case EventDebugUser.EventDebugUserIsMaster:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateUserEventDebugUserIsMasterNotification(panelEvent, site, panel, panelName);

                case EventDebugUser.EventDebugUserTimeZoneIndex:
                    return ProtectorNet.Notifications.NotificationFactory.PanelEventNotifications.CreateUserEventDebugUserTimeZoneIndex(panelEvent, site, panel, panelName);

                default:
                    return await HandleUnknownEvent(session, panelEvent);
            }
        }

        public enum AccessDeniedCode : byte
        {
            FloorUserAccessDenied_None = 0,
            FloorUserAccessDenied_FloorRelaySettingError = 1,
            FloorUserAccessDenied_LowSecurityLevel = 2,
            FloorUserAccessDenied_NotSupervivsorNorSecurity = 3,
        }
    }

    #endregion
}
