/*
 * Exposes user time zones as authenticated ServiceStack endpoints to list, fetch, delete, rename
 * and edit, replace time spans, and add them. Each handler opens a MainDatabaseContext for the
 * admin session and looks the row up through the Manage_User_TimeZones partition filter and the
 * soft-delete filter. A miss returns a validation error, and rows whose CustomerIdentifier is 0
 * are refused for edits and deletes. Adding creates no row: in each requested partition it
 * reclaims a soft-deleted row, replaces its spans and revives it. AddUserTimeZone checks that each
 * day's spans tile the day from minute 0 to 1439.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.UserTimeZonesService
{
    #region Service

    [Authenticate]
    [ServiceDescription("User time zones service", "Manage user time zones")]
    public class UserTimeZonesService : HCServiceBase
    {
        #region Queries
        [ServiceMethodDescription("Query user time zones")]
        [ServiceReturnType(typeof(GenericPagedResponse<UserTimeZone>))]
        public object Get(QueryUserTimeZones request)
        {
            var session = AdminSession;

            // When the request gives no permission, listing falls back to Manage_User_TimeZones. A
            // caller-supplied permission decides which partitions are visible.
            var permission = request.Permission ?? Permissions.Manage_User_TimeZones;

            using (var db = new MainDatabaseContext(session))
            {
                // Filters are chained on one query, so partition, soft-delete and the optional
                // request filter are applied together before paging.
                var timeZones = db.UserTimeZones.FilterByPartitionAccess(session, permission).FilterSoftDeleted().OptionalFilter(request.Filter);

                // Results are paged with Name ascending as the default ordering.
                return DefaultPagedResponse(timeZones, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_User_TimeZones)]
        [ServiceMethodDescription("Find a specific user time zone")]
        [ServiceReturnType(typeof(GenericFindResponse<UserTimeZone>))]
        public object Get(FindUserTimeZones request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // TimeSpans is loaded eagerly here because the context is disposed when the using
                // block ends, and the response must carry the spans.
                var timeZone =
                        db.UserTimeZones.Include("TimeSpans")
                          .Where(a => a.Id == request.Id)
                          .FilterByPartitionAccess(session, Permissions.Manage_User_TimeZones)
                          .FilterSoftDeleted()
                          .FirstOrDefault();
                
                if (timeZone == null)
                {
                    return ReturnValidationError(Request, Response, request, new[] {new ValidationResult("No User Time Zone Found", new[] {"Id"})});
                }

                return new GenericFindResponse<UserTimeZone>(timeZone);
            }
        }

        #endregion

        #region Deletion

        [RequiresAccessToAnyPartition(Permissions.Manage_User_TimeZones)]
        [ServiceMethodDescription("Delete a user time zone")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteUserTimeZones request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var tz = db.UserTimeZones
                           .Where(a => a.Id == request.Id)
                           .FilterByPartitionAccess(session, Permissions.Manage_User_TimeZones)
                           .FilterSoftDeleted()
                           .FirstOrDefault();

                if (tz == null)
                {
                    return ReturnValidationError(Request, Response, request, new[] {new ValidationResult("No User Time Zone Found", new[] {"Id"})});
                }

                // A CustomerIdentifier of 0 marks a row that this service refuses to delete;
                // Put(UpdateUserTimeZones) and Put(UpdateTimeSpans) make the same check.
                if (tz.CustomerIdentifier == 0)
                {
                    return ReturnValidationError(Request, Response, request, new[] {new ValidationResult(string.Format("User Time Zone {0} is reserved and may not be edited or deleted", tz.Name), new[] {"Id"})});
                }

                // Only access privilege groups whose DeletedOn is null count as users of the zone.
                // These are deferred queries, and each Any() call runs one.
                var inUse = db.AccessPrivilegeGroups.Where(apg => apg.ReadersAssigned.Select(apga => new {apg, apga}).Any(a => a.apg.DeletedOn == null && a.apga.UserTimeZoneId == tz.Id));

                // Floor assignments are queried only when no reader assignment was found, because
                // one match is enough to block the delete.
                if (!inUse.Any())
                {
                    inUse = db.AccessPrivilegeGroups.Where(apg => apg.FloorsAssigned.Select(apga => new {apg, apga}).Any(a => a.apg.DeletedOn == null && a.apga.UserTimeZoneId == tz.Id));
                }

                if (inUse.Any())
                {
                    return ReturnValidationError(Request, Response, request, new[] {new ValidationResult("Cannot delete a User Time Zone that is in use", new[] {"Id"})});
                }

                // The row is only marked deleted, not removed. Post(AddUserTimeZone) later reuses
                // such rows.
                tz.DoSoftDelete();

                // The activity log is written through the same context before SaveChanges, so it
                // is saved in the same call as the soft delete.
                AdminLogFactory.UserTimeZoneActivity(db, ActivityType.Delete, session, tz);
                db.SaveChanges();

                return new GenericDeleteResponse();
            }
        }

        #endregion

        #region Update

        [RequiresAccessToAnyPartition(Permissions.Manage_User_TimeZones)]
        [ServiceMethodDescription("Update a user time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateUserTimeZones request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var timezone = db.UserTimeZones
                                 .Where(a => a.Id == request.Id)
                                 .FilterByPartitionAccess(session, Permissions.Manage_User_TimeZones)
                                 .FilterSoftDeleted().FirstOrDefault();

                if (timezone == null)
                {
                    return ReturnValidationError(Request, Response, request, new[] {new ValidationResult("No User Time Zone Found", new[] {"Id"})});
                }

                if (timezone.CustomerIdentifier == 0)
                {
                    return ReturnValidationError(Request, Response, request, new[] {new ValidationResult(string.Format("User Time Zone {0} is reserved and may not be edited or deleted", timezone.Name), new[] {"Id"})});
                }

                // Only the properties listed in request.Properties are bound onto the entity. Name
                // also goes through ValidateUniqueName, so renames are checked against the
                // partition.
                ModelBinder.Bind(timezone, request.Properties, db, new[] {ModelBinderCustomCheck<UserTimeZone>.Create(a => a.Name, ValidateUniqueName)});

                // FindChanges runs after binding and before SaveChanges, while the edits are still
                // pending in the context, so the log entry reflects them.
                AdminLogFactory.UserTimeZoneActivity(db, ActivityType.Modify, session, timezone, FindChanges<UserTimeZone, int>(db, timezone.Id, a => a.Entity.Id));

                // When Validate fails, the method returns null without calling SaveChanges, and
                // the bound edits are discarded with the context.
                if (Validate(timezone))
                {
                    var changes = db.SaveChanges();

                    return new GenericUpdateResponse {Changes = changes, Id = request.Id};
                }
                return null;
            }
        }

        /// <summary>
        /// Names are compared without regard to case, among the time zones in the same partition
        /// that are not deleted. The record being edited is left out, so resubmitting its current
        /// name in any casing is accepted.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, UserTimeZone record, System.Reflection.PropertyInfo property, object value)
        {
            string newName = value as string;

            if (newName != null)
            {
                newName = newName.ToLower();
                // Lower-casing both sides makes the match case-insensitive; for example, "Night"
                // conflicts with an existing live "NIGHT" in the same partition.
                if (db.UserTimeZones.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).Any())
                {
                    return new ValidationResult("The Name specified is already in use", new[] {"Name"});
                }
            }

            return ValidationResult.Success;
        }

        #endregion

        #region Time Spans

        [RequiresAccessToAnyPartition(Permissions.Manage_User_TimeZones)]
        [ServiceMethodDescription("Update time spans in a user time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateTimeSpans request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var timezone = db.UserTimeZones
                                 .Include("TimeSpans")
                                 .Where(a => a.Id == request.Id)
                                 .FilterByPartitionAccess(session, Permissions.Manage_User_TimeZones)
                                 .FilterSoftDeleted()
                                 .FirstOrDefault();

                if (timezone == null)
                {
                    return ReturnValidationError(Request, Response, request, new[] {new ValidationResult("No User Time Zone Found", new[] {"Id"})});
                }

                if (timezone.CustomerIdentifier == 0)
                {
                    return ReturnValidationError(Request, Response, request, new[] {new ValidationResult(string.Format("User Time Zone {0} is reserved and may not be edited or deleted", timezone.Name), new[] {"Id"})});
                }

                // The spans are copied with ToList first, because removing them from the DbSet
                // while enumerating the live navigation collection would change it mid-loop.
                foreach (var span in timezone.TimeSpans.ToList())
                {
                    db.UserTimeSpans.Remove(span);
                }

                // Removing from UserTimeSpans deletes the rows, and clearing the collection
                // detaches them from the zone. The request's spans then replace the whole set
                // rather than merging with it.
                timezone.TimeSpans.Clear();

                foreach (var timespan in request.TimeSpans)
                {
                    timezone.TimeSpans.Add(new Db.UserTimeSpan(timespan.DayOfWeek, timespan.StartTime, timespan.StopTime, timespan.Mode));
                }
                 
                if (Validate(timezone))
                {
                    var changes = db.SaveChanges();

                    return new GenericUpdateResponse {Changes = changes, Id = request.Id};
                }
                return null;
            }
        }

        #endregion

        #region Add

        [RequiresAccessToAnyPartition(Permissions.Manage_User_TimeZones)]
        [ServiceMethodDescription("Add a user time zone")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddUserTimeZone request)
        {
            var PERM = Permissions.Manage_User_TimeZones;
            PERM.ToString();

            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Nothing below runs unless the caller passes ValidatePartitionSelection for every
                // requested partition under Manage_User_TimeZones.
                if (ValidatePartitionSelection(db, request, session, request.PartitionIds, Permissions.Manage_User_TimeZones))
                {
                    // Partitions are handled one at a time. An error in a later partition returns
                    // before SaveChanges, so the rows changed for earlier partitions are not saved
                    // either.
                    foreach (var partId in request.PartitionIds)
                    {
                        // Uniqueness is case-insensitive and counts only live rows in this
                        // partition, the same rule ValidateUniqueName applies on update.
                        if (db.UserTimeZones.Where(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).Any())
                        {
                            return ReturnValidationError(Request, Response, request, new[] {new ValidationResult("A User Time Zone with this name already exists. Name must be unique", new[] {"Name"})});
                        }

                        // Adding draws on soft-deleted rows already in the partition. Any one of
                        // them becomes the new zone, and when none is left the add fails with an
                        // error.
                        var timezone = db.UserTimeZones.Include("TimeSpans").Where(a => a.DeletedOn != null && a.PartitionId == partId).FirstOrDefault();

                        if (timezone == null)
                        {
                            return ReturnValidationError(Request, Response, request, new[] { new ValidationResult("No User Time Zones are available in partition", new string[0]) });
                        }

                        // Old spans of the reclaimed row are deleted and replaced with the
                        // request's spans, as in Put(UpdateTimeSpans).
                        foreach (var span in timezone.TimeSpans.ToList())
                        {
                            db.UserTimeSpans.Remove(span);
                        }

                        timezone.TimeSpans.Clear();

                        foreach (var timespan in request.TimeSpans)
                        {
                            timezone.TimeSpans.Add(new Db.UserTimeSpan(timespan.DayOfWeek, timespan.StartTime, timespan.StopTime, timespan.Mode));
                        }

                        // Setting DeletedOn to null revives the row: the live-row checks in this
                        // service all test DeletedOn == null.
                        timezone.DeletedOn = null;
                        timezone.Name = request.Name;
                        timezone.Description = request.Description;

                        AdminLogFactory.UserTimeZoneActivity(db, ActivityType.Add, session, timezone);
                    }

                    // A single SaveChanges persists the zones for every partition together, along
                    // with their log entries.
                    db.SaveChanges();

                    return new GenericAddResponse();
                }

                return null;
            }
        }
        #endregion
    }

    #region Supporting Classes

    /// <summary>
    /// One span of a user time zone as sent in requests; it is converted to Db.UserTimeSpan when
    /// saved. ValidateTimeSpans treats StopTime as the last minute covered, so the next span on
    /// that day must start at StopTime + 1.
    /// </summary>
    public class UserTimeSpan
    {
        [Required]
        [Description("Start time of the time span. Range 0 - 1440 (minutes from midnight)")]
        public int StartTime { get; set; }

        [Required]
        [Description("Stop time of the time span. Range 0 - 1440 (minutes from midnight)")]
        public int StopTime { get; set; }

        [Required]
        [Description("The mode of the timespan")]
        public UserTimeZoneMode Mode { get; set; }

        [Required]
        [Description("The day of the week the timespan occurs")]
        public DayOfWeek DayOfWeek { get; set; }
    }
    #endregion


    #region Add

    [Route("/api/UserTimeZones", "POST")]
    public class AddUserTimeZone : IValidatableObject
    {
        [Required]
        [Description("Unique id the partitions this time zone should be created in")]
        public int[] PartitionIds { get; set; }

        [Required]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("UserTimeZone_Name_Description")]
        [PlaceHolder("UserTimeZone_Name_PlaceHolder")]
        [Display(Name = "UserTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Name of the user time zone")]
        public string Name { get; set; }

        [StringLength(255)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("UserTimeZone_Description_Description")]
        [PlaceHolder("UserTimeZone_Description_PlaceHolder")]
        [Display(Name = "UserTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Description of the user time zone")]
        public string Description { get; set; }

        [Required]
        [Description("Timespans contained within the time zone")]
        public List<UserTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// Called through IValidatableObject; only the time spans are checked here, while the
        /// attributes cover Name, Description and the required lists.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            results.AddRange(ValidateTimeSpans(validationContext));

            return results;
        }

        /// <summary>
        /// Spans are grouped by day, and each day is checked on its own: at most eight spans, and
        /// in start order they must run without gap or overlap from 0 to 1439. Days with no spans
        /// form no group and are not checked.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var grouped = (TimeSpans ?? new List<UserTimeSpan>()).GroupBy(a => a.DayOfWeek);

            // expectedDay is declared outside the group loop, so it advances across all days as
            // spans reach the end of a day.
            DayOfWeek expectedDay = DayOfWeek.Sunday;

            // 1439 is the last minute of a day (0 to 1439); a stop at or past it counts as
            // reaching the end of the day.
            const int minutesInDay = 1439;

            List<ValidationResult> results = new List<ValidationResult>();

            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var group in grouped)
                {
                    var timespans = group.OrderBy(a => a.StartTime);

                    var lastStop = 0;
                    var stop = 0;

                    const int MAX_SPANS = 8;

                    // Exceeding the limit adds an error but does not stop the continuity checks
                    // for that day.
                    if (timespans.Count() > MAX_SPANS)
                    {
                        results.Add(new ValidationResult(string.Format("User Time Zone only Supports {0} zones but Time Zone for {1} contains {2}", MAX_SPANS, group.Key, timespans.Count())));
                    }

                    foreach (var span in timespans)
                    {
                        var start = span.StartTime;

                        // lastStop starts at 0, so the first span of a day must start at 0. Each
                        // later start must equal the previous stop plus one: spans 0–599 and
                        // 600–1439 pass, while 0–599 and 601–1439 fail at 601.
                        if (start != lastStop)
                        {
                            results.Add(new ValidationResult(string.Format("Expected a TimeSpan on {2} Starting at {0} but TimeSpan Started at {1} this is invalid", lastStop, start, span.DayOfWeek)));
                        }

                        if ((stop = span.StopTime) >= minutesInDay)
                        {
                            // Once expectedDay has reached Saturday, a span ending the day leaves
                            // the loop without updating lastStop.
                            if (expectedDay >= DayOfWeek.Saturday)
                            {
                                break;
                            }
                            else
                            {
                                expectedDay++;
                            }
                        }

                        // Plus one because StopTime is inclusive; after 0–599, the next span must
                        // begin at 600.
                        lastStop = stop + 1;
                    }

                    // stop holds the last span's StopTime, so a day whose final span ends before
                    // 1439, such as 0–1200, gets an error.
                    if (stop < minutesInDay)
                    {
                        results.Add(new ValidationResult(string.Format("Expected a TimeSpan on {1} Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", stop, group.Key - 1)));
                        stop = 0;
                    }
                }
            }
            else
            {
                // A null or empty span list yields this single error and skips the per-day checks.
                results.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }

            // When no check failed, the list holds ValidationResult.Success as its single entry.
            if (results.Count == 0)
            {
                results.Add(System.ComponentModel.DataAnnotations.ValidationResult.Success);
            }

            return results; 
        }
    }

    #endregion
    #endregion
}
