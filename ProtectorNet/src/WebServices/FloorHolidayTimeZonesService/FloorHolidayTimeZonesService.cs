/*
 * Handles the HTTP requests for floor holiday time zones: paged query, find by id, add, property
 * update, replacement of time spans and soft delete. Each handler opens a MainDatabaseContext for
 * the session's admin user. Handlers that read an existing record restrict it to partitions the
 * user may manage and to records not soft-deleted, so a record outside that scope reads as not
 * found. Changes are logged through AdminLogFactory on the same context and committed by one
 * SaveChanges call per request. FloorTimeSpan is the span shape that the add and span-update
 * requests carry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.FloorHolidayTimeZonesService
{
    [Authenticate]
    [ServiceDescription("Floor Holiday Timezone Service", "Manage floor holiday time zones")]
    public class FloorHolidayTimeZonesService : HCServiceBase
    {
        [ServiceMethodDescription("Query floor holiday time zones")]
        [ServiceReturnType(typeof(GenericPagedResponse<HolidayFloorGroupTimeZone>))]
        public object Get(QueryFloorHolidayTimeZones request)
        {
            var user = AdminSession;
            // A permission given through the ByPrivilege route is what the partition filter
            // checks; without one, the manage permission applies.
            var permission = request.Permission ?? Permissions.Manage_Floor_Holiday_TimeZones;

            using (var database = new MainDatabaseContext(user))
            {
                // The query is composed here and run inside DefaultPagedResponse, before the using
                // block disposes the context; the caller's optional Filter is applied last.
                var query =
                    database.HolidayFloorGroupTimeZones.FilterByPartitionAccess(user, permission)
                            .FilterSoftDeleted()
                            .OptionalFilter(request.Filter);

                // Sorted by Name ascending as the default order.
                return DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [ServiceMethodDescription("Find a specific floor holiday time zone")]
        [ServiceReturnType(typeof(GenericFindResponse<HolidayFloorGroupTimeZone>))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_Holiday_TimeZones)]
        public object Get(FindFloorHolidayTimeZones request)
        {
            var user = AdminSession;
            using (var database = new MainDatabaseContext(user))
            {
                // TimeSpans is loaded eagerly so the returned record carries its spans.
                var timeZone = database.HolidayFloorGroupTimeZones.Include("TimeSpans")
                                .Where(a => a.Id == request.Id)
                                .FilterByPartitionAccess(user, Permissions.Manage_Floor_Holiday_TimeZones)
                                .FilterSoftDeleted()
                                .FirstOrDefault();
                // A missing id, another partition's record and a soft-deleted record all give the
                // same error on Id.
                if (timeZone == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Holiday Time Zone Found", new[] { "Id" }));
                }
                return new GenericFindResponse<HolidayFloorGroupTimeZone>(timeZone);
            }
        }

        [ServiceMethodDescription("Delete a specific floor holiday time zone")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_Holiday_TimeZones)]
        public object Delete(DeleteFloorHolidayTimeZones request)
        {
            var user = AdminSession;
            using (var database = new MainDatabaseContext(user))
            {
                var timeZone = database.HolidayFloorGroupTimeZones.Where(a => a.Id == request.Id)
                                .FilterByPartitionAccess(user, Permissions.Manage_Floor_Holiday_TimeZones)
                                .FilterSoftDeleted()
                                .FirstOrDefault();
                if (timeZone == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Holiday Time Zone Found", new[] { "Id" }));
                }
                //Ensure timezone is not being used
                //holidays
                if ((from holiday in database.Holidays
                     from holidayFloor in holiday.HolidayFloorGroups
                     where holiday.DeletedOn == null && holidayFloor.TimeZoneId == timeZone.Id
                     select holidayFloor).Any())
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Cannot delete a Floor Holiday Time Zone that is in use", new[] { "Id" }));
                }

                // Marks the record deleted rather than removing it, so the soft-delete filters
                // above no longer find it; the log entry is saved by the same SaveChanges.
                timeZone.DoSoftDelete();
                AdminLogFactory.HolidayFloorTimeZoneActivity(database, ActivityType.Delete, user, timeZone);
                database.SaveChanges();
                return new GenericDeleteResponse();
            }
        }

        [ServiceMethodDescription("Update a floor holiday time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_Holiday_TimeZones)]
        public object Put(UpdateFloorHolidayTimeZones request)
        {
            var user = AdminSession;
            using (var database = new MainDatabaseContext(user))
            {
                var timeZone = database.HolidayFloorGroupTimeZones.Where(a => a.Id == request.Id)
                                    .FilterByPartitionAccess(user, Permissions.Manage_Floor_Holiday_TimeZones)
                                    .FilterSoftDeleted()
                                    .FirstOrDefault();
                if (timeZone == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Holiday Time Zone Found", new[] { "Id" }));
                }

                // Copies the request's property values onto the tracked record, passing the Name
                // value through ValidateUniqueName.
                ModelBinder.Bind(timeZone, request.Properties, database,
                    ModelBinderCustomCheck<HolidayFloorGroupTimeZone>.Create(a => a.Name, ValidateUniqueName)
                );

                //log this event
                AdminLogFactory.HolidayFloorTimeZoneActivity(database, ActivityType.Modify, user, timeZone, FindChanges<HolidayFloorGroupTimeZone, int>(database, timeZone.Id, a => a.Entity.Id));

                //Validate
                if (Validate(timeZone))
                {
                    var res = database.SaveChanges();
                    // Changes is the count SaveChanges returns, the number of entries written.
                    return new GenericUpdateResponse { Changes = res, Id = request.Id };
                }

                // When Validate fails nothing is saved and null is returned.
                return null;
            }
        }

        private ValidationResult ValidateUniqueName(MainDatabaseContext db, HolidayFloorGroupTimeZone record, PropertyInfo property, object value)
        {
            // A null or non-string value skips the check and counts as valid.
            var newName = value as string;
            if (newName != null)
            {
                // Compared lower-cased against non-deleted records of the same partition, so names
                // that differ only in case clash, while the same name may still exist in other
                // partitions.
                newName = newName.ToLower();

                // The record itself is excluded, so re-sending its current name, even with
                // another casing, is not a clash.
                if (db.HolidayFloorGroupTimeZones.Where(a => 
                       a.Id != record.Id &&
                       a.PartitionId == record.PartitionId &&
                       a.DeletedOn == null &&
                       a.Name.ToLower() == newName).Any())
                {
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }
            return ValidationResult.Success;
        }

        [ServiceMethodDescription("Update time spans within a floor holiday time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_Holiday_TimeZones)]
        public object Put(UpdateTimeSpans request)
        {
            var user = AdminSession;
            using (var database = new MainDatabaseContext(user))
            {
                // Spans are loaded eagerly because the old set is deleted below.
                var timezone = database.HolidayFloorGroupTimeZones.Include("TimeSpans").Where(a => a.Id == request.Id)
                                .FilterByPartitionAccess(user, Permissions.Manage_Floor_Holiday_TimeZones)
                                .FilterSoftDeleted()
                                .FirstOrDefault();
                if (timezone == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Holiday Time Zone Found", new[] { "Id" }));
                }

                // Iterates a copy because removing a span can change the navigation collection
                // during enumeration.
                foreach (var timeSpan in timezone.TimeSpans.ToList())
                {
                    // Removing through the set deletes the old span rows rather than only taking
                    // them out of the collection.
                    database.HolidayFloorGroupTimeSpans.Remove(timeSpan);
                }
                timezone.TimeSpans.Clear();

               
                // Spans are rebuilt in request order from the posted values.
                foreach (var ts in request.TimeSpans)
                {
                    timezone.TimeSpans.Add(new HolidayFloorGroupTimeSpan(ts.StartTime, ts.StopTime, ts.Mode));
                }
                //Validate
                if (Validate(timezone))
                {
                    var res = database.SaveChanges();
                    return new GenericUpdateResponse { Changes = res, Id = request.Id };
                }

                // On a failed Validate the removals and additions are not saved and null is
                // returned.
                return null;
            }
        }

        [ServiceMethodDescription("Add a floor holiday time zone")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_Holiday_TimeZones)]
        public object Post(AddFloorHolidayTimeZone request)
        {
            var auth = Permissions.Manage_Floor_Holiday_TimeZones;
            var xx = auth.ToString();
            var user = AdminSession;

            using (var database = new MainDatabaseContext(user))
            {
                // Nothing is added unless the partition selection is accepted for the manage
                // permission; otherwise null is returned.
                if (ValidatePartitionSelection(database, request, user, request.PartitionIds, Permissions.Manage_Floor_Holiday_TimeZones))
                {
                    foreach (var partId in request.PartitionIds)
                    {
                        // Case-insensitive name check within this partition; the first clash
                        // returns an error before SaveChanges, so no partition gets the record.
                        if (database.HolidayFloorGroupTimeZones.Where(a => 
                                a.PartitionId == partId &&
                                a.DeletedOn == null &&
                                a.Name.ToLower() == request.Name.ToLower()).Any())
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("A Floor Holiday TimeZone with this name already exists. Name must be unique", new[] { "Name" }));
                        }

                        //create FloorTimeZone
                        var timeZone = new HolidayFloorGroupTimeZone(request.Name, request.Description) { PartitionId = partId};

                        foreach (var ts in request.TimeSpans)
                        {
                            timeZone.TimeSpans.Add(new HolidayFloorGroupTimeSpan(ts.StartTime, ts.StopTime, ts.Mode));
                        }

                        database.HolidayFloorGroupTimeZones.Add(timeZone);
                        AdminLogFactory.HolidayFloorTimeZoneActivity(database, ActivityType.Add, user, timeZone);
                    }

                    // A single save commits every partition's record and log entry together.
                    database.SaveChanges();
                    return new GenericAddResponse();
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Span as sent in add and span-update requests; times are minutes from midnight, and the
    /// request validators want the first start at 0 and the last stop at 1439.
    /// </summary>
    public class FloorTimeSpan
    {
        [Required]
        [Description("Start time of the time span. Range 0 - 1440 (minutes from midnight)")]
        public int StartTime { get; set; }
        [Required]
        [Description("Stop time of the time span. Range 0 - 1440 (minutes from midnight)")]
        public int StopTime { get; set; }
        [Required]
        [Description("Operating mode during this time span")]
        public FloorTimeZoneMode Mode { get; set; }
    }
}
