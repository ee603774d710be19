/*
 * Builds two report queries as IQueryable, so nothing reaches the database until the caller
 * enumerates, pages or counts the result. The access-history query filters the customer's
 * notifications and then projects them in two stages: the first picks, for each kind of device,
 * the id from the first of the five actor slots whose type matches, and the second looks up a
 * display name for each of those ids. The panel-network query reads the panels that are not
 * deleted, in a fixed order, straight from their own columns and navigations.
 */
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService
    {
        /// <summary>
        /// Stored notifications of the session's customer in the given partitions (and of the given
        /// types, when a list is passed) as access history rows. The user, door, reader, elevator,
        /// floor, input, output and action plan are the notification's actors of those types; the
        /// panel is its HardwarePanel source.
        /// </summary>
        private IQueryable<AccessHistory> BuildAccessHistoryQuery(IAdminSession session, MainDatabaseContext db, List<int> partitionIds, List<int> notificationTypes)
        {
            // AsNoTracking reads the rows without change tracking. partitionIds.Contains becomes a
            // SQL IN list, so an empty list returns no rows at all.
            var query = db.Notifications.AsNoTracking().Where(a => a.CustomerId == session.CustomerId && partitionIds.Contains(a.PartitionId));
            // A null list means no type filter; an empty list, by contrast, matches nothing.
            if (notificationTypes != null)
            {
                query = query.Where(a => notificationTypes.Contains(a.NotificationIdentifierValue));
            }

            // Each id takes the first matching slot from Actor1 to Actor5; if Actor2Type is "Door"
            // and Actor4Type is "UnmanagedDoor", DoorId is Actor2Id. A kind with no matching slot
            // gets null. In the second Select, each name is a nested FirstOrDefault lookup, so a
            // null or unmatched id gives a null name and still keeps the row, like a left join.
            // UserName is the first and last names joined by one space. The input, output and
            // action plan ids are turned into strings inside the query.
            return query.Select(a => new
            {
                Notification = a,
                PanelId = a.SourceType == "HardwarePanel" ? a.SourceId : null,
                UserId = (a.Actor1Type == "User") ? a.Actor1Id
                    : (a.Actor2Type == "User") ? a.Actor2Id
                    : (a.Actor3Type == "User") ? a.Actor3Id
                    : (a.Actor4Type == "User") ? a.Actor4Id
                    : (a.Actor5Type == "User") ? a.Actor5Id
                    : null,
                DoorId = (a.Actor1Type == "Door" || a.Actor1Type == "UnmanagedDoor") ? a.Actor1Id
                    : (a.Actor2Type == "Door" || a.Actor2Type == "UnmanagedDoor") ? a.Actor2Id
                    : (a.Actor3Type == "Door" || a.Actor3Type == "UnmanagedDoor") ? a.Actor3Id
                    : (a.Actor4Type == "Door" || a.Actor4Type == "UnmanagedDoor") ? a.Actor4Id
                    : (a.Actor5Type == "Door" || a.Actor5Type == "UnmanagedDoor") ? a.Actor5Id
                    : null,
                ReaderId = (a.Actor1Type == "Reader") ? a.Actor1Id
                    : (a.Actor2Type == "Reader") ? a.Actor2Id
                    : (a.Actor3Type == "Reader") ? a.Actor3Id
                    : (a.Actor4Type == "Reader") ? a.Actor4Id
                    : (a.Actor5Type == "Reader") ? a.Actor5Id
                    : null,
                ElevatorId = (a.Actor1Type == "Elevator") ? a.Actor1Id
                    : (a.Actor2Type == "Elevator") ? a.Actor2Id
                    : (a.Actor3Type == "Elevator") ? a.Actor3Id
                    : (a.Actor4Type == "Elevator") ? a.Actor4Id
                    : (a.Actor5Type == "Elevator") ? a.Actor5Id
                    : null,
                FloorId = (a.Actor1Type == "Floor") ? a.Actor1Id
                    : (a.Actor2Type == "Floor") ? a.Actor2Id
                    : (a.Actor3Type == "Floor") ? a.Actor3Id
                    : (a.Actor4Type == "Floor") ? a.Actor4Id
                    : (a.Actor5Type == "Floor") ? a.Actor5Id
                    : null,
                InputId = (a.Actor1Type == "ODMInputConfiguration" || a.Actor1Type == "IOInputConfiguration") ? a.Actor1Id
                    : (a.Actor2Type == "ODMInputConfiguration" || a.Actor2Type == "IOInputConfiguration") ? a.Actor2Id
                    : (a.Actor3Type == "ODMInputConfiguration" || a.Actor3Type == "IOInputConfiguration") ? a.Actor3Id
                    : (a.Actor4Type == "ODMInputConfiguration" || a.Actor4Type == "IOInputConfiguration") ? a.Actor4Id
                    : (a.Actor5Type == "ODMInputConfiguration" || a.Actor5Type == "IOInputConfiguration") ? a.Actor5Id
                    : null,
                OutputId = (a.Actor1Type == "ODMRelayConfiguration" || a.Actor1Type == "IORelayConfiguration") ? a.Actor1Id
                    : (a.Actor2Type == "ODMRelayConfiguration" || a.Actor2Type == "IORelayConfiguration") ? a.Actor2Id
                    : (a.Actor3Type == "ODMRelayConfiguration" || a.Actor3Type == "IORelayConfiguration") ? a.Actor3Id
                    : (a.Actor4Type == "ODMRelayConfiguration" || a.Actor4Type == "IORelayConfiguration") ? a.Actor4Id
                    : (a.Actor5Type == "ODMRelayConfiguration" || a.Actor5Type == "IORelayConfiguration") ? a.Actor5Id
                    : null,
                ActionPlanId = (a.Actor1Type == "ActionPlan") ? a.Actor1Id
                    : (a.Actor2Type == "ActionPlan") ? a.Actor2Id
                    : (a.Actor3Type == "ActionPlan") ? a.Actor3Id
                    : (a.Actor4Type == "ActionPlan") ? a.Actor4Id
                    : (a.Actor5Type == "ActionPlan") ? a.Actor5Id
                    : null,
            }).Select(a => new AccessHistory
            {
                Id = a.Notification.Id,
                UtcTime = a.Notification.UtcTime,
                SiteName = a.Notification.SiteName,
                CameraAssociationTime = a.Notification.CameraAssociationTime,
                CameraAssociationDevice = a.Notification.CameraAssociationDevice,
                Message = a.Notification.Message,
                Title = a.Notification.Title,
                CustomerId = a.Notification.CustomerId,
                PartitionId = a.Notification.PartitionId,
                NotificiationIdentifier = a.Notification.NotificationIdentifierValue,
                UserId = a.UserId,
                UserName = db.Users.Where(b => b.Id == a.UserId).Select(b => b.FirstName + " " + b.LastName).FirstOrDefault(),
                DoorId = a.DoorId,
                Doorname = db.AllDoors.Where(b => b.Id == a.DoorId).Select(b => b.Name).FirstOrDefault(),
                ReaderId = a.ReaderId,
                ReaderName = db.Readers.Where(b => b.Id == a.ReaderId).Select(b => b.Name).FirstOrDefault(),
                ElevatorId = a.ElevatorId,
                Elevatorname = db.Elevators.Where(b => b.Id == a.ElevatorId).Select(b => b.Name).FirstOrDefault(),
                FloorId = a.FloorId,
                Floorname = db.Floors.Where(b => b.Id == a.FloorId).Select(b => b.Name).FirstOrDefault(),
                PanelId = a.PanelId,
                PanelName = db.Panels.Where(b => b.Id == a.PanelId).Select(b => b.Name).FirstOrDefault(),
                InputId = a.InputId.ToString(),
                InputName = db.InputConfigurationItems.Where(b => b.Id == a.InputId).Select(b => b.Name).FirstOrDefault(),
                OutputId = a.OutputId.ToString(),
                OutputName = db.RelayConfigurationItems.Where(b => b.Id == a.OutputId).Select(b => b.Name).FirstOrDefault(),
                ActionPlanId = a.ActionPlanId.ToString(),
                ActionPlanName = db.ActionPlans.Where(b => b.Id == a.ActionPlanId).Select(b => b.Name).FirstOrDefault()
            });
        }

        /// <summary>
        /// Network settings of the live panels in the given partitions.
        /// </summary>
        private IQueryable<PanelNetworkConfigurationItem> BuildPanelNetworkConfigurationQuery(MainDatabaseContext db, List<int> partitionIds)
        {
            // Panels with DeletedOn set are skipped. The rows are sorted by partition name, then
            // site name, then panel name before the projection, so these sorts run on the related
            // tables' names.
            return db.Panels
                .Where(a => a.DeletedOn == null && partitionIds.Contains(a.PartitionId))
                .OrderBy(a => a.Partition.Name).ThenBy(a => a.Site.Name).ThenBy(a => a.Name)
                .Select(a => new PanelNetworkConfigurationItem
                {
                    PanelId = a.Id,
                    PanelName = a.Name,
                    PanelModel = a.PanelModel.Name,
                    MacAddress = a.PanelMacAddress,
                    ConnectionModeVal = a.ConnectionModeVal,
                    IPAddress = a.PanelIPAddress,
                    SubnetMask = a.PanelSubnetMask,
                    Gateway = a.GatewayIPAddress,
                    DNSServer = a.DnsIPAddress,
                    PartitionId = a.PartitionId,
                    PartitionName = a.Partition.Name,
                    SiteId = a.SiteId,
                    SiteName = a.Site.Name
                });
        }
    }
}
