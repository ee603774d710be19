/*
 * Builds the data behind the floor activity, user activity, muster, notification and input/output
 * configuration reports. The activity builders first load, as in-memory id lists, the floors or
 * users and the partitions the admin may report on. They then narrow BuildAccessHistoryQuery by
 * those lists and the date range, and return the query before it has run. The muster and
 * configuration builders fill SQL templates through string.Format with comma-joined ids. The
 * configuration ones then turn stored numeric codes into enum names, picking the enum set by each
 * row's PanelType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ServiceStack.Common;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.OrmLite;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {

        private IQueryable<AccessHistory> BuildFloorAcitivtyQuery(FloorActivityReport request, IAdminSession session, MainDatabaseContext db, List<int> notificationTypes = null)
        {
            // A caller that gives no types gets the elevator notification types.
            if (notificationTypes == null)
            {
                notificationTypes = elevatorNotificationTypes.Select(a => (int)a).ToList();
            }

            // Loaded now as a list of ids: floors of non-deleted elevators on non-deleted elevator
            // panels at non-deleted sites the session may report floor activity on. The list then
            // acts as an IN filter below.
            var queryableFloors = db.Sites
                .FilterByPartitionAccess(session, Permissions.Reporting_FloorActivity)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .OfType<ElevatorPanel>()
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .SelectMany(a => a.Floors)
                .IncludeProperties("Reader")
                .Select(a => a.Id)
                .ToList();

            // any access to the area - for the filter
            List<int> outputAreasList = db.Partitions.FilterPartitionByAccess(session, Permissions.Reporting_FloorActivity)
                                        .Select(a => a.Id)
                                        .ToList();

            // Rows without a floor, null or 0, are dropped, and both ends of the date range are
            // inclusive.
            IQueryable<AccessHistory> query = BuildAccessHistoryQuery(session, db, outputAreasList, notificationTypes)
                .Where(a => a.FloorId != null && a.FloorId != 0 && a.UtcTime >= request.StartDate && a.UtcTime <= request.StopDate);
            // Selected floors are intersected with the permitted ones, so a floor the admin may
            // not see is dropped. Example: SelectedFloors {4, 9} with permitted {4, 5} keeps only
            // floor 4; if none survive, the empty list matches no row.
            if (request.SelectedFloors != null && request.SelectedFloors.Count > 0)
            {
                var queryableSelectedFloors = queryableFloors.Where(a => request.SelectedFloors.Contains(a)).ToList();
                query = query.Where(a => queryableSelectedFloors.Contains(a.FloorId.Value));
            }
            else
            {
                var queryableFloorsNEW = queryableFloors;
                query = query.Where(a => queryableFloorsNEW.Contains(a.FloorId.Value));
            }

            return query;
        }

        private IQueryable<MusterReportDetailedResponse.MusterReportEntry> BuildMusterQuery(MusterReport request, IAdminSession session, MainDatabaseContext db, List<int> areaIds)
        {
            // Dirty reads are allowed here, so the muster query does not wait on rows that other
            // transactions have locked.
            TransactionScope tran = new TransactionScope(
                    TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted
                    });

            using (tran)
            {
                // TryParse leaves 0 when FieldName is not an integer. That 0 goes into the SQL and
                // also turns the custom field filter off below.
                int customFieldId = 0;
                int.TryParse(request.CustomField.FieldName, out customFieldId);

                // The start date is written in a fixed sortable form with milliseconds, and the
                // area ids as a comma list such as 1,4,7. AsQueryable over the raw SQL result
                // gives an in-memory query, so the filters below run as ordinary C# over the
                // returned rows, which is why DateTime.Parse and IsDate can appear in them.
                IQueryable<MusterReportDetailedResponse.MusterReportEntry> query =
                    db.Database.SqlQuery<MusterReportDetailedResponse.MusterReportEntry>(string.Format(SQL.vMusterReport, request.StartDate.Value.ToString("yyyy-MM-ddTHH:mm:ss.fff"), string.Join(",", areaIds), customFieldId))
                        .AsQueryable<MusterReportDetailedResponse.MusterReportEntry>();

                if (customFieldId > 0)
                {
                    DateTime startDate;
                    DateTime endDate;
                    var fieldValue = request.CustomField.FieldValue;

                    switch (request.CustomField.Operator)
                    {
                        // Contains, StartsWith and EndsWith are skipped on an empty value, which
                        // would match every non-null value.
                        case CustomFieldOperator.Contains:
                            if (!string.IsNullOrEmpty(fieldValue))
                            {
                                query = query.Where(e => e.CustomFieldValue != null && e.CustomFieldValue.Contains(fieldValue));
                            }
                            break;
                        case CustomFieldOperator.StartsWith:
                            if (!string.IsNullOrEmpty(fieldValue))
                            {
                                query = query.Where(e => e.CustomFieldValue != null && e.CustomFieldValue.StartsWith(fieldValue));
                            }
                            break;
                        case CustomFieldOperator.EndsWith:
                            if (!string.IsNullOrEmpty(fieldValue))
                            {
                                query = query.Where(e => e.CustomFieldValue != null && e.CustomFieldValue.EndsWith(fieldValue));
                            }
                            break;
                        case CustomFieldOperator.Equals:
                            // Equals applies even to a null or empty value; a null value matches
                            // no row, since rows with a null field are excluded.
                            query = query.Where(e => e.CustomFieldValue != null && e.CustomFieldValue == fieldValue);
                            break;
                        case CustomFieldOperator.EqualsDate:
                            if (DateTime.TryParse(fieldValue, out startDate))
                            {
                                // IsDate runs first so DateTime.Parse never meets text it cannot
                                // read; such rows are left out. The date operators compare the
                                // row's date part, the Time ones the full date and time.
                                query = query.Where(e => e.CustomFieldValue != null && IsDate(e.CustomFieldValue) && DateTime.Parse(e.CustomFieldValue).Date.CompareTo(startDate) == 0);
                            }
                            break;
                        case CustomFieldOperator.EqualsTime:
                            if (DateTime.TryParse(fieldValue, out startDate))
                            {
                                query = query.Where(e => e.CustomFieldValue != null && IsDate(e.CustomFieldValue) && DateTime.Parse(e.CustomFieldValue).CompareTo(startDate) == 0);
                            }
                            break;
                        case CustomFieldOperator.StartsOn:
                            if (!string.IsNullOrEmpty(fieldValue) && DateTime.TryParse(fieldValue, out startDate))
                            {
                                query = query.Where(e => e.CustomFieldValue != null && IsDate(e.CustomFieldValue) && DateTime.Parse(e.CustomFieldValue).Date.CompareTo(startDate) >= 0);
                            }
                            break;
                        case CustomFieldOperator.StartsOnTime:
                            if (!string.IsNullOrEmpty(fieldValue) && DateTime.TryParse(fieldValue, out startDate))
                            {
                                query = query.Where(e => e.CustomFieldValue != null && IsDate(e.CustomFieldValue) && DateTime.Parse(e.CustomFieldValue).CompareTo(startDate) >= 0);
                            }
                            break;
                        case CustomFieldOperator.EndsOn:
                            if (!string.IsNullOrEmpty(fieldValue) && DateTime.TryParse(fieldValue, out endDate))
                            {
                                query = query.Where(e => e.CustomFieldValue != null && IsDate(e.CustomFieldValue) && DateTime.Parse(e.CustomFieldValue).Date.CompareTo(endDate) <= 0);
                            }
                            break;
                        case CustomFieldOperator.EndsOnTime:
                            if (!string.IsNullOrEmpty(fieldValue) && DateTime.TryParse(fieldValue, out endDate))
                            {
                                query = query.Where(e => e.CustomFieldValue != null && IsDate(e.CustomFieldValue) && DateTime.Parse(e.CustomFieldValue).CompareTo(endDate) <= 0);
                            }
                            break;
                        case CustomFieldOperator.Between:
                            // Both ends are inclusive. If either value is empty or does not parse,
                            // no range filter is added.
                            if (!string.IsNullOrEmpty(fieldValue) && !string.IsNullOrEmpty(request.CustomField.FieldValue2) && DateTime.TryParse(fieldValue, out startDate) && DateTime.TryParse(request.CustomField.FieldValue2, out endDate))
                            {
                                query = query.Where(e => e.CustomFieldValue != null && IsDate(e.CustomFieldValue) && DateTime.Parse(e.CustomFieldValue).Date.CompareTo(startDate) >= 0 && DateTime.Parse(e.CustomFieldValue).Date.CompareTo(endDate) <= 0);
                            }
                            break;
                        case CustomFieldOperator.BetweenTime:
                            if (!string.IsNullOrEmpty(fieldValue) && !string.IsNullOrEmpty(request.CustomField.FieldValue2) && DateTime.TryParse(fieldValue, out startDate) && DateTime.TryParse(request.CustomField.FieldValue2, out endDate))
                            {
                                query = query.Where(e => e.CustomFieldValue != null && IsDate(e.CustomFieldValue) && DateTime.Parse(e.CustomFieldValue).CompareTo(startDate) >= 0 && DateTime.Parse(e.CustomFieldValue).CompareTo(endDate) <= 0);
                            }
                            break;
                    }
                }

                // Complete must come before the using block disposes the scope, or disposal rolls
                // it back.
                tran.Complete();

                return query;
            }
        }

        /// <summary>
        /// Parses with the current culture, as DateTime.Parse does in the muster filters, so a
        /// value that passes here also parses there.
        /// </summary>
        private static bool IsDate(string value)
        {
            DateTime parsed;
            return DateTime.TryParse(value, out parsed);
        }

        private IQueryable<ProtectorNet.Db.DBNotification> BuildNotificationQuery(NotificationReport request, IAdminSession session, MainDatabaseContext db)
        {
            // Read without change tracking and limited to the session's customer.
            var query = db.Notifications.AsNoTracking().BindCustomer(session.CustomerId).AsQueryable();

            // Ordering is set first, and the filters added after it keep that order.
            query = HandleOrderBy(query, request.OrderBy);

            // An absent or empty type list leaves every notification type in.
            if (request.NotificationTypes != null && request.NotificationTypes.Count > 0)
            {
                var types = request.NotificationTypes.Select(a => (int)a).ToList();
                query = query.Where(a => types.Contains(a.NotificationIdentifierValue));
            }

            // This filter always applies, so an empty Partitions list yields no notifications.
            query = query.Where(a => request.Partitions.Contains(a.PartitionId));

            return query;
        }

        private IQueryable<AccessHistory> BuildUserAcitivtyQuery(UserActivityReport request, IAdminSession session, MainDatabaseContext db)
        {
            // The permission is compared by its name text against AvailablePermissionId.
            string perm = Permissions.Reporting_UserActivity.ToString();
            // Users of the customer's live partitions: all of them for a system admin, otherwise
            // only where this admin holds the user activity permission. A user in two partitions
            // appears twice, which the Contains filters ignore.
            var queryableUsers = db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()    
                .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                .SelectMany(a => a.Users)
                .Select(a => a.Id).ToList();

            // any access to the area - for the filter
            var outputAreasList = db.Partitions.FilterPartitionByAccess(session, Permissions.Reporting_UserActivity)
                        .Select(a => a.Id)
                        .ToList();

            // An empty type list is passed as null, not as an empty list. Rows without a user,
            // null or 0, are dropped, and the date range is inclusive at both ends.
            IQueryable<AccessHistory> query = BuildAccessHistoryQuery(session, db, outputAreasList, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(b => (int)b).ToList() : null).Where(a => a.UserId != null && a.UserId != 0 && a.UtcTime >= request.StartDate && a.UtcTime <= request.StopDate);
            // As with floors, the selection is intersected with the permitted users, and an empty
            // result matches nothing.
            if (request.SelectedUsers != null && request.SelectedUsers.Count > 0)
            {
                var queryableUsersNEW = queryableUsers.Where(a => request.SelectedUsers.Contains(a)).ToList();
                query = query.Where(a => queryableUsersNEW.Contains(a.UserId.Value));
            }
            else
            {
                var queryableUsersNEW = queryableUsers;
                query = query.Where(a => queryableUsersNEW.Contains(a.UserId.Value));
            }

            return query;
        }

        private List<OutputConfigurationEntry> BuildOutputConfigurationQuery(MainDatabaseContext db, IEnumerable<Partition> validPartitions, OutputConfigurationReport request, IAdminSession session)
        {
            // The permitted partition ids become a comma list for the template, and the rows are
            // loaded at once so each can be updated below.
            var query = from a in db.Database.SqlQuery<OutputConfigurationEntry>(string.Format(SQL.vOutputConfiguration, string.Join(",", validPartitions.Select(a => a.Id).ToArray()))) select a;

            var result = query.ToList();

            foreach (var item in result)
            {
                // IORelayConfiguration rows use IORelayUsage names and all others IORelayUsageOld.
                // A number with no name in the chosen enum comes out as its digits.
                item.OutputUsage = item.PanelType == "IORelayConfiguration" ? ((IORelayUsage)item.OutputUsageVal).ToString() : ((IORelayUsageOld)item.OutputUsageVal).ToString();
            }

            return result;
        }

        private List<InputConfigurationEntry> BuildInputConfigurationQuery(MainDatabaseContext db, IEnumerable<Partition> validPartitions, InputConfigurationReport request, IAdminSession session)
        {
            // Loaded in full, then read twice: once to gather targets and once to fill the
            // readable fields.
            var query = (from a in db.Database.SqlQuery<InputConfigurationEntry>(string.Format(SQL.vInputConfiguration, string.Join(",", validPartitions.Select(a => a.Id).ToArray())))
                        select a).ToList();

            var panelIds = new List<int>();
            var indexes = new List<int>();

            var validPartIds = validPartitions.Select(a => a.Id).ToList();

            foreach (var item in query)
            {
                // Targets is a comma list of relay indexes, and entries that are not integers are
                // skipped in both passes. Example: "1,3,x" on panel 7 adds indexes 1 and 3 and
                // panel 7.
                if (!string.IsNullOrEmpty(item.Targets))
                {
                    foreach (var option in item.Targets.Split(','))
                    {
                        int val;
                        if (int.TryParse(option, out val))
                        {
                            if (!indexes.Contains(val))
                            {
                                indexes.Add(val);
                            }
                            if (!panelIds.Contains(item.PanelId))
                            {
                                panelIds.Add(item.PanelId);
                            }
                        }
                    }
                }
            }

            // One query loads every relay item whose panel is any gathered panel and whose index
            // is any gathered index. It can hold pairs no row asked for, and the second pass picks
            // the exact panel and index.
            var queryable = db.Sites
                .Where(a => validPartIds.Contains(a.PartitionId))
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .SelectMany(a => a.RelayConfigurationItems)
                .Where(a => panelIds.Contains(a.ParentPanelId) && indexes.Contains(a.IndexOnPanel))
                .ToList();

            foreach (var item in query)
            {
                // Codes are cast to byte before the enum. IOInputConfiguration rows use the
                // current enums, the others the Old ones.
                item.InputActionCode = item.PanelType == "IOInputConfiguration" ? ((InputActionCode)(byte)item.InputActionCodeVal).ToString() : ((InputActionCodeOld)(byte)item.InputActionCodeVal).ToString();
                item.InputUsage = item.PanelType == "IOInputConfiguration" ? ((IOInputUsage)item.InputUsageVal).ToString() : ((IOInputUsageOld)item.InputUsageVal).ToString();

                if (!string.IsNullOrEmpty(item.Targets))
                {
                    foreach (var option in item.Targets.Split(','))
                    {
                        int val;
                        if (int.TryParse(option, out val))
                        {
                            // Looked up in the loaded list, not the database. A target with no
                            // matching relay item is named with its index, e.g. Unknown (3).
                            var entry = queryable.Where(a => a.ParentPanelId == item.PanelId && a.IndexOnPanel == val).FirstOrDefault();
                            if (entry == null) { item.TargetNames.Add("Unknown (" + val + ")"); }
                            else { item.TargetNames.Add(entry.Name); }
                        }
                    }
                }
            }

            return query;
        }
    }
}
