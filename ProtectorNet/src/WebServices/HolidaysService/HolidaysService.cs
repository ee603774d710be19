/*
 * Exposes authenticated web service handlers that query, add, update and soft-delete holidays, and
 * that manage each holiday's assignments to floor, door, I/O (device) and user holiday groups,
 * each assignment carrying a time zone. Every handler reads the admin session, opens its own
 * MainDatabaseContext for the length of the call, and limits every lookup to partitions the
 * session may manage with Manage_Holidays and to rows not soft-deleted. A missing holiday, group
 * or time zone ends the call with a validation error before SaveChanges runs, so nothing from that
 * request is written. Writes that change state add an AdminLogFactory entry on the same context
 * before a single SaveChanges call. Adding a holiday fans out into one Holiday per partition of
 * the chosen groups.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ServiceStack.ServiceInterface;
namespace ProtectorNet.WebServices.HolidaysService
{
    /// <summary>
    /// Requests are routed to these Get, Put, Post and Delete overloads by their request DTO type.
    /// Authenticate applies to every handler, and each handler also carries
    /// RequiresAccessToAnyPartition for Manage_Holidays. Lookups inside a handler then narrow
    /// results to the particular partitions the session can reach.
    /// </summary>
    [Authenticate]
    [ServiceDescription("Holidays Service", "Manage holidays and assignments")]
    public class HolidaysService : HCServiceBase
    {
        #region GET
        /// <summary>
        /// Builds a query of accessible, non-deleted holidays, narrows it with the request's
        /// optional filter, and passes it to DefaultPagedResponse with Name ascending as the
        /// default ordering. The paging and the actual ordering are done by that shared helper, not
        /// here.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Query holidays")]
        [ServiceReturnType(typeof(GenericPagedResponse<Holiday>))]
        public object Get(QueryHolidays request)
        {
            var session = AdminSession;
            // The context is created with the session and disposed at the end of the using block.
            // Any query against it has to be enumerated before the block exits.
            using (var context = new MainDatabaseContext(session))
            {
                // Nothing is executed at this point: the query stays deferred until
                // DefaultPagedResponse enumerates it, which happens inside the using block while
                // the context is still open.
                var holidays = context.Holidays
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter)
                    ;
                return DefaultPagedResponse(holidays, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Returns the single holiday with the requested Id when it is in an accessible partition
        /// and not soft-deleted. A holiday that exists but is deleted, or sits in another
        /// partition, produces the same "No Holiday Found" error as an unknown Id, so callers
        /// cannot tell these cases apart.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Find a specific holiday")]
        [ServiceReturnType(typeof(GenericFindResponse<Holiday>))]
        public object Get(FindHolidays request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                return new GenericFindResponse<Holiday>(holiday);
            }
        }


        /// <summary>
        /// Lists every non-deleted floor holiday group in the holiday's own partition, ordered by
        /// name. Each entry reports the time zone of that group's assignment to this holiday, so
        /// assigned and unassigned groups come back in one list.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Get available floor holiday groups for a holiday")]
        [ServiceReturnType(typeof(GetAvailableResponse))]
        public object Get(GetAvailableFloorHolidayGroups request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                // The holiday lookup applies partition access, so a holiday in a partition the
                // session cannot manage ends in the error below instead of exposing that
                // partition's groups.
                var holiday = context.Holidays
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.HolidayId)
                    .OrderBy(a => a.Name)
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                // Groups are filtered by the holiday's PartitionId only; access to that partition
                // was already required to find the holiday. The inner FirstOrDefault yields the
                // default of TimeZoneId when the group has no assignment to this holiday, so such
                // groups still appear, just without a time zone.
                var groups = context.HolidayFloorGroups
                    .Where(a => a.PartitionId == holiday.PartitionId)
                    .FilterSoftDeleted()
                    .Distinct()
                    .OrderBy(a => a.Name)
                    .Select(b => new AvailableGroupInfo()
                    {
                        Name = b.Name, Id = b.Id, PartitionId = b.PartitionId,
                        TimeZoneId = b.HolidayFloorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.FloorGroupId == b.Id).Select(c => c.TimeZoneId).FirstOrDefault() 
                    }).ToList();
                return new GetAvailableResponse() { Results = groups };
            }
        }

        /// <summary>
        /// Same shape as the floor listing, but over device groups. It reports the input and output
        /// time zones of the group's assignment to this holiday through two separate subqueries on
        /// the same assignment set. Either side comes back as its default when there is no
        /// assignment or the assignment leaves that side empty.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Get available io holiday groups for a holiday")]
        [ServiceReturnType(typeof(GetIOAvailableResponse))]
        public object Get(GetAvailableIOHolidayGroups request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.HolidayId)
                    .OrderBy(a => a.Name)
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                // Both subqueries match on this holiday's Id and the current group's Id. Example:
                // a group assigned with input time zone 4 and no output time zone lists
                // InputTimeZoneId 4 and an empty OutputTimeZoneId.
                var groups = context.HolidayDeviceGroups
                    .Where(a => a.PartitionId == holiday.PartitionId)
                    .FilterSoftDeleted()
                    .Distinct()
                    .OrderBy(a => a.Name)
                    .Select(b => new AvailableIOGroupInfo()
                    {
                        Name = b.Name,
                        Id = b.Id,
                        PartitionId = b.PartitionId,
                        InputTimeZoneId = b.HolidayIOGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == b.Id).Select(c => c.InputTimeZoneId).FirstOrDefault(),
                        OutputTimeZoneId = b.HolidayIOGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == b.Id).Select(c => c.OutputTimeZoneId).FirstOrDefault()
                    }).ToList();
                return new GetIOAvailableResponse() { Results = groups };
            }
        }

        /// <summary>
        /// Door counterpart of the floor listing. It lists the partition's non-deleted door holiday
        /// groups by name, each with the time zone of its assignment to this holiday, if any.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Get available door holiday groups for a holiday")]
        [ServiceReturnType(typeof(GetAvailableResponse))]
        public object Get(GetAvailableDoorHolidayGroups request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.HolidayId)
                    .OrderBy(a => a.Name)
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                var groups = context.HolidayDoorGroups
                    .Where(a => a.PartitionId == holiday.PartitionId)
                    .FilterSoftDeleted()
                    .Distinct()
                    .OrderBy(a => a.Name)
                    .Select(b => new AvailableGroupInfo()
                    {
                        Name = b.Name,
                        Id = b.Id,
                        PartitionId = b.PartitionId,
                        TimeZoneId = b.HolidayDoorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DoorGroupId == b.Id).Select(c => c.TimeZoneId).FirstOrDefault()
                    }).ToList();
                return new GetAvailableResponse() { Results = groups };
            }
        }

        /// <summary>
        /// User counterpart of the floor listing. It reads each user holiday group's time zone from
        /// its HolidayAssignments collection, matched on this holiday and the group's Id.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Get available user holiday groups for a holiday")]
        [ServiceReturnType(typeof(GetAvailableResponse))]
        public object Get(GetAvailableUserHolidayGroups request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.HolidayId)
                    .OrderBy(a => a.Name)
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                var groups = context.HolidayUserGroups
                    .Where(a => a.PartitionId == holiday.PartitionId)
                    .FilterSoftDeleted()
                    .Distinct()
                    .OrderBy(a => a.Name)
                    .Select(b => new AvailableGroupInfo()
                    {
                        Name = b.Name,
                        Id = b.Id,
                        PartitionId = b.PartitionId,
                        TimeZoneId = b.HolidayAssignments.Where(a => a.HolidayId == holiday.Id && a.UserGroupId == b.Id).Select(c => c.TimeZoneId).FirstOrDefault()
                    }).ToList();
                return new GetAvailableResponse() { Results = groups };
            }
        }
        #endregion
        #region DELETE
        /// <summary>
        /// Deletes by calling DoSoftDelete on the loaded holiday rather than removing the row.
        /// Later lookups in this service skip it through FilterSoftDeleted. A holiday that is
        /// already soft-deleted is not found, so deleting twice returns "No Holiday Found".
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Delete a holiday")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteHoliday request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holidays = context.Holidays
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holidays == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                holidays.DoSoftDelete();
                // The log entry is requested on the same context before SaveChanges, so anything
                // it adds to that context is written in the same save as the deletion.
                AdminLogFactory.HolidayActivity(context, ActivityType.Delete, session, holidays);
                context.SaveChanges();
                return new GenericDeleteResponse();
            }
        }
        #endregion
        #region PUT

        /// <summary>
        /// Creates or changes the floor group assignment for one holiday and group. The holiday,
        /// group and time zone are looked up in that order, each restricted to accessible
        /// partitions and live rows, and the first one missing ends the call with its own error. An
        /// existing assignment gets its time zone replaced; otherwise a new one is added.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Update floor group assignment on a holiday")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateFloorAssignment request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .Where(a => a.Id == request.HolidayId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                var group = context.HolidayFloorGroups
                    .Where(a => a.Id == request.GroupId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (group == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Group Found") }); }
                var tz = context.HolidayFloorGroupTimeZones
                    .Where(a => a.Id == request.TimeZoneId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (tz == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Time Zone Found") }); }
                // Only the first row for this holiday and group pair is taken, so a single
                // assignment is updated per call.
                var assignment = context.HolidayFloorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.FloorGroupId == group.Id).FirstOrDefault();
                if (assignment != null)
                {
                    assignment.TimeZone = tz;
                }
                else
                {
                    // The new assignment is added straight to the context's set, built from the
                    // loaded holiday, time zone and group.
                    context.HolidayFloorGroupAssignments.Add(new HolidayFloorGroupAssignment(holiday, tz, group));
                }
                // Logged as ChangeTimeZone whether the assignment was updated or newly inserted.
                AdminLogFactory.HolidayFloorGroupAssignmentActivity(context, ActivityType.ChangeTimeZone, session, group, holiday, tz);
                // Changes is the count SaveChanges reports for this save. It includes any entries
                // the log call added to the context, so it can exceed one for a single assignment
                // change.
                var modified = context.SaveChanges();
                return new GenericUpdateResponse() { Changes = modified, Id = request.HolidayId };
            }
        }

        /// <summary>
        /// Works like the floor update, but an I/O assignment has separate input and output time
        /// zones, and each side is optional. An Id of zero or less means no time zone for that
        /// side. A positive Id that is missing, deleted or outside accessible partitions is an
        /// error.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Update I/O group assignment on a holiday")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateIOAssignment request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .Where(a => a.Id == request.HolidayId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                var group = context.HolidayDeviceGroups
                    .Where(a => a.Id == request.GroupId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (group == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Group Found") }); }
                HolidayInputGroupTimeZone input = null;
                // Example: InputTimeZoneId 0 and OutputTimeZoneId 7 leave input null and load
                // output 7. An existing assignment then ends with no input time zone and output
                // time zone 7.
                if (request.InputTimeZoneId > 0)
                {
                    input = context.HolidayInputGroupTimeZones
                        .Where(a => a.Id == request.InputTimeZoneId)
                        .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                    if (input == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Input Time Zone Found") }); }
                }
                HolidayOutputGroupTimeZone output = null;
                if (request.OutputTimeZoneId > 0)
                {
                    output = context.HolidayOutputGroupTimeZones
                    .Where(a => a.Id == request.OutputTimeZoneId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                    if (output == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Output Time Zone Found") }); }
                }
       
                var assignment = context.HolidayIOGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == group.Id).FirstOrDefault();
                if (assignment != null)
                {
                    // An existing assignment is updated through its foreign key Ids. A side sent
                    // as zero therefore clears a previously set time zone instead of keeping it.
                    assignment.InputTimeZoneId = (input == null) ? (int?)null : input.Id;
                    assignment.OutputTimeZoneId = (output == null) ? (int?)null : output.Id;
                }
                else
                {
                    // The constructor receives input and output as loaded, so either may be null
                    // for a new assignment.
                    context.HolidayIOGroupAssignments.Add(new HolidayIOGroupAssignment(holiday, input, output ,group));
                }
                // One log entry is requested per side, first with the input and then with the
                // output time zone. Either time zone may be null at this point.
                AdminLogFactory.HolidayIOGroupAssignmentActivity(context, ActivityType.ChangeTimeZone, session, group, holiday, input);
                AdminLogFactory.HolidayIOGroupAssignmentActivity(context, ActivityType.ChangeTimeZone, session, group, holiday, output);

                var modified = context.SaveChanges();
                return new GenericUpdateResponse() { Changes = modified, Id = request.HolidayId };
            }
        }

        /// <summary>
        /// Removes the assignment row for the holiday and device group when one exists, but the
        /// holiday and group must still be found first. It is exposed as a Put handler. With no
        /// assignment nothing is removed or logged, SaveChanges still runs, and the response
        /// reports zero changes.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Remove I/O group assignment from a holiday")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(RemoveIOAssignment request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .Where(a => a.Id == request.HolidayId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                var group = context.HolidayDeviceGroups
                    .Where(a => a.Id == request.GroupId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (group == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Group Found") }); }
                var assignment = context.HolidayIOGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == group.Id).FirstOrDefault();
                if (assignment != null) { 
                    // The row is removed outright, unlike the holiday itself, which is only
                    // soft-deleted.
                    context.HolidayIOGroupAssignments.Remove(assignment);
                    AdminLogFactory.HolidayIOGroupAssignmentActivity(context, ActivityType.RemoveHoliday, session, group, holiday);
                }
                var modified = context.SaveChanges();
                return new GenericUpdateResponse() { Changes = modified, Id = request.HolidayId };
            }
        }

        /// <summary>
        /// Door counterpart of the floor update. It validates holiday, group and time zone in turn,
        /// then replaces the time zone on the existing door assignment or adds a new one, logging
        /// ChangeTimeZone in both cases.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Update door group assignment on a holiday")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateDoorAssignment request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .Where(a => a.Id == request.HolidayId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                var group = context.HolidayDoorGroups
                    .Where(a => a.Id == request.GroupId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (group == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Group Found") }); }
                var tz = context.HolidayDoorGroupTimeZones
                    .Where(a => a.Id == request.TimeZoneId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (tz == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Time Zone Found") }); }
                var assignment = context.HolidayDoorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DoorGroupId == group.Id).FirstOrDefault();
                if (assignment != null)
                {
                    assignment.TimeZone = tz;
                }
                else
                {
                    context.HolidayDoorGroupAssignments.Add(new HolidayDoorGroupAssignment(holiday, tz, group));
                }
                AdminLogFactory.HolidayDoorGroupAssignmentActivity(context, ActivityType.ChangeTimeZone, session, group, holiday, tz);
                var modified = context.SaveChanges();
                return new GenericUpdateResponse() { Changes = modified, Id = request.HolidayId };
            }
        }

        /// <summary>
        /// Removes the floor assignment for the holiday and group if present. Missing holiday or
        /// group is an error, but a missing assignment is not. In that case SaveChanges writes
        /// nothing and Changes is zero.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Remove floor group assignment from a holiday")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(RemoveFloorAssignment request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .Where(a => a.Id == request.HolidayId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                var group = context.HolidayFloorGroups
                    .Where(a => a.Id == request.GroupId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (group == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Group Found") }); }
                var assignment = context.HolidayFloorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.FloorGroupId == group.Id).FirstOrDefault();
                if (assignment != null)
                {
                    context.HolidayFloorGroupAssignments.Remove(assignment);
                    AdminLogFactory.HolidayFloorGroupAssignmentActivity(context, ActivityType.RemoveHoliday, session, group, holiday);
                }
                var modified = context.SaveChanges();
                return new GenericUpdateResponse() { Changes = modified, Id = request.HolidayId };
            }
        }

        /// <summary>
        /// Door counterpart of the floor removal. It deletes the assignment row and logs
        /// RemoveHoliday only when the assignment was found.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Remove door group assignment from a holiday")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(RemoveDoorAssignment request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .Where(a => a.Id == request.HolidayId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                var group = context.HolidayDoorGroups
                    .Where(a => a.Id == request.GroupId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (group == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Group Found") }); }
                var assignment = context.HolidayDoorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DoorGroupId == group.Id).FirstOrDefault();
                if (assignment != null) {
                    context.HolidayDoorGroupAssignments.Remove(assignment);
                    AdminLogFactory.HolidayDoorGroupAssignmentActivity(context, ActivityType.RemoveHoliday, session, group, holiday);
                }
                var modified = context.SaveChanges();
                return new GenericUpdateResponse() { Changes = modified, Id = request.HolidayId };
            }
        }


        /// <summary>
        /// User counterpart of the floor update. It validates holiday, user group and user time
        /// zone in turn, then updates or inserts the single assignment for that pair.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Update user group assignment on a holiday")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateUserAssignment request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .Where(a => a.Id == request.HolidayId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                var group = context.HolidayUserGroups
                    .Where(a => a.Id == request.GroupId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (group == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Group Found") }); }
                var tz = context.HolidayUserGroupTimeZones
                    .Where(a => a.Id == request.TimeZoneId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (tz == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Time Zone Found") }); }
                var assignment = context.HolidayUserGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.UserGroupId == group.Id).FirstOrDefault();
                if (assignment != null)
                {
                    assignment.TimeZone = tz;
                }
                else
                {
                    context.HolidayUserGroupAssignments.Add(new HolidayUserGroupAssignment(holiday, tz, group));
                }
                AdminLogFactory.HolidayUserGroupAssignmentActivity(context, ActivityType.ChangeTimeZone, session, group, holiday, tz);
                var modified = context.SaveChanges();
                return new GenericUpdateResponse() { Changes = modified, Id = request.HolidayId };
            }
        }

        /// <summary>
        /// User counterpart of the floor removal. Nothing is logged when no assignment matches.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Remove user group assignment from a holiday")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(RemoveUserAssignment request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .Where(a => a.Id == request.HolidayId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                var group = context.HolidayUserGroups
                    .Where(a => a.Id == request.GroupId)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (group == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Group Found") }); }
                var assignment = context.HolidayUserGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.UserGroupId == group.Id).FirstOrDefault();
                if (assignment != null)
                {
                    context.HolidayUserGroupAssignments.Remove(assignment);
                    AdminLogFactory.HolidayUserGroupAssignmentActivity(context, ActivityType.RemoveHoliday, session, group, holiday);
                }
                var modified = context.SaveChanges();
                return new GenericUpdateResponse() { Changes = modified, Id = request.HolidayId };
            }
        }


        /// <summary>
        /// Applies the request's property list to the loaded holiday via Bind, then checks for a
        /// date clash, logs the changed values, and saves only if Validate accepts the entity.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Update a holiday")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateHoliday request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                var holiday = context.Holidays
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (holiday == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Holiday Found") }); }
                // Bind changes the tracked entity in place, so the checks below see the new
                // values. Any early return leaves those changes unsaved, because the context is
                // disposed without SaveChanges.
                holiday.Bind(request.Properties);
                // The duplicate check runs only when InitialDate is among the sent properties.
                // Updating other fields of a holiday does not re-check its date.
                if (request.Properties.Where(a => a.Name == "InitialDate").Any())
                {
                    // TruncateTime compares calendar days only, so another live holiday in the
                    // same partition on the same day at a different time of day still counts as a
                    // duplicate. The holiday being edited is excluded by Id, and soft-deleted rows
                    // by DeletedOn.
                    if (context.Holidays.Where(a => a.PartitionId == holiday.PartitionId &&
                        System.Data.Entity.DbFunctions.TruncateTime(a.InitialDate) == System.Data.Entity.DbFunctions.TruncateTime(holiday.InitialDate) &&
                        a.DeletedOn == null && a.Id != holiday.Id).Any())
                    {
                        return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("Duplicate Holiday found within same parititon for " + holiday.InitialDate.ToString("yyyy-MM-dd"), new[] { "InitialDate" }) });
                    }
                }
                // FindChanges collects the pending values for this holiday before the save. When
                // the result lists no property names, no Modify entry is logged, and the save
                // still proceeds.
                var changes = FindChanges<Holiday, int>(context, holiday.Id, a => a.Entity.Id);
                if (changes.CurrentValues.PropertyNames.Count() > 0)
                {
                    AdminLogFactory.HolidayActivity(context, ActivityType.Modify, session, holiday, changes);
                }
                // When Validate rejects the holiday, control leaves the using block without
                // SaveChanges and the method returns null.
                if (Validate(holiday))
                {
                    var modified = context.SaveChanges();
                    return new GenericUpdateResponse() { Changes = modified, Id = request.Id };
                }
            }
            return null;
        }

        /// <summary>
        /// Checks only that the value is non-null and that its string form parses as a DateTime.
        /// Otherwise it returns an error bound to InitialDate. The context, holiday and property
        /// arguments are not read, so no uniqueness test happens here. DateTime.TryParse uses the
        /// current culture, so the accepted formats follow the server's culture settings.
        /// </summary>
        private ValidationResult ValidateUniqueDate(MainDatabaseContext db, Holiday holiday, System.Reflection.PropertyInfo property, object value)
        {
            System.DateTime date;
            if (value == null || !System.DateTime.TryParse(value.ToString(), out date))
            {
                return new ValidationResult("Invalid Date Specified", new[] { "InitialDate" });
            }
            return ValidationResult.Success;
        }



        #endregion

        #region POST
        /// <summary>
        /// Creates holidays from the selected groups. Each I/O, door, floor and user group entry is
        /// resolved together with its time zone. A Holiday with the request's name, date,
        /// recurrence and description is created the first time a partition appears, so each
        /// assignment lands on the holiday of its own group's partition.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Holidays)]
        [ServiceMethodDescription("Add a holiday")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddHoliday request)
        {
            var session = AdminSession;
            using (var context = new MainDatabaseContext(session))
            {
                //a holiday per partition will be made from the selected groups
                Dictionary<int, Holiday> holidays = new Dictionary<int, Holiday>();
                // I/O entries come first. Their input and output time zones are optional as in
                // UpdateIOAssignment, zero or less meaning none, while the device group itself is
                // required.
                foreach (var iohgIInfo in request.IOGroups)
                {//process device/io groups
                    var deviceholidaygroup = context.HolidayDeviceGroups
                        .Where(a => a.Id == iohgIInfo.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                    // Any failed lookup returns before SaveChanges. Holidays already built for
                    // earlier entries are then discarded, and nothing from the request is written.
                    if (deviceholidaygroup == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No I/O Holiday Group Found for id: " + iohgIInfo.Id) }); }
                    HolidayInputGroupTimeZone inputtz = null;
                    HolidayOutputGroupTimeZone outputtz = null;
                    if (iohgIInfo.InputTimeZoneId > 0)
                    {
                        inputtz = context.HolidayInputGroupTimeZones
                            .Where(a => a.Id == iohgIInfo.InputTimeZoneId)
                            .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                            .FilterSoftDeleted()
                            .FirstOrDefault();
                        if (inputtz == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Input Holiday TimeZone Found for id: " + iohgIInfo.InputTimeZoneId) }); }
                    }
                    if (iohgIInfo.OutputTimeZoneId > 0)
                    {
                        outputtz = context.HolidayOutputGroupTimeZones
                            .Where(a => a.Id == iohgIInfo.OutputTimeZoneId)
                            .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                            .FilterSoftDeleted()
                            .FirstOrDefault();
                        if (outputtz == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Output Holiday TimeZone Found for id: " + iohgIInfo.OutputTimeZoneId) }); }
                    }
                    // Example: two door groups in partition 1 and one floor group in partition 2
                    // give two Holiday objects. Partition 1's holds two door assignments and
                    // partition 2's holds one floor assignment. If every group list is empty, no
                    // holiday is created, yet the method still saves and returns an add response.
                    if (!holidays.Keys.Contains(deviceholidaygroup.PartitionId))
                    { holidays.Add(deviceholidaygroup.PartitionId, new Holiday(request.Name, request.InitialDate.Value, request.WillReoccur, 0, request.Description) { PartitionId = deviceholidaygroup.PartitionId }); }
                    // The assignment is attached through the holiday's collection, so Entity
                    // Framework inserts it with the holiday when that holiday is added to the
                    // context below.
                    holidays[deviceholidaygroup.PartitionId].HolidayIOGroups.Add(new HolidayIOGroupAssignment(holidays[deviceholidaygroup.PartitionId], inputtz, outputtz , deviceholidaygroup));
                }
                // Door entries load both the group and the time zone before checking either. A
                // missing group is reported ahead of a missing time zone, and here the time zone
                // is required.
                foreach (var dhgInfo in request.DoorGroups)
                {//process door groups
                    var doorholidaygroup = context.HolidayDoorGroups
                        .Where(a => a.Id == dhgInfo.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                    var doortz = context.HolidayDoorGroupTimeZones
                        .Where(a => a.Id == dhgInfo.TimeZoneId)
                        .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                    if (doorholidaygroup == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Door Holiday Group Found for id: " + dhgInfo.Id) }); }
                    if (doortz == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Door Holiday TimeZone Found for id: " + dhgInfo.TimeZoneId) }); }
                    if (!holidays.Keys.Contains(doorholidaygroup.PartitionId))
                    { holidays.Add(doorholidaygroup.PartitionId, new Holiday(request.Name, request.InitialDate.Value, request.WillReoccur, 0, request.Description) { PartitionId = doorholidaygroup.PartitionId }); }
                    holidays[doorholidaygroup.PartitionId].HolidayDoorGroups.Add(new HolidayDoorGroupAssignment(holidays[doorholidaygroup.PartitionId], doortz, doorholidaygroup));
                }
                // Floor entries follow the door pattern: group and time zone are both required and
                // are checked in that order.
                foreach (var fhgInfo in request.FloorGroups)
                {//process floor groups
                    var floorholidaygroup = context.HolidayFloorGroups
                        .Where(a => a.Id == fhgInfo.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                    var floortz = context.HolidayFloorGroupTimeZones
                        .Where(a => a.Id == fhgInfo.TimeZoneId)
                        .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                    if (floorholidaygroup == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Floor Holiday Group Found for id: " + fhgInfo.Id) }); }
                    if (floortz == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No Floor Holiday TimeZone Found for id: " + fhgInfo.TimeZoneId) }); }
                    if (!holidays.Keys.Contains(floorholidaygroup.PartitionId))
                    { holidays.Add(floorholidaygroup.PartitionId, new Holiday(request.Name, request.InitialDate.Value, request.WillReoccur, 0, request.Description) { PartitionId = floorholidaygroup.PartitionId }); }
                    holidays[floorholidaygroup.PartitionId].HolidayFloorGroups.Add(new HolidayFloorGroupAssignment(holidays[floorholidaygroup.PartitionId], floortz, floorholidaygroup));
                }
                // User entries follow the same pattern and attach to HolidayUserGroups on their
                // partition's holiday.
                foreach (var uhgInfo in request.UserGroups)
                {//process user groups
                    var userholidaygroup = context.HolidayUserGroups
                        .Where(a => a.Id == uhgInfo.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                    var usertz = context.HolidayUserGroupTimeZones
                        .Where(a => a.Id == uhgInfo.TimeZoneId)
                        .FilterByPartitionAccess(session, Permissions.Manage_Holidays)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                    if (userholidaygroup == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No User Holiday Group Found for id: " + uhgInfo.Id) }); }
                    if (usertz == null) { return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No User Holiday TimeZone Found for id: " + uhgInfo.TimeZoneId) }); }
                    if (!holidays.Keys.Contains(userholidaygroup.PartitionId))
                    { holidays.Add(userholidaygroup.PartitionId, new Holiday(request.Name, request.InitialDate.Value, request.WillReoccur, 0, request.Description) { PartitionId = userholidaygroup.PartitionId }); }
                    holidays[userholidaygroup.PartitionId].HolidayUserGroups.Add(new HolidayUserGroupAssignment(holidays[userholidaygroup.PartitionId], usertz, userholidaygroup));
                }

                // Each new holiday is checked against stored, non-deleted holidays of its
                // partition with an equal InitialDate, time of day included. This differs from the
                // day-only comparison used when updating. All holidays built here share the
                // request's date but sit in different partitions, so they cannot clash with each
                // other. The first clash returns an error, and holidays added to the context in
                // earlier iterations are not saved.
                foreach (var hol in holidays.Values)
                {
                    if (context.Holidays.Where(a => a.PartitionId == hol.PartitionId &&
                        a.InitialDate == hol.InitialDate &&
                        a.DeletedOn == null).Any())
                    {
                        return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("Duplicate Holiday found within same parititon for " + hol.InitialDate.ToString("yyyy-MM-dd"), new[] { "InitialDate" }) });
                    }
                    context.Holidays.Add(hol);
                    // An Add log entry is requested per created holiday, one for each partition
                    // involved.
                    AdminLogFactory.HolidayActivity(context, ActivityType.Add, session, hol);
                }
                // One SaveChanges writes all new holidays, their assignments and any log entries
                // together. The response does not carry the new Ids.
                context.SaveChanges();
                return new GenericAddResponse();
            }
           
        }
        #endregion
    }
}
