/*
 * Pushes real-time events from the communications server to browser clients over a SignalR
 * NotificationHub. Each method fetches the hub context from GlobalHost, builds one or more group
 * names from tenant, partition and customer ids, and invokes a client-side method named by the
 * dynamic call (notification, status, connected and so on) on those groups. The status methods
 * first assemble an ExpandoObject whose statusType and statusId say which device the update is
 * for, adding only the fields that were supplied. Every method returns an already-completed task,
 * so callers do not wait on delivery to clients.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ProtectorNet.RealTime;
using ServiceStack;
using Plex.Extensions;

namespace ProtectorNet.CommServer
{
    public class LocalRealtimeNotificationReporter : IRealtimeNotificationReporter
    {
        public Task LDAPConflictMessage(int customerId, int conflictCount)
        {
            // The group name carries no tenant prefix, unlike the other methods, so customer 7 is
            // addressed as "customer::7" rather than "tenant::{id}::customer::7".
            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var groupPath = new []
            {
                "customer::" + customerId
            };

            // The dynamic member name becomes the client-side method that SignalR invokes, so
            // renaming it here changes what the browser must handle.
            hub.Clients.Groups(groupPath.ToList()).ldapConflictMessage(conflictCount);
            return Task.FromResult(false);
        }

        public Task FirmwareStatus(ITenantConfig session, int customerId, bool outOfDate)
        {
            // Group names are built as "tenant::{tenantId}::" plus a scope, so tenant 3 and
            // customer 12 give "tenant::3::customer::12"; clients must join groups spelled exactly
            // this way to receive anything.
            var sessionPath = $"tenant::{session.TenantId}::";
            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();

            var groupPath = new []
            {
                sessionPath + "customer::" + customerId
            };

            hub.Clients.Groups(groupPath.ToList()).firmwareStatus(outOfDate);
            return TaskHelper.CompletedTask();
        }

        public Task Send(IPanelSession panelSession, HardwarePanel doorPanel, params INotification[] notifications)
        {
            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{panelSession.Tenant.Id}::";

            // Sending to both the partition group and the customer group lets a client that
            // watches either scope receive the event.
            var groupPath = new []
            {
                sessionPath + "partition::" + doorPanel.PartitionId,
                sessionPath + "customer::" + doorPanel.CustomerId
            };

            // Null entries are dropped before wrapping, so a call with only nulls or with no
            // notifications still sends an empty collection to the clients.
            hub.Clients.Groups(groupPath.ToList()).notification(notifications.Where(a => a != null).Select(a => new RealtimeNotification(a)));
            return TaskHelper.CompletedTask();
        }

        /// <summary>
        /// Does the same as the panel-session overload, but the tenant, customer and partition come
        /// from the arguments rather than from a panel session and door panel.
        /// </summary>
        public Task Send(ITenantConfig tenant, int customerId, int partitionId, params INotification[] notifications)
        {
            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{tenant.TenantId}::";

            var groupPath = new []
            {
                sessionPath + "partition::" + partitionId,
                sessionPath + "customer::" + customerId
            };

            hub.Clients.Groups(groupPath.ToList()).notification(notifications.Where(a => a != null).Select(a => new RealtimeNotification(a)));
            return TaskHelper.CompletedTask();
        }

        public Task Broadcast(IPanelSession session, INotification notification)
        {
            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{session.Tenant.Id}::";

            // The "All" group covers the whole tenant instead of one partition or customer.
            var groupPath = new []
            {
                sessionPath + "All"
            };

            // The single notification is wrapped in an array so clients get the same collection
            // shape that Send produces.
            hub.Clients.Groups(groupPath.ToList()).notification(new[] { new RealtimeNotification(notification) });
            return TaskHelper.CompletedTask();
        }

        public Task PanelConnected(IPanelSession panelSession, bool requiresFirmwareUpdate)
        {
            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{panelSession.Tenant.Id}::";

            var groupPath = new []
            {
                sessionPath + "partition::" + panelSession.PartitionId,
                sessionPath + "customer::" + panelSession.CustomerId
            };

            // The panel's MAC address tells clients which panel came online, and the flag tells
            // them whether that panel needs a firmware update.
            hub.Clients.Groups(groupPath.ToList()).connected(panelSession.MacAddress, requiresFirmwareUpdate);
            return TaskHelper.CompletedTask();
        }

        public Task PanelDisconnected(IPanelSession panelSession)
        {
            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{panelSession.Tenant.Id}::";

            var groupPath = new []
            {
                sessionPath + "partition::" + panelSession.PartitionId,
                sessionPath + "customer::" + panelSession.CustomerId
            };

            hub.Clients.Groups(groupPath.ToList()).disconnected(panelSession.MacAddress);
            return TaskHelper.CompletedTask();
        }

        public Task TableUpdateStatus(ITenantConfig panelSession, int customerId, int partitionId, string macAddress, string message, bool isError = false)
        {
            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{panelSession.Tenant.Id}::";

            var groupPath = new []
            {
                sessionPath + "partition::" + partitionId,
                sessionPath + "customer::" + customerId
            };

            // The MAC address is upper-cased before sending, so "00a0ff" reaches clients as
            // "00A0FF"; a null macAddress throws here before anything is sent.
            hub.Clients.Groups(groupPath.ToList()).tableUpdateStatus(macAddress.ToUpper(), message, isError);
            return TaskHelper.CompletedTask();
        }

        public Task UnmanagedDoorStatus(IPanelSession panelSession, int deviceId, DoorStatus doorStatus)
        {
            dynamic result = new ExpandoObject();
            result.statusType = RealtimeStatusDeviceType.Door.ToString();
            // The statusId joins the panel MAC, a device kind and the device id, for example
            // "AABBCC::UnmanagedDoor::5", so clients can tell it apart from a managed door with
            // the same id, which uses "::Door::".
            result.statusId = panelSession.MacAddress + "::UnmanagedDoor::" + deviceId;
            result.status = (int)doorStatus;

            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{panelSession.Tenant.Id}::";

            var groupPath = new[]
            {
                sessionPath + "partition::" + panelSession.PartitionId,
                sessionPath + "customer::" + panelSession.CustomerId
            };

            hub.Clients.Groups(groupPath.ToList()).status(result);
            return TaskHelper.CompletedTask();
        }

        public Task DoorStatus(IPanelSession panelSession, uint deviceId, DoorStatus? doorStatus, OverrideType? overrideType,
            DoorTimeZoneMode? timeZone, int? overrideTimeRemaining = null)
        {
            // Fields are added to the expando only when their argument has a value, so clients
            // receive partial updates and keep their current value for any field that is absent.
            dynamic result = new ExpandoObject();
            result.statusType = RealtimeStatusDeviceType.Door.ToString();
            result.statusId = panelSession.MacAddress + "::Door::" + deviceId;

            if (overrideTimeRemaining != null)
                result.overrideTimeRemaining = overrideTimeRemaining;

            if (doorStatus != null)
                result.status = (int)doorStatus.Value;

            // When there is no override type and no door status either, overridden is sent as 0.
            // When only a door status is supplied, overridden is left out. For example, a call
            // with doorStatus = null and overrideType = null sends status absent and overridden 0.
            if (overrideType != null)
                result.overridden = (int)overrideType.Value;
            else if (doorStatus == null)
                result.overridden = 0;

            if (timeZone != null)
                result.timeZone = (int)timeZone.Value;

            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{panelSession.Tenant.Id}::";

            var groupPath = new []
            {
                sessionPath + "partition::" + panelSession.PartitionId,
                sessionPath + "customer::" + panelSession.CustomerId
            };

            hub.Clients.Groups(groupPath.ToList()).status(result);
            return TaskHelper.CompletedTask();
        }

        public Task OutputStatus(IPanelSession panelSession, uint deviceId, OffOn? onOff, OffOn? enabled, OffOn? overridden, OffOn? overrideOnOff, OffOn? overrideInverted)
        {
            // Unlike DoorStatus, these nullable enum values are assigned without being cast to
            // int.
            dynamic result = new ExpandoObject();
            result.statusType = RealtimeStatusDeviceType.Output.ToString();
            result.statusId = panelSession.MacAddress + "::Output::" + deviceId;

            if (onOff != null)
                result.status = onOff;

            if (enabled != null)
                result.enabled = enabled;

            if (overridden != null)
                result.overridden = overridden;

            // When the output is overridden On, status is replaced by overrideOnOff. For example,
            // onOff = Off, overridden = On and overrideOnOff = On sends status On. If overridden
            // is Off or null, status stays onOff.
            if (overrideOnOff != null && overridden != null && overridden == OffOn.On)
                result.status = overrideOnOff;

            // inverted is reported only while the override is active (overridden is On).
            if (overrideInverted != null && overridden != null && overridden == OffOn.On)
                result.inverted = overrideInverted;


            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{panelSession.Tenant.Id}::";

            var groupPath = new []
            {
                sessionPath + "partition::" + panelSession.PartitionId,
                sessionPath + "customer::" + panelSession.CustomerId
            };

            hub.Clients.Groups(groupPath.ToList()).status(result);
            return TaskHelper.CompletedTask();
        }

        public Task FloorStatus(IPanelSession panelSession, uint deviceId, FloorStatus? floorStatus, FloorTimeZoneMode? timeZone)
        {
            dynamic result = new ExpandoObject();
            result.statusType = RealtimeStatusDeviceType.Floor.ToString();
            result.statusId = panelSession.MacAddress + "::Floor::" + deviceId;

            // The floor status is sent under the key "overridden", not "status", so client code
            // must read it from that key.
            if (floorStatus != null)
                result.overridden = floorStatus;

            if (timeZone != null)
                result.timeZone = timeZone;

            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{panelSession.Tenant.Id}::";

            var groupPath = new []
            {
                sessionPath + "partition::" + panelSession.PartitionId,
                sessionPath + "customer::" + panelSession.CustomerId
            };

            hub.Clients.Groups(groupPath.ToList()).status(result);
            return TaskHelper.CompletedTask();
        }

        public Task InputStatus(IPanelSession panelSession, uint deviceId, InputStatus? inputStatus, OffOn? overridden, OffOn? inputEnabled)
        {
            dynamic result = new ExpandoObject();
            result.statusType = RealtimeStatusDeviceType.Input.ToString();
            result.statusId = panelSession.MacAddress + "::Input::" + deviceId;

            // Each of the three input fields is included only when supplied; inputEnabled is sent
            // under the key "enabled".
            if (inputStatus != null)
                result.status = inputStatus;

            if (overridden != null)
                result.overridden = overridden;

            if (inputEnabled != null)
                result.enabled = inputEnabled;

            var hub = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var sessionPath = $"tenant::{panelSession.Tenant.Id}::";

            var groupPath = new []
            {
                sessionPath + "partition::" + panelSession.PartitionId,
                sessionPath + "customer::" + panelSession.CustomerId
            };

            hub.Clients.Groups(groupPath.ToList()).status(result);
            return TaskHelper.CompletedTask();
        }
    }
}
