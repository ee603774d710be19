/*
 * Builds the data for two reports: a query of input activity history drawn from notifications, and
 * the configuration of access groups per partition with their floors, readers and doors. The
 * history query keeps notifications of the wanted types within the request's date window, joins
 * each one to its hardware panel when it has one, and keeps only inputs the session may report on.
 * The configuration method loads partitions, their groups, floors and readers in name order, then
 * fills in door details for each reader by matching loaded doors in memory.
 */
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ServiceStack.OrmLite;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        private IQueryable<AccessHistory> BuildInputHistoryQuery(InputActivityReport request, IAdminSession session, MainDatabaseContext db, 
            List<int> notificationTypes = null)
        {
            // With no types passed, every entry of inputNotificationTypes is used, cast to its
            // integer value.
            if (notificationTypes == null)
            {
                notificationTypes = inputNotificationTypes.Select(a => (int)a).ToList();
            }

            // Collects the ids of input items on sites the session can reach with the Reporting_IO
            // permission, skipping soft-deleted sites and panels; the list is materialized so it
            // can be used in Contains below.
            List<int> validInputIds = db.Sites.FilterByPartitionAccess(session, Permissions.Reporting_IO)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels).FilterSoftDeleted()
                .SelectMany(a => a.InputConfigurationItems)
                .Select(a => a.Id)
                .ToList();


            var notifications = db.Notifications.BindCustomer(session.CustomerId);

            // The second from with DefaultIfEmpty acts as a left join, so notifications whose
            // source is not a HardwarePanel are kept with no panel matched.
            var query = from n in notifications
                            from p in db.Panels.OfType<HardwarePanel>().Where(x => x.Id == n.SourceId && n.SourceType == "HardwarePanel").DefaultIfEmpty()
                            where notificationTypes.Contains(n.NotificationIdentifierValue) && n.UtcTime >= request.StartDate && n.UtcTime <= request.StopDate
                            select new AccessHistory
                            {
                                Id = n.Id,
                                CustomerId = n.CustomerId,
                                NotificiationIdentifier = n.NotificationIdentifierValue,
                                EventDescription = "",
                                UtcTime = n.UtcTime,
                                LocalTime = n.LocalTime,
                                Title = n.Title,
                                Message = n.Message,
                                InputName = n.Data2,
                                InputId = n.Data3,
                                PanelId = n.SourceId,
                                PanelName = p.Name,
                                SiteName = p.Site.Name
                            };
            // Selected inputs not among the valid ids are dropped; for example, valid {4, 7} and
            // selected {7, 9} give only "7".
            if (request.SelectedInputs != null && request.SelectedInputs.Count > 0)
            {
                List<string> queryableInputs = validInputIds.Where(a => request.SelectedInputs.Contains(a)).Select(a => a.ToString()).ToList();
                query = query.Where(a => queryableInputs.Contains(a.InputId));
            }
            else  //return everything
            {
                List<string> queryableInputs = validInputIds.Select(a => a.ToString()).ToList();
                query = query.Where(a => queryableInputs.Contains(a.InputId));
            }
            // The query is returned unexecuted, so callers can still add filters or paging.
            return query;
        }

        private static List<APGDeviceConfigurationItem> BuildAPGDeviceConfigurationQuery(
            MainDatabaseContext db,
            List<int> validPartIds)
        {
            // Doors that are not soft-deleted and whose parent panel is in an allowed partition
            // are loaded once, to be matched to readers below.
            List<Door> invalidatedvLists = db.Doors.FilterSoftDeleted()
                .Where(a => validPartIds.Contains(a.ParentPanel.PartitionId)).ToList();

            
            // Leaves out deleted groups, readers, floors and floors of deleted elevators, and
            // sorts by partition, then group, then elevator and floor or reader name.
            var query = db.Partitions
                .FilterSoftDeleted()
                .Where(a => validPartIds.Contains(a.Id))
                .Select(a => new APGDeviceConfigurationItem()
                {
                    PartitionId = a.Id,
                    PartitionName = a.Name,
                    AccessGroups = a.AccessGroups.Where(b => b.DeletedOn == null).Select(b => new APGDeviceConfigurationItem.APGInfo()
                    {
                        Id = b.Id,
                        Name = b.Name,
                        Floors = b.FloorsAssigned.Where(c => c.Floor.DeletedOn == null && c.Floor.Parent.DeletedOn == null).Select(c => new APGDeviceConfigurationItem.FloorInfo()
                        {
                            ElevatorId = c.Floor.Parent.Id,
                            ElevatorName = c.Floor.Parent.Name,
                            FloorId = c.Floor.Id,
                            FloorName = c.Floor.Name,
                            TimeZoneId = c.UserTimeZone.Id,
                            TimeZoneName = c.UserTimeZone.Name
                        }).OrderBy(c => c.ElevatorName).ThenBy(c => c.FloorName).ToList(),
                        Readers = b.ReadersAssigned.Where(c => c.Reader.DeletedOn == null).Select(c => new APGDeviceConfigurationItem.ReaderInfo()
                        {
                            ReaderId = c.Reader.Id,
                            ReaderName = c.Reader.Name,
                            TimeZoneId = c.UserTimeZone.Id,
                            TimeZoneName = c.UserTimeZone.Name
                        }).OrderBy(c => c.ReaderName).ToList()
                    }).OrderBy(b => b.Name).ToList()
                }).OrderBy(a => a.PartitionName).ToList();



            // Fills in door details on the reader objects inside the returned list.
            foreach (var a in query)
            {
                foreach (var b in a.AccessGroups)
                {
                    foreach (APGDeviceConfigurationItem.ReaderInfo reader in b.Readers)
                    {
                        // Find matching door for this reader, if any. If found, update reader with the doorid and name
                        Door matchDoor = invalidatedvLists.Where(door => door.InsideReaderId == reader.ReaderId || door.OutsideReaderId == reader.ReaderId).FirstOrDefault();
                        // When several doors use the same reader, the first one found is used;
                        // readers with no door keep their door fields unset.
                        if (matchDoor != null)
                        {
                            reader.DoorId = matchDoor.Id;
                            reader.DoorName = matchDoor.Name;
                        }
                    }
                }

            }

            return query;
        }


    }
}
