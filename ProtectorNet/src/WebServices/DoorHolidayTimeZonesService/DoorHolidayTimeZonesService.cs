/*
 * Implements a partition-aware web service for door holiday time zones: listing, fetching,
 * soft-deleting, renaming or editing, replacing the time spans of, and adding zones, each of which
 * holds an ordered list of door time spans. Every handler opens its own MainDatabaseContext from
 * the current admin session. It loads records through FilterByPartitionAccess and
 * FilterSoftDeleted, so a record outside the caller's partitions looks the same as a missing one.
 * Deletes, edits and adds each write an admin activity entry into the same context before
 * SaveChanges. The request classes below carry routes and validation, and both time-span requests
 * check the spans with the same loop.
 */
using ProtectorNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Data.Entity;
using System.Reflection;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.Data;
using ServiceStack;
using ServiceStack.FluentValidation;
using ServiceStack.OrmLite;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.DoorHolidayTimeZonesService
{
    /// <summary>
    /// Handlers are chosen by request type and HTTP verb. Each one is self-contained: it opens and
    /// disposes its own database context and keeps no state between calls.
    /// </summary>
    [Authenticate]
    [ServiceDescription("Door Holiday Timezone Service", "Manage door holiday time zones")]
    public class DoorHolidayTimeZonesService : HCServiceBase
    {
        #region Queries

        [ServiceMethodDescription("Query door holiday time zones")]
        [ServiceReturnType(typeof (GenericPagedResponse<HolidayDoorGroupTimeZone>))]
        public object Get(QueryDoorHolidayTimeZones request)
        {
            var session = AdminSession;
            var permission = request.Permission ?? Permissions.Manage_Door_Holiday_TimeZones;

            using (var db = new MainDatabaseContext(session))
            {
                // The partition filter is applied before the caller's optional filter, so a client
                // filter can narrow the visible rows but cannot widen them.
                var query = db.HolidayDoorGroupTimeZones.FilterByPartitionAccess(session, permission)
                              .FilterSoftDeleted()
                              .OptionalFilter(request.Filter);

                // Paging comes from the request. Name ascending is passed as the default ordering.
                return DefaultPagedResponse(query, request,
                                            new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        #endregion

        #region Find, Delete, Update

        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Holiday_TimeZones)]
        [ServiceMethodDescription("Find a specific door holiday time zone")]
        [ServiceReturnType(typeof (GenericFindResponse<HolidayDoorGroupTimeZone>))]
        public object Get(FindDoorHolidayTimeZones request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var record =
                    db.HolidayDoorGroupTimeZones.Include(z => z.TimeSpans)
                      .Where(a => a.Id == request.Id)
                      .FilterByPartitionAccess(session, Permissions.Manage_Door_Holiday_TimeZones)
                      .FilterSoftDeleted()
                      .FirstOrDefault();

                // An Id that does not exist, is soft-deleted or lies in a partition the caller
                // cannot manage all produce this same validation error on the "Id" field.
                if (record == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult("No Door Holiday Time Zone Found",
                                                                      new[] {"Id"}));
                }
                
                return new GenericFindResponse<HolidayDoorGroupTimeZone>(record);
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Holiday_TimeZones)]
        [ServiceMethodDescription("Delete a specific door holiday time zone")]
        [ServiceReturnType(typeof (GenericDeleteResponse))]
        public object Delete(DeleteDoorHolidayTimeZones request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var record =
                    db.HolidayDoorGroupTimeZones.Where(a => a.Id == request.Id)
                      .FilterByPartitionAccess(session, Permissions.Manage_Door_Holiday_TimeZones)
                      .FilterSoftDeleted()
                      .FirstOrDefault();

                if (record == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult("No Door Holiday Time Zone Found",
                                                                      new[] {"Id"}));
                }

                //Check for use of time zone
                if (db.Holidays.SelectMany(holiday => holiday.HolidayDoorGroups, (holiday, h1) => new {holiday, h1})
                      .Where(hClone => hClone.holiday.DeletedOn == null && hClone.h1.TimeZoneId == record.Id)
                      .Select(hClone => hClone.h1).Any())
                {
                    // Reached when a holiday whose DeletedOn is null has a door group whose
                    // TimeZoneId equals this zone's Id. Holidays that are themselves soft-deleted
                    // do not block the delete.
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult(
                                                     "Cannot delete a Door Holiday Time Zone that is in use", new[] {"Id"}));
                }

                record.DoSoftDelete();
                // The log entry is added before SaveChanges, so the soft delete and its activity
                // record are committed by the same save.
                AdminLogFactory.HolidayDoorTimeZoneActivity(db, ActivityType.Delete, session, record);
                db.SaveChanges();

                return new GenericDeleteResponse();
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Holiday_TimeZones)]
        [ServiceMethodDescription("Update a door holiday time zone")]
        [ServiceReturnType(typeof (GenericUpdateResponse))]
        public object Put(UpdateDoorHolidayTimeZones request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var record =
                    db.HolidayDoorGroupTimeZones.Where(a => a.Id == request.Id)
                      .FilterByPartitionAccess(session, Permissions.Manage_Door_Holiday_TimeZones)
                      .FilterSoftDeleted()
                      .FirstOrDefault();

                if (record == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult("No Door Holiday Time Zone Found",
                                                                      new[] {"Id"}));
                }


                // The custom check is attached to the Name property only. If it returns a failure,
                // the result depends on how Bind reports it, and none of that is visible here.
                record.Bind(request.Properties, db,
                            ModelBinderCustomCheck<HolidayDoorGroupTimeZone>.Create(a => a.Name, ValidateUniqueName));

                // Changes are collected after Bind and before SaveChanges, while the context still
                // tracks the bound edits in memory. This ordering lets the modify entry describe
                // what is about to be saved.
                AdminLogFactory.HolidayDoorTimeZoneActivity(db, ActivityType.Modify, session, record,
                                                            this.FindChanges<HolidayDoorGroupTimeZone, int>(db,record.Id,
                                                                         a => a.Entity.Id));

                // If Validate rejects the bound record, SaveChanges is skipped and the handler
                // returns null instead of an update response.
                if (Validate(record))
                {
                    var changes = db.SaveChanges();

                    return new GenericUpdateResponse {Changes = changes, Id = request.Id};
                }

                return null;
            }
        }

        /// <summary>
        /// Used as the Name check during Bind. A value that is null or is not a string passes
        /// without any query.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, HolidayDoorGroupTimeZone record,
                                                    PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                // Both sides are lower-cased, so renaming to "Weekend" fails if another live zone
                // in the same partition is called "weekend".
                newName = newName.ToLower();

                // Uniqueness is case-insensitive and applies within the record's own partition
                // only. The record being renamed is excluded, so rebinding a name to its
                // current value does not match itself.
                if
                    (db.HolidayDoorGroupTimeZones.Where(
                        a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName)
                       .Any())
                    return new ValidationResult("The Name specified is already in use", new[] {"Name"});
            }

            return ValidationResult.Success;
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Holiday_TimeZones)]
        [ServiceMethodDescription("Update time spans within a door holiday time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateTimeSpans request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var record =
                    db.HolidayDoorGroupTimeZones.Include(z => z.TimeSpans)
                      .Where(a => a.Id == request.Id)
                      .FilterByPartitionAccess(session, Permissions.Manage_Door_Holiday_TimeZones)
                      .FilterSoftDeleted()
                      .FirstOrDefault();

                if (record == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult("No Door Holiday Time Zone Found",
                                                                      new[] { "Id" }));
                }

                // Each old span is removed through the DbSet so its row is marked for deletion.
                // ToList takes a snapshot first, because removing entities can change the
                // navigation collection while it is being enumerated.
                foreach (HolidayDoorGroupTimeSpan timeSpan in record.TimeSpans.ToList())
                {
                    db.HolidayDoorGroupTimeSpans.Remove(timeSpan);
                }
                // Clear empties the in-memory collection, so only the spans added below belong to
                // the record when it is saved.
                record.TimeSpans.Clear();
                foreach (var ts in request.TimeSpans)
                {
                    // Spans are added in request order. UpdateTimeSpans.Validate requires that
                    // order to run from 0 to 1439 without gaps.
                    record.TimeSpans.Add(new HolidayDoorGroupTimeSpan(ts.StartTime,ts.StopTime,ts.Mode));
                }

                // As in the update handler, a failed Validate skips the save and returns null. The
                // removals and additions above are then discarded along with the context.
                if (Validate(record))
                {
                    var changes = db.SaveChanges();

                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
                }

                return null;
            }
        }

        #endregion

        #region Add

        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Holiday_TimeZones)]
        [ServiceMethodDescription("Add a door holiday time zone")]
        [ServiceReturnType(typeof (GenericAddResponse))]
        public object Post(AddDoorHolidayTimeZone request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Partition access is checked for the whole list before any record is built. When
                // the check fails, the handler returns null.
                if (ValidatePartitionSelection(db, request, session, request.PartitionIds, Permissions.Manage_Door_Holiday_TimeZones))
                {
                    foreach (var partId in request.PartitionIds)
                    {
                        // The name check is case-insensitive and runs per partition against rows
                        // already in the database. The same name may therefore exist in different
                        // partitions.
                        if (db.HolidayDoorGroupTimeZones.Where(
                            a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).Any())
                        {
                            // This return comes before SaveChanges. If the name is taken in a
                            // later partition, the copies added for earlier partitions in this
                            // loop are never saved.
                            return ReturnValidationError(Request, Response, request, new ValidationResult(
                                "A Door Holiday TimeZone with this name already exists. Name must be unique",
                                new[] { "Name" }));
                        }
                        // Each partition gets a new record, and new span objects are built for it,
                        // so no span instance is shared between copies.
                        var record = new HolidayDoorGroupTimeZone(request.Name, request.Description) { PartitionId = partId };
                        foreach (var ts in request.TimeSpans)
                        {
                            record.TimeSpans.Add(new HolidayDoorGroupTimeSpan(ts.StartTime, ts.StopTime, ts.Mode));
                        }
                        db.HolidayDoorGroupTimeZones.Add(record);
                        AdminLogFactory.HolidayDoorTimeZoneActivity(db, ActivityType.Add, session, record);
                    }

                    // One SaveChanges commits every copy and every Add activity entry. No
                    // per-partition response is built.
                    db.SaveChanges();

                    return new GenericAddResponse();
                }

                return null;
            }
        }

        #endregion


    }

     #region Supporting Data Classes

    /// <summary>
    /// Wire form of one span, shared by the add and update-spans requests. Times are minutes from
    /// midnight, and the validators below require consecutive spans that end at 1439.
    /// </summary>
    public class DoorTimeSpan
    {
        [Description("Start time of the time span. Range 0 - 1440 (minutes from midnight)")]
        [Required]
        public int StartTime { get; set; }

        [Description("Stop time of the time span. Range 0 - 1440 (minutes from midnight)")]
        [Required]
        public int StopTime { get; set; }

        [Description("Operating mode during this time span")]
        [Required]
        public DoorTimeZoneMode Mode { get; set; }
    }

    #endregion

    #region Add

    /// <summary>
    /// Request body for creating zones. Validate checks the span chain, while the attributes cover
    /// Name, Description and the required lists.
    /// </summary>
    [Route("/api/DoorHolidayTimeZones", "POST")]
    public class AddDoorHolidayTimeZone : IValidatableObject
    {
        /// <summary>
        /// Each listed partition gets its own zone, so two ids create two records with the same
        /// name and spans.
        /// </summary>
        [Required]
        [Description("Unique ids of the partition to add this record too")]
        public int[] PartitionIds { get; set; }

        [Required]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("HolidayDoorGroupTimeZone_Name_Description")]
        [PlaceHolder("HolidayDoorGroupTimeZone_Name_PlaceHolder")]
        [Display(Name = "HolidayDoorGroupTimeZone_Name_Label",ResourceType=typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        public string Name { get; set; }

        [StringLength(255)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("HolidayDoorGroupTimeZone_Description_Description")]
        [PlaceHolder("HolidayDoorGroupTimeZone_Description_PlaceHolder")]
        [Display(Name = "HolidayDoorGroupTimeZone_Description_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        public string Description { get; set; }

        [Required]
         [Description("Timespans within the time zone")]
        public List<DoorTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// Wraps ValidateTimeSpans. Any other object-level rules would be added to this result
        /// list.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();
            result.AddRange(ValidateTimeSpans(validationContext));
            return result;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();

            // A null list and an empty list both fall through to the single "No Timespans were
            // provided" error, which is tied to the TimeSpans field.
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                // The span limit comes from SystemLimitations and is checked separately from the
                // chain. A list that is too long but well-formed still reports this error.
                if (TimeSpans.Count > SystemLimitations.DeviceLimitations.ODMV1Limitations.MaxDoorHolidayTimeZoneTimeSpans)
                {
                    result.Add(
                        new ValidationResult(
                            String.Format("Door Holiday Time Zone only Supports {0} spans but Time Zone contains {1}",
                                          SystemLimitations.DeviceLimitations.ODMV1Limitations.MaxDoorHolidayTimeZoneTimeSpans, TimeSpans.Count)));
                }

                var nextStart = 0;
                var stopTime = 0;
                foreach (var timeSpan in TimeSpans)
                {
                    int startTime = timeSpan.StartTime;

                    // Each span must begin exactly one minute after the previous span's stop, and
                    // the first must begin at 0, so the list has to arrive sorted with no gaps or
                    // overlaps. For example, spans 0-599 and 600-1439 pass, while 0-599 followed
                    // by 601-1439 reports "Expected 600 but Started at 601". A mismatch is
                    // recorded but the loop goes on, so every bad start is reported in one
                    // response.
                    if (startTime != nextStart)
                    {
                        result.Add(
                            new ValidationResult(
                                String.Format(
                                    "Expected a TimeSpan Starting at {0} but TimeSpan Started at {1} this is invalid",
                                    nextStart, startTime)));
                    }

                    stopTime = timeSpan.StopTime;
                    // Adding 1 to the stop makes each stop inclusive. A span 0-599 covers minute
                    // 599, and the next span has to start at 600.
                    nextStart = stopTime + 1;
                }
                // This checks the last span's stop, because stopTime holds the value from the
                // final iteration. Only a stop of exactly 1439 passes, and this check runs even when
                // the count check above has already failed.
                if (stopTime != 1439)
                {
                    result.Add(
                               new ValidationResult(
                                   String.Format("Expected a TimeSpan Stopping at 1439 but TimeSpan Stopped at {0} this is invalid",stopTime)));
                }
            }
            else
            {
                result.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }

            // ValidationResult.Success is null in DataAnnotations, so a passing list holds one
            // null entry instead of being empty.
            if (result.Count == 0)
            {
                result.Add(ValidationResult.Success);
            }

            return result;
        }

    }

    #endregion

    #region UpdateTimeSpans

    /// <summary>
    /// Request body for replacing a zone's spans. The Id comes from the route, and the spans from
    /// the body.
    /// </summary>
    [Route("/api/DoorHolidayTimeZones/{Id}/TimeSpans", "Put")]
    public class UpdateTimeSpans : IValidatableObject
    {
        [Required]
        [Description("Unique id of the door holiday time zone")]
        public int Id { get; set; }

        [Description("Collection of time spans in the time zone")]
        [Required]
        public List<DoorTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// Runs the same checks as AddDoorHolidayTimeZone.Validate, so a span list accepted by one
        /// request is accepted by the other.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();
            result.AddRange(ValidateTimeSpans(validationContext));
            return result;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();

            // A single span 0-1439 passes every check here. An empty list fails before any start
            // or stop is examined.
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                if (TimeSpans.Count > SystemLimitations.DeviceLimitations.ODMV1Limitations.MaxDoorHolidayTimeZoneTimeSpans)
                {
                    result.Add(
                        new ValidationResult(
                            String.Format("Door Holiday Time Zone only Supports {0} spans but Time Zone contains {1}",
                                          SystemLimitations.DeviceLimitations.ODMV1Limitations.MaxDoorHolidayTimeZoneTimeSpans, TimeSpans.Count)));
                }

                var nextStart = 0;
                var stopTime = 0;
                foreach (var timeSpan in TimeSpans)
                {
                    int startTime = timeSpan.StartTime;

                    if (startTime != nextStart)
                    {
                        result.Add(
                            new ValidationResult(
                                String.Format(
                                    "Expected a TimeSpan Starting at {0} but TimeSpan Started at {1} this is invalid",
                                    nextStart, startTime)));
                    }

                    stopTime = timeSpan.StopTime;
                    nextStart = stopTime + 1;
                }
                // Only the last span's stop is compared. For example, spans 0-700 and 701-1200
                // give stopTime 1200 and report "Stopped at 1200".
                if (stopTime != 1439)
                {
                    result.Add(
                               new ValidationResult(
                                   String.Format("Expected a TimeSpan Stopping at 1439 but TimeSpan Stopped at {0} this is invalid",stopTime)));
                }
            }
            else
            {
                result.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }

            // A passing result is a list with one Success entry, not an empty list. This matches
            // the add request.
            if (result.Count == 0)
            {
                result.Add(ValidationResult.Success);
            }

            return result;
        }

    }

    #endregion

    #region Find / Delete / Update / Query

    [Route("/api/DoorHolidayTimeZones/{Id}", "GET")]
    public class FindDoorHolidayTimeZones : GenericFindRequest {}

    [Route("/api/DoorHolidayTimeZones", "GET")]
    [Route("/api/DoorHolidayTimeZones/ByPrivilege/{Permission}", "GET")]
    public class QueryDoorHolidayTimeZones : PermissionBasedGenericPagedRequest<HolidayDoorGroupTimeZone>
    {
        public QueryDoorHolidayTimeZones()
            : base(Permissions.Manage_Door_Holiday_TimeZones)
        {
        }
    }

    [Route("/api/DoorHolidayTimeZones", "DELETE")]
    [Route("/api/DoorHolidayTimeZones/{Id}", "DELETE")]
    public class DeleteDoorHolidayTimeZones : GenericDeleteRequest {}

    [Route("/api/DoorHolidayTimeZones/{Id}", "PUT")]
    public class UpdateDoorHolidayTimeZones : GenericUpdateRequest {}

    #endregion
}
