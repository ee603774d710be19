/*
 * Private helpers for the reports service that turn report requests into database queries and move
 * client-local report dates into UTC. BuildTimeZoneConfigurationQuery loads the time zone
 * schedules of one kind that the session may see, then fills in readable day and mode text in
 * memory. The CorrectParamaterDates overloads rewrite a request's dates in place from the zone
 * named in the request to UTC, and BuildAdminReportQuery calls one of them before it compares log
 * times. BuildDoorAcitivtyQuery limits access history to doors and partitions the session can
 * reach for door-activity reporting, and it leaves the request dates as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Newtonsoft.Json;
using ProtectorNet.Db;
using ServiceStack.Common.Web;
using ProtectorNet.WebServices;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.Common;
using ProtectorNet.Notifications;
using System.Web.UI;
using System.Transactions;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        #region Private Methods
        /// <summary>
        /// Returns one item per schedule of the requested kind, ordered by partition name and then
        /// schedule name. The schedule must not be soft-deleted, must pass the
        /// Reporting_Configuration partition check, and its PartitionId must be in validPartIds. An
        /// empty validPartIds list gives an empty result. Each item holds only the spans whose
        /// DeletedOn is null.
        /// </summary>
        private static List<TimeZoneConfigurationItem> BuildTimeZoneConfigurationQuery(TimeZoneType tzType, IAdminSession session, MainDatabaseContext db, List<int> validPartIds)
        {
            // The six cases share one shape and differ in the table, the mode enum, and whether
            // spans carry a weekday. Door, Floor and User schedules are weekly, so their spans are
            // sorted by day and then start time. The three holiday kinds sort by start time only
            // and never set DayOfWeekRaw or DayOfWeek.
            switch (tzType)
            {
                case TimeZoneType.Door:
                    // ToList materializes the projection here, so the enum conversions in the loop
                    // below work on plain numbers that are already in memory.
                    var doorQueryable = db.DoorTimeZones.IncludeProperties("TimeSpans")
                        .FilterSoftDeleted()
                        .FilterByPartitionAccess(session, Permissions.Reporting_Configuration)
                        .Where(a => validPartIds.Contains(a.PartitionId))
                        .OrderBy(a => a.Partition.Name)
                        .ThenBy(a => a.Name)
                        .Select(b => new TimeZoneConfigurationItem()
                        {
                            PartitionName = b.Partition.Name,
                            PartitionId = b.PartitionId,
                            Name = b.Name,
                            TimeSpans = b.TimeSpans.Where(a =>
                                a.DeletedOn == null
                            ).OrderBy(a => a.DayOfWeekVal)
                            .ThenBy(a => a.StartTime)
                            .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                            {
                                StartTime = c.StartTime,
                                EndTime = c.StopTime,
                                ModeRaw = c.TimeSpanStateVal,
                                DayOfWeekRaw = (int)c.DayOfWeekVal
                            }).ToList()
                        }).ToList();
                    
                    // Adds the readable fields after loading. The raw weekday is cast straight to
                    // System.DayOfWeek, so 0 becomes Sunday and 1 becomes Monday. A stored mode
                    // with no matching DoorTimeZoneMode member prints as its number, for example
                    // "99".
                    foreach (var result in doorQueryable)
                    {
                        foreach (var val in result.TimeSpans)
                        {
                            val.DayOfWeek = (DayOfWeek)val.DayOfWeekRaw;
                            val.Mode = ((DoorTimeZoneMode)val.ModeRaw).ToString();
                        }
                    }
                    return doorQueryable;
                // Holiday spans have no weekday, so only Mode is filled in below. They still use
                // the door mode enum.
                case TimeZoneType.DoorHoliday:
                    var DoorHolidayQueryable = db.HolidayDoorGroupTimeZones.IncludeProperties("TimeSpans")
                        .FilterSoftDeleted()
                        .FilterByPartitionAccess(session, Permissions.Reporting_Configuration)
                        .Where(a => validPartIds.Contains(a.PartitionId))
                        .OrderBy(a => a.Partition.Name)
                        .ThenBy(a => a.Name)
                       .Select(b => new TimeZoneConfigurationItem()
                       {
                           PartitionName = b.Partition.Name,
                           PartitionId = b.PartitionId,
                           Name = b.Name,
                           TimeSpans = b.TimeSpans.Where(a =>
                               a.DeletedOn == null
                           ).OrderBy(a => a.StartTime)
                           .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                           {
                               StartTime = c.StartTime,
                               EndTime = c.StopTime,
                               ModeRaw = c.TimeSpanStateVal
                           }).ToList()
                       }).ToList();

                    foreach (var result in DoorHolidayQueryable)
                    {
                        foreach (var val in result.TimeSpans)
                        {
                            val.Mode = ((DoorTimeZoneMode)val.ModeRaw).ToString();
                        }
                    }
                    return DoorHolidayQueryable;
                // Floor schedules have the same weekly shape as doors, but their modes are named
                // through FloorTimeZoneMode.
                case TimeZoneType.Floor:
                    var floorQueryable = db.FloorTimeZones.IncludeProperties("TimeSpans")
                        .FilterSoftDeleted()
                        .FilterByPartitionAccess(session, Permissions.Reporting_Configuration)
                        .Where(a => validPartIds.Contains(a.PartitionId))
                        .OrderBy(a => a.Partition.Name)
                        .ThenBy(a => a.Name)
                       .Select(b => new TimeZoneConfigurationItem()
                       {
                           PartitionName = b.Partition.Name,
                           PartitionId = b.PartitionId,
                           Name = b.Name,
                           TimeSpans = b.TimeSpans.Where(a =>
                               a.DeletedOn == null
                           ).OrderBy(a => a.DayOfWeekVal)
                           .ThenBy(a => a.StartTime)
                           .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                           {
                               StartTime = c.StartTime,
                               EndTime = c.StopTime,
                               ModeRaw = c.TimeSpanStateVal,
                               DayOfWeekRaw = (int)c.DayOfWeekVal
                           }).ToList()
                       }).ToList();

                    // Same in-memory step as for doors, except that the mode text comes from
                    // FloorTimeZoneMode.
                    foreach (var result in floorQueryable)
                    {
                        foreach (var val in result.TimeSpans)
                        {
                            val.DayOfWeek = (DayOfWeek)val.DayOfWeekRaw;
                            val.Mode = ((FloorTimeZoneMode)val.ModeRaw).ToString();
                        }
                    }
                    return floorQueryable;
                // Floor holiday spans are ordered by start time only and get no weekday.
                case TimeZoneType.FloorHoliday:
                    var floorHolidayQueryable = db.HolidayFloorGroupTimeZones.IncludeProperties("TimeSpans")
                        .FilterSoftDeleted()
                        .FilterByPartitionAccess(session, Permissions.Reporting_Configuration)
                        .Where(a => validPartIds.Contains(a.PartitionId))
                        .OrderBy(a => a.Partition.Name)
                        .ThenBy(a => a.Name)
                        .Select(b => new TimeZoneConfigurationItem()
                        {
                            PartitionName = b.Partition.Name,
                            PartitionId = b.PartitionId,
                            Name = b.Name,
                            TimeSpans = b.TimeSpans.Where(a =>
                                a.DeletedOn == null
                            ).OrderBy(a => a.StartTime)
                            .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                            {
                                StartTime = c.StartTime,
                                EndTime = c.StopTime,
                                ModeRaw = c.TimeSpanStateVal
                            }).ToList()
                        }).ToList();

                    foreach (var result in floorHolidayQueryable)
                    {
                        foreach (var val in result.TimeSpans)
                        {
                            val.Mode = ((FloorTimeZoneMode)val.ModeRaw).ToString();
                        }
                    }
                    return floorHolidayQueryable;
                // User schedules are weekly like doors and floors, and their modes are named
                // through UserTimeZoneMode.
                case TimeZoneType.User:
                    var userQueryable = db.UserTimeZones.IncludeProperties("TimeSpans")
                       .FilterSoftDeleted()
                       .FilterByPartitionAccess(session, Permissions.Reporting_Configuration)
                       .Where(a => validPartIds.Contains(a.PartitionId))
                       .OrderBy(a => a.Partition.Name)
                       .ThenBy(a => a.Name)
                       .Select(b => new TimeZoneConfigurationItem()
                       {
                           PartitionName = b.Partition.Name,
                           PartitionId = b.PartitionId,
                           Name = b.Name,
                           TimeSpans = b.TimeSpans.Where(a =>
                               a.DeletedOn == null
                           ).OrderBy(a => a.DayOfWeekVal)
                            .ThenBy(a => a.StartTime)
                           .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                           {
                               StartTime = c.StartTime,
                               EndTime = c.StopTime,
                               ModeRaw = c.TimeSpanStateVal,
                               DayOfWeekRaw = (int)c.DayOfWeekVal
                           }).ToList()
                       }).ToList();

                    foreach (var result in userQueryable)
                    {
                        foreach (var val in result.TimeSpans)
                        {
                            val.DayOfWeek = (DayOfWeek)val.DayOfWeekRaw;
                            val.Mode = ((UserTimeZoneMode)val.ModeRaw).ToString();
                        }
                    }
                    return userQueryable;
                // User holiday spans are ordered by start time only, and their modes use
                // UserTimeZoneMode.
                case TimeZoneType.UserHoliday:
                    var userHolidayQueryable = db.HolidayUserGroupTimeZones.IncludeProperties("TimeSpans")
                       .FilterSoftDeleted()
                       .FilterByPartitionAccess(session, Permissions.Reporting_Configuration)
                       .Where(a => validPartIds.Contains(a.PartitionId))
                       .OrderBy(a => a.Partition.Name)
                       .ThenBy(a => a.Name)
                       .Select(b => new TimeZoneConfigurationItem()
                       {
                           PartitionName = b.Partition.Name,
                           PartitionId = b.PartitionId,
                           Name = b.Name,
                           TimeSpans = b.TimeSpans.Where(a =>
                               a.DeletedOn == null
                           ).OrderBy(a => a.StartTime)
                           .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                           {
                               StartTime = c.StartTime,
                               EndTime = c.StopTime,
                               ModeRaw = c.TimeSpanStateVal
                           }).ToList()
                       }).ToList();

                    foreach (var result in userHolidayQueryable)
                    {
                        foreach (var val in result.TimeSpans)
                        {
                            val.Mode = ((UserTimeZoneMode)val.ModeRaw).ToString();
                        }
                    }
                    return userHolidayQueryable;
                default:
                    // Any TimeZoneType value without its own case ends up here instead of
                    // returning an empty list.
                    throw new InvalidOperationException("Invalid Time Zone Type Specified");
            }
        }
        /// <summary>
        /// Treats the input as local wall time in tzInfo and subtracts the UTC offset in effect at
        /// that moment. With an offset of -5 hours, 10:00 becomes 15:00.
        /// </summary>
        private static DateTime ConvertFakeUTCToRealUTCTime(DateTime date, TimeZoneInfo tzInfo)
        {
            // Writes the daylight-saving flag to the console. The returned value does not depend
            // on it.
            Console.Write(tzInfo.IsDaylightSavingTime(date));
            return date.AddSeconds(tzInfo.GetUtcOffset(date).TotalSeconds * -1);
        }
        /// <summary>
        /// correct the start date to account for daylight savings
        /// to the UTC time. Desired result is that the logic will be inherently
        /// aware of the client system's time and the dates will be applicable relative
        /// to the client's start/stop times
        /// </summary>
        private static void CorrectParamaterDates(MusterReport reportSettings)
        {
            // A null lookup result is turned into an InvalidOperationException that names the
            // requested zone.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(reportSettings.TimeZone);
            if (tzInfo == null)
            {
                throw new InvalidOperationException(String.Format("Timezone {0} is invalid", reportSettings.TimeZone));
            }
            // Rebuilds StartDate from its parts at the zone's standard (base) offset, which drops
            // milliseconds. StartDate must have a value, because .Value throws when it is null.
            var date = new DateTimeOffset(reportSettings.StartDate.Value.Year, reportSettings.StartDate.Value.Month, reportSettings.StartDate.Value.Day, reportSettings.StartDate.Value.Hour, reportSettings.StartDate.Value.Minute, reportSettings.StartDate.Value.Second, tzInfo.BaseUtcOffset);

            // The base offset is wrong by one hour when daylight saving is in effect, so an hour
            // is subtracted. In a zone with a standard offset of -5 and a daylight offset of -4, a
            // summer 08:00 gives 13:00 from the base offset and 12:00 after the correction. That
            // matches 08:00 at -4.
            if (tzInfo.IsDaylightSavingTime(date))
            {
                reportSettings.StartDate = date.UtcDateTime.AddHours(-1);
            }
            else
            {
                reportSettings.StartDate = date.UtcDateTime;
            }
        }
        /// <summary>
        /// Applies the same conversion as the muster overload to both StartDate and StopDate. Each
        /// date is checked for daylight saving on its own, so a range that crosses a transition
        /// gets different corrections at each end. The request is changed in place, so running it
        /// twice on the same request would shift the dates again.
        /// </summary>
        private static void CorrectParamaterDates(DateRangeReport reportSettings)
        {
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(reportSettings.TimeZone);
            if (tzInfo == null)
            {
                throw new InvalidOperationException(String.Format("Timezone {0} is invalid", reportSettings.TimeZone));
            }
            // StartDate and StopDate must both have values. Each is rebuilt at the standard offset
            // with whole seconds only.
            var startDate = new DateTimeOffset(reportSettings.StartDate.Value.Year, reportSettings.StartDate.Value.Month, reportSettings.StartDate.Value.Day, reportSettings.StartDate.Value.Hour, reportSettings.StartDate.Value.Minute, reportSettings.StartDate.Value.Second, tzInfo.BaseUtcOffset);
            var stopDate = new DateTimeOffset(reportSettings.StopDate.Value.Year, reportSettings.StopDate.Value.Month, reportSettings.StopDate.Value.Day, reportSettings.StopDate.Value.Hour, reportSettings.StopDate.Value.Minute, reportSettings.StopDate.Value.Second, tzInfo.BaseUtcOffset);

            // Corrects the start date with a fixed one-hour step when daylight saving applies at
            // that instant.
            if (tzInfo.IsDaylightSavingTime(startDate))
            {
                reportSettings.StartDate = startDate.UtcDateTime.AddHours(-1);
            }
            else
            {
                reportSettings.StartDate = startDate.UtcDateTime;
            }
            // The stop date is tested on its own, because it may fall on the other side of a
            // daylight-saving change from the start.
            if (tzInfo.IsDaylightSavingTime(stopDate))
            {
                reportSettings.StopDate = stopDate.UtcDateTime.AddHours(-1);
            }
            else
            {
                reportSettings.StopDate = stopDate.UtcDateTime;
            }
        }
        /// <summary>
        /// Builds an unexecuted query over the administrative log for the session's customer. It
        /// keeps entries whose ChangedOn lies in the request range, with both ends included.
        /// </summary>
        private IQueryable<Db.AdministrativeLogEntry> BuildAdminReportQuery(AdministrativeReport request, IAdminSession session, MainDatabaseContext db)
        {
            // Must run before the query is executed, because the Where below reads
            // request.StartDate and StopDate through the captured request object. Those values
            // have to be in UTC by then.
            CorrectParamaterDates(request);
            // BindCustomer restricts the log to the session's customer before the date filter is
            // applied.
            var query = db.AdministrativeLog.BindCustomer(session.CustomerId)
                .Where(a => a.ChangedOn >= request.StartDate && a.ChangedOn <= request.StopDate);
            //filtering by administrator id names if list is defined
            if (request.SelectedAdministrators != null && request.SelectedAdministrators.Count > 0)
            {
                // Copies the selection to a list so the query tests membership against a fixed
                // set. A null or empty selection leaves every administrator in.
                var queryableAdmins = request.SelectedAdministrators.ToList();
                query = query.Where(a => queryableAdmins.Contains(a.AdministratorId));
            }
            return query;
        }
        /// <summary>
        /// Returns an unexecuted access-history query limited to the doors and partitions this
        /// session may use for door-activity reports. The date range is compared directly against
        /// UtcTime.
        /// </summary>
        private IQueryable<AccessHistory> BuildDoorAcitivtyQuery(DoorActivityReport request, IAdminSession session, MainDatabaseContext db)
        {
            //build the query based on access history
            //get the available door ids
            var availableDoorIds = db.Sites
                .FilterByPartitionAccess(session, Permissions.Reporting_DoorActivity)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels).FilterSoftDeleted()
                .SelectMany(a => a.Doors).FilterSoftDeleted()
                .Select(a => a.Id).ToList();
            
            // Partition ids with door-activity reporting access are passed to
            // BuildAccessHistoryQuery to limit the history rows.
            var availablePartitionIds = db.Partitions
                .FilterPartitionByAccess(session, Permissions.Reporting_DoorActivity)
                .Select(a => a.Id).ToList();
            
            // Notification types are passed as their int values, or as null when none are
            // selected. Rows without a real door (DoorId null or 0) are dropped, and the date
            // range includes both ends.
            var query = BuildAccessHistoryQuery(session, db, availablePartitionIds, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? (request.NotificationTypes.Select(b => (int)b).ToList()) : null)
                .Where(a => a.DoorId != null && a.DoorId != 0 && a.UtcTime >= request.StartDate && a.UtcTime <= request.StopDate);
            // A non-empty door selection is first intersected with the accessible doors, so a
            // requested id the session cannot reach is dropped. Selecting only such ids gives an
            // empty result.
            if (request.SelectedDoors != null && request.SelectedDoors.Count > 0)
            {
                // This intersection runs in memory over the two lists before it becomes a filter
                // in the query.
                var queryableDoors = availableDoorIds.Where(a => request.SelectedDoors.Contains(a)).ToList();
                query = query.Where(a => queryableDoors.Contains(a.DoorId.Value));
            }
            else
            {
                // With no selection, the filter is every door the session can reach. If the
                // session can reach no doors, nothing matches.
                var queryableDoors = availableDoorIds;
                query = query.Where(a => queryableDoors.Contains(a.DoorId.Value));
            }
            return query;
        }

        #endregion
    }
}
