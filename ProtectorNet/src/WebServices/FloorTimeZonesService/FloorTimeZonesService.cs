/*
 * Serves endpoints to list, fetch, add, rename, re-span and delete floor time zones, which are
 * named sets of per-day minute ranges each with an operating mode. Every method opens its own
 * MainDatabaseContext for the signed-in admin. Lookups by Id share one filter chain (Id, partition
 * access under Manage_Floor_TimeZones, not soft-deleted) and return a validation error when
 * nothing matches. Updates are saved only after Validate accepts the entity, and names are kept
 * unique, ignoring case, within a partition on both add and rename. AddFloorTimeZone carries the
 * add request and checks that each supplied day's spans cover the day without gaps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common;
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.FloorTimeZonesService
{
    /// <summary>
    /// Every endpoint needs an authenticated session, since each reads AdminSession for partition
    /// filtering and logging.
    /// </summary>
    [Authenticate]
    [ServiceDescription("Floor Time Zones Service", "Manage floor timezones")]
    public class FloorTimeZonesService : HCServiceBase
    {
        [ServiceMethodDescription("Query floor time zones")]
        [ServiceReturnType(typeof(GenericPagedResponse<FloorTimeZone>))]
        public object Get(QueryFloorTimeZones request)
        {
            var admin = AdminSession;
            // The caller may choose which permission the partition filter uses. When none is given
            // it falls back to Manage_Floor_TimeZones.
            Permissions client = request.Permission ?? Permissions.Manage_Floor_TimeZones;
            using (var db = new MainDatabaseContext(admin))
            {
                // Filter is optional, so an empty filter still returns every accessible,
                // non-deleted zone in the admin's partitions.
                var query = db.FloorTimeZones
                    .FilterByPartitionAccess(admin, client)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);

                // Name ascending is passed as the OrderByDefinition handed to the paging helper.
                return this.DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_TimeZones)]
        [ServiceMethodDescription("Find a specific floor time zone")]
        [ServiceReturnType(typeof(GenericFindResponse<FloorTimeZone>))]
        public object Get(FindFloorTimeZones request)
        {
            var admin = AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                // TimeSpans is eagerly included so the returned zone carries its spans after the
                // context is disposed.
                var result = db.FloorTimeZones
                    .Include("TimeSpans")
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(admin, Permissions.Manage_Floor_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (result == null)
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Time Zone Found"));

                return new GenericFindResponse<FloorTimeZone>(result);
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_TimeZones)]
        [ServiceMethodDescription("Delete a specific floor time zone")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteFloorTimeZones request)
        {
            var admin = AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                var result = db.FloorTimeZones
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(admin, Permissions.Manage_Floor_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (result == null)
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Time Zone Found"));

                // Deletion is refused while any non-deleted floor of this customer still points at
                // the zone. Deleted floors do not block it.
                if ( db.Floors
                    .BindCustomer(admin.CustomerId)
                    .FilterSoftDeleted()
                    .Where(a => a.FloorTimeZoneId == result.Id)
                    .Any())
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Cannot delete a Floor Time Zone that is in use", new[] { "Id" }));
                }

                // The zone is marked deleted rather than removed, so the earlier FilterSoftDeleted
                // calls hide it from later lookups.
                result.DoSoftDelete();

                // The log call receives the same context before SaveChanges, so it runs against
                // the same unit of work as the soft delete.
                AdminLogFactory.FloorTimeZoneActivity(db, ActivityType.Delete, admin, result);
                db.SaveChanges();

                return new GenericDeleteResponse();
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_TimeZones)]
        [ServiceMethodDescription("Update a specific floor time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateFloorTimeZones request)
        {
            var admin = AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                var result = db.FloorTimeZones
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(admin, Permissions.Manage_Floor_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (result == null)
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Time Zone Found"));

                // Applies only the properties named in request.Properties to the loaded entity.
                // Name changes go through ValidateUniqueName.
                ProtectorNet.Db.ModelBinder.ModelBinder.Bind(result, request.Properties, db,
                    ModelBinderCustomCheck<FloorTimeZone>.Create(f => f.Name, ValidateUniqueName)
                );

                // FindChanges runs before SaveChanges, while the binder's edits are still pending
                // in the context, so the log can see old and new values.
                AdminLogFactory.FloorTimeZoneActivity(db, ActivityType.Modify, admin, result, FindChanges<FloorTimeZone, int>(db, result.Id, m => m.Entity.Id));

                // When Validate rejects the entity, SaveChanges is skipped, so neither the edits
                // nor the log entry are written, and null is returned.
                if (Validate(result))
                {
                    var changes = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
                }
                
                return null;
            }
        }

        /// <summary>
        /// Rejects a rename that would duplicate another live zone's name in the same partition.
        /// Case is ignored, so renaming to "Lobby" fails when a zone named "lobby" exists there. A
        /// non-string value skips the check.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, FloorTimeZone record, System.Reflection.PropertyInfo property, object value)
        {
            var newName = value as string;
            
            if (newName != null)
            {
                newName = newName.ToLower();

                // The record being renamed is excluded, so setting a zone's own current name
                // again is not a clash.
                if (db.FloorTimeZones
                    .Where(f => f.Id != record.Id &&
                                f.PartitionId == record.PartitionId &&
                                f.DeletedOn == null &&
                                f.Name.ToLower() == newName)
                    .Any())
                {
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }

            return ValidationResult.Success;
        }
        
        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_TimeZones)]
        [ServiceMethodDescription("Update timespans within a floor time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateTimeSpans request)
        {
            var admin = AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                // TimeSpans must be loaded here so the existing spans can be deleted before the
                // new set is added.
                var result = db.FloorTimeZones
                    .Include("TimeSpans")
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(admin, Permissions.Manage_Floor_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (result == null)
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Time Zone Found"));

                // ToList copies the spans first, because removing them from the set while
                // enumerating the live collection would change it mid-loop.
                foreach (var span in result.TimeSpans.ToList())
                    db.FloorTimeSpans.Remove(span);

                // Removing from the set and clearing the collection together replace the whole
                // span list. Nothing from the old list survives.
                result.TimeSpans.Clear();

                // The new spans are copied as given. Their continuity is not checked here, only
                // through Validate on the zone below.
                foreach (var newSpanRequest in request.TimeSpans)
                {
                    result.TimeSpans.Add(new Db.FloorTimeSpan(newSpanRequest.DayOfWeek, newSpanRequest.StartTime, newSpanRequest.StopTime, newSpanRequest.Mode));
                }

                if (Validate(result))
                {
                    var changes = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
                }

                return null;
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_TimeZones)]
        [ServiceMethodDescription("Add a floor time zone")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddFloorTimeZone request)
        {
            Permissions client = Permissions.Manage_Floor_TimeZones;
            client.ToString();
            var admin = AdminSession;
            using (var db = new MainDatabaseContext(admin))
            {
                // ValidatePartitionSelection must accept every requested partition before any
                // record is created.
                if (ValidatePartitionSelection(db, request, admin, request.PartitionIds, Permissions.Manage_Floor_TimeZones))
                {
                    // A separate zone, with its own copy of the spans, is created for each
                    // partition id.
                    foreach (int partId in request.PartitionIds)
                    {
                        //Block the user from the condition of duplicating floor time zone(s) with the same name, in the same partition
                        if (db.FloorTimeZones.Where(f => f.PartitionId == partId &&
                                                         f.DeletedOn == null &&
                                                         f.Name.ToLower() == request.Name.ToLower()).Any())
                        {
                            // Returning here skips SaveChanges, so zones already added for earlier
                            // partitions in this request are discarded too.
                            return ReturnValidationError(Request, Response, request,
                                new ValidationResult("A Floor Time Zone with this name already exists. Name must be unique", new[] { "Name" }));
                        }
                        
                        var newRecord = new FloorTimeZone(request.Name, request.Description)
                        {
                            PartitionId = partId
                        };

                        foreach (var timeSpan in request.TimeSpans)
                        {
                            newRecord.TimeSpans.Add(new Db.FloorTimeSpan(timeSpan.DayOfWeek, timeSpan.StartTime, timeSpan.StopTime, timeSpan.Mode));
                        }

                        db.FloorTimeZones.Add(newRecord);

                        AdminLogFactory.FloorTimeZoneActivity(db, ActivityType.Add, admin, newRecord);
                    }

                    // One SaveChanges writes every new zone and its log entries together.
                    db.SaveChanges();

                    return new GenericAddResponse();
                }

                return null;
            }
        }
    }

    /// <summary>
    /// Times are whole minutes from midnight. The validator below expects each day's spans to run
    /// back to back, with no gaps, from 0 up to 1439.
    /// </summary>
    public class FloorTimeSpan
    {

        [Required]
        [Description("Start time of the time span. Range 0 - 1440 (minutes from midnight)")]
        public int StartTime { get; set; }

        /// <summary>
        /// StopTime is inclusive, since the validator expects the next span on the same day to
        /// start at StopTime + 1.
        /// </summary>
        [Required]
        [Description("End time of the time span")]
        public int StopTime { get; set; }

        [Required]
        [Description("Operating mode of the time span")]
        public FloorTimeZoneMode Mode { get; set; }

        [Required]
        [Description("Day of the week the time span applies to")]
        public DayOfWeek DayOfWeek { get; set; }
    }

    [Route("/api/FloorTimeZones", "POST")]
    public class AddFloorTimeZone : IValidatableObject
    {
        /// <summary>
        /// Each id yields its own zone in Post, so the same name and spans are duplicated per
        /// partition.
        /// </summary>
        [Required]
        [Description("Unique Ids of the partitions to add this floor time zone to")]
        public int[] PartitionIds { get; set; }

        [Required]
        [DataMember]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("FloorTimeZone_Name_Description")]
        [PlaceHolder("FloorTimeZone_Name_PlaceHolder")]
        [Display(Name = "FloorTimeZone_Name_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        public string Name { get; set; }

        [DataMember]
        [StringLength(255)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("FloorTimeZone_Description_Description")]
        [PlaceHolder("FloorTimeZone_Description_PlaceHolder")]
        [Display(Name = "FloorTimeZone_Description_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        public string Description { get; set; }

        [Required]
        public List<FloorTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// Only the time-span rules are checked at object level. Field rules come from the
        /// attributes above.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();

            result.AddRange(ValidateTimeSpans(validationContext));
            
            return result;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            ///split them up on the days
            ///each day must match up with the end of the previous timespan
            var timeSpansByDay = TimeSpans
                                .GroupBy(a => a.DayOfWeek)
                                .OrderBy(a => (int)a.Key);

            // Counts days that reached 1439, starting at Sunday and stopping at Saturday. Once it
            // is at Saturday, the next span reaching 1439 ends that day's loop early.
            var lastDayProcessed = DayOfWeek.Sunday;
            
            var result = new List<ValidationResult>();
         
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var group in timeSpansByDay)
                {
                    var currentSpans = group.OrderBy(a => a.StartTime);
                    var loopStartTime = 0;
                    var loopEndTime = 0;
                    
                    // Exceeding the per-day span limit is reported, but the continuity checks
                    // still run for that day.
                    if (currentSpans.Count() > SystemLimitations.DeviceLimitations.ElevatorV1Limitations.MaxFloorTimeZoneTimeSpans)
                    {
                        result.Add(new ValidationResult(String.Format("Floor Time Zone only Supports {0} spans but Time Zone for {1} contains {2}", SystemLimitations.DeviceLimitations.ElevatorV1Limitations.MaxFloorTimeZoneTimeSpans, group.Key, currentSpans.Count())));
                    }

                    foreach (var span in currentSpans)
                    {
                        var spanStart = span.StartTime;
                        
                        // Each span must start one minute after the previous stop. The first must
                        // start at 0. For example, spans 0–59 and 60–1439 pass, but 0–59 followed
                        // by 61–1439 is reported.
                        if (spanStart != loopStartTime)
                        {
                            result.Add(new ValidationResult(String.Format("Expected a TimeSpan on {2} Starting at {0} but TimeSpan Started at {1} this is invalid", loopStartTime, spanStart, span.DayOfWeek)));
                        }

                        loopEndTime = span.StopTime;

                        // Once a day reaches 1439, that day is complete.
                        if (loopEndTime >= 1439)
                        {
                            if (lastDayProcessed < DayOfWeek.Saturday)
                                lastDayProcessed++;
                            else
                                break;  //if its saturday stop, we are done with any additional processing
                        }
                        
                        // Example: Monday spans 0–59 and 60–1439. The first starts at the expected
                        // 0 and sets the expected start to 60. The second matches 60 and stops at
                        // 1439, so the day is complete.
                        loopStartTime = loopEndTime + 1; //loop startTime ends up always +1 a loops endtime (so on the loop number 2, we start at 60)
                    }
                    
                    // A day whose last stop is below 1439 leaves the end of the day uncovered and
                    // is reported.
                    if (loopEndTime != 1439)
                    {
                        // For example, a last span stopping at 1200 produces "Expected a TimeSpan
                        // on Monday Stopping at 1439 but TimeSpan Stopped at 1200".
                        result.Add(new ValidationResult(String.Format("Expected a TimeSpan on {1} Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", loopEndTime, group.Key)));
                        loopEndTime = 0; //reset it since its a mismatch
                    }
                }
            }
            else
            {
                result.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }

            // ValidationResult.Success is null, so a passing check returns a single-item list
            // containing null rather than an empty list.
            if (result.Count == 0)
                result.Add(ValidationResult.Success);

            return result;
        }
    }
}
