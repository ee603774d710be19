/*
 * Declares outgoing real-time reporting. Notifications are scoped either to a live panel session
 * or to a tenant, customer and partition. Other calls announce panel connects and disconnects,
 * report table-update and firmware status, and push per-device status for doors, outputs, floors
 * and inputs.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Db;
using ProtectorNet.Notifications;

namespace ProtectorNet.CommServer
{
    public interface IRealtimeNotificationReporter
    {
        Task Send(IPanelSession panelSession, HardwarePanel doorPanel, params INotification[] notifications);
        Task Send(ITenantConfig tenant, int customerId, int partitionId, params INotification[] notifications);

        Task PanelConnected(IPanelSession panelSession, bool requiresFirmwareUpdate);
        Task PanelDisconnected(IPanelSession panelSession);

        Task Broadcast(IPanelSession session, INotification notification);
        Task TableUpdateStatus(ITenantConfig panelSession, int customerId, int partitionId, string macAddress, string message, bool isError = false);

        Task FirmwareStatus(ITenantConfig session, int customerId, bool outOfDate);
        Task LDAPConflictMessage(int customerId, int conflictCount);

        /// <summary>
        /// Every status argument is nullable, so a call can carry any subset; overrideTimeRemaining
        /// may be omitted and is then null.
        /// </summary>
        Task DoorStatus(IPanelSession panelSession, UInt32 deviceId,
            DoorStatus? doorStatus, OverrideType? overrideType, DoorTimeZoneMode? timeZone, Int32? overrideTimeRemaining = null);

        /// <summary>
        /// Unlike the other device calls, the id here is a signed Int32 and the status is not
        /// nullable.
        /// </summary>
        Task UnmanagedDoorStatus(IPanelSession panelSession, Int32 deviceId, DoorStatus doorStatus);

        Task OutputStatus(IPanelSession panelSession, UInt32 deviceId,
            OffOn? onOff, OffOn? enabled, OffOn? overridden, OffOn? overrideOnOff, OffOn? overrideInverted);


        Task FloorStatus(IPanelSession panelSession, UInt32 deviceId, FloorStatus? floorStatus, FloorTimeZoneMode? timeZone);

        Task InputStatus(IPanelSession panelSession, UInt32 deviceId, InputStatus? inputStatus,OffOn? overridden, OffOn? inputEnabled);
    }

    /// <summary>
    /// Internal device kinds, numbered from zero: Door, Input, Output, Floor.
    /// </summary>
    enum RealtimeStatusDeviceType
    {
        Door = 0,
        Input = 1,
        Output = 2,
        Floor = 3,
    }
}
