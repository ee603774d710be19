/*
 * Exposes authenticated ServiceStack endpoints to query, find, delete, rename and re-span user
 * holiday time zones, each limited to partitions where the session holds the manage permission.
 * Every handler opens a MainDatabaseContext for the session and narrows HolidayUserGroupTimeZones
 * by partition access and soft-delete state. Writing handlers then change the tracked entity, make
 * an audit call and finish with one SaveChanges. Adding never creates rows: it revives a
 * soft-deleted record in each requested partition, so a partition with no deleted record cannot
 * take a new zone. The request classes below carry routes and field rules; the add and time-span
 * requests also check that the spans cover the day from 0 to 1439.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.WebServices;
using ProtectorNet.Common.Data;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.UserHolidayTimeZonesService
{
    /// <summary>
    /// Authenticate applies to every handler. Handlers other than the paged query also carry
    /// RequiresAccessToAnyPartition, and they still filter each lookup by partition access
    /// themselves.
    /// </summary>
    [Authenticate]
    [ServiceDescription("User Holiday Timezone Service", "Manage user holiday time zones")]
    public class UserHolidayTimeZonesService : HCServiceBase
    {
        [ServiceMethodDescription("Query user holiday time zones")]
        [ServiceReturnType(typeof(GenericPagedResponse<HolidayUserGroupTimeZone>))]
        public object Get(QueryUserHolidayTimeZones request)
        {
            IAdminSession adminSession = AdminSession;
            // The ByPrivilege route can supply Permission. When it is null, the manage permission
            // is used, so the query returns records visible under whichever permission was chosen.
            Permissions permission = request.Permission ?? Permissions.Manage_User_Holiday_TimeZones;

            using (MainDatabaseContext db = new MainDatabaseContext(adminSession))
            {
                // Only an IQueryable is composed here, so filtering runs in the database. It must
                // be consumed before the using block disposes db.
                IQueryable<HolidayUserGroupTimeZone> items =
                    db.HolidayUserGroupTimeZones
                    .FilterByPartitionAccess(adminSession, permission)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);

                // Name ascending is passed to DefaultPagedResponse as the default ordering.
                return DefaultPagedResponse(items, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [ServiceMethodDescription("Find a specific user holiday time zone")]
        [ServiceReturnType(typeof(GenericFindResponse<HolidayUserGroupTimeZone>))]
        [RequiresAccessToAnyPartition(Permissions.Manage_User_Holiday_TimeZones)]
        public object Get(FindUserHolidayTimeZones request)
        {
            IAdminSession adminSession = AdminSession;

            using (MainDatabaseContext db = new MainDatabaseContext(adminSession))
            {
                // TimeSpans is eager-loaded so the returned zone carries its spans. A record that
                // exists but lies in an inaccessible partition, or is soft-deleted, yields null
                // here, just like an unknown Id.
                HolidayUserGroupTimeZone timeZone =
                    db.HolidayUserGroupTimeZones
                    .Include("TimeSpans")
                    .Where(a=>a.Id == request.Id)
                    .FilterByPartitionAccess(adminSession, Permissions.Manage_User_Holiday_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (timeZone == null)
                {
                    // The error is attached to the Id member, so a caller can't tell a missing
                    // record from one it may not see.
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Holiday Time Zone Found", new[] { "Id" }));
                }

                return new GenericFindResponse<HolidayUserGroupTimeZone>(timeZone);
            }
        }

        [ServiceMethodDescription("Delete a specific user holiday time zone")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_User_Holiday_TimeZones)]
        public object Delete(DeleteUserHolidayTimeZones request)
        {
            IAdminSession adminSession = AdminSession;

            using (MainDatabaseContext db = new MainDatabaseContext(adminSession))
            {
                // Spans are not included because the delete only needs the zone itself and its Id.
                HolidayUserGroupTimeZone timeZone =
                    db.HolidayUserGroupTimeZones
                    .Where(a=>a.Id == request.Id)
                    .FilterByPartitionAccess(adminSession, Permissions.Manage_User_Holiday_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (timeZone == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Holiday Time Zone Found", new[] { "Id" }));
                }
				
				//Check if usergroup holiday timezone is in use
				if (
					db.Holidays
					.SelectMany(holiday => holiday.HolidayUserGroups, (holiday, h1) => new {holiday, h1})
					.Where(h => h.holiday.DeletedOn == null
						&& h.h1.TimeZoneId == timeZone.Id)
					.Select(h => h.h1).Any())
                {
                    // Only holidays whose DeletedOn is null count as users. A zone referenced only
                    // by deleted holidays can still be deleted.
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Cannot delete a User Holiday Time Zone that is in use", new[] { "Id" }));
                }

                // No Remove is issued, so the row stays. Post later revives rows with DeletedOn
                // set, which makes deleted zones the pool that new zones are drawn from.
                timeZone.DoSoftDelete();

                // Save audit log
                AdminLogFactory.HolidayUserTimeZoneActivity(db, ActivityType.Delete, adminSession, timeZone, null);

                // One SaveChanges persists the soft delete together with whatever the audit call
                // staged on db.
                db.SaveChanges();
                return new GenericDeleteResponse();
            }
        }

        [ServiceMethodDescription("Update a user holiday time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_User_Holiday_TimeZones)]
        public object Put(UpdateUserHolidayTimeZones request)
        {
            IAdminSession adminSession = AdminSession;

            using (MainDatabaseContext db = new MainDatabaseContext(adminSession))
            {
                HolidayUserGroupTimeZone timeZone =
                    db.HolidayUserGroupTimeZones
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(adminSession, Permissions.Manage_User_Holiday_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (timeZone == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Holiday Time Zone Found", new[] { "Id" }));
                }

                // Copies the request's property values onto the tracked entity. The Name property
                // gets ValidateUniqueName as an extra check during binding.
                ModelBinder.Bind(timeZone, request.Properties, db, ModelBinderCustomCheck<HolidayUserGroupTimeZone>.Create(a => a.Name, new ModelBinderCustomCheck<HolidayUserGroupTimeZone>.ValidCheck(ValidateUniqueName)));

                // Save audit log 
                AdminLogFactory.HolidayUserTimeZoneActivity(db, ActivityType.Modify, adminSession, timeZone, FindChanges<HolidayUserGroupTimeZone, int>(db, timeZone.Id, a => a.Entity.Id));

                // FindChanges runs before SaveChanges, so the audit sees the bound but unsaved
                // values. When Validate returns false nothing is saved and the method returns
                // null.
                if (Validate(timeZone))
                {
                    // Changes is the count SaveChanges reports for the entries it wrote.
                    int changes = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
                }

                return null;
            }
        }

        /// <summary>
        /// Matches the ValidCheck delegate used in Put. A value that isn't a string, including
        /// null, passes. Otherwise it fails when another live record in the same partition has the
        /// name ignoring case. Example: with "Weekend" in partition 3, renaming another partition-3
        /// record to "WEEKEND" fails, while the same name in partition 4 passes.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, HolidayUserGroupTimeZone record, PropertyInfo property, Object value)
        {
            string newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();

                // The comparison is case-insensitive. The record being edited is excluded, so
                // resubmitting its current name in any casing is accepted.
                if (db.HolidayUserGroupTimeZones.Any(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName))
                {
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }
            // Returns the library's Success value, which ModelBinder treats as the pass result.
            return ValidationResult.Success;
        }

        [ServiceMethodDescription("Update time spans within a user holiday time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_User_Holiday_TimeZones)]
        public object Put(UpdateTimeSpans request)
        {
            IAdminSession adminSession = AdminSession;

            using (MainDatabaseContext db = new MainDatabaseContext(adminSession))
            {
                // TimeSpans must be loaded here because the loop below removes the existing spans
                // one by one.
                HolidayUserGroupTimeZone timeZone =
                    db.HolidayUserGroupTimeZones.Include("TimeSpans")
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(adminSession, Permissions.Manage_User_Holiday_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (timeZone == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Holiday Time Zone Found", new[] { "Id" }));
                }
                
                // ToList copies the spans before the loop, so removing them doesn't change the
                // collection being enumerated. Removing through the DbSet deletes the old span
                // rows rather than just unlinking them from the zone.
                foreach (HolidayUserGroupTimeSpan span in timeZone.TimeSpans.ToList())
                {
                    db.HolidayUserGroupTimeSpans.Remove(span);
                }
                timeZone.TimeSpans.Clear();
                // The spans are replaced wholesale in request order; there is no per-span edit.
                // Each new span takes start, stop and mode directly from the request.
                foreach (UserTimeSpan span in request.TimeSpans)
                {
                    timeZone.TimeSpans.Add(new HolidayUserGroupTimeSpan(span.StartTime, span.StopTime, span.Mode));
                }

                // Unlike the rename path, this handler makes no audit call. On a false result
                // nothing is saved and null is returned.
                if (Validate(timeZone))
                {
                    int changes = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
                }

                return null;
            }
        }

        [ServiceMethodDescription("Add a user holiday time zone")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_User_Holiday_TimeZones)]
        public object Post(AddUserHolidayTimeZone request)
        {
            IAdminSession adminSession;
            Permissions permission = Permissions.Manage_User_Holiday_TimeZones;
            permission.ToString();
            adminSession = AdminSession;
            using (MainDatabaseContext db = new MainDatabaseContext(adminSession))
            {
                // Validate partition-in-request access
                if (ValidatePartitionSelection(db, request, adminSession, request.PartitionIds, Permissions.Manage_User_Holiday_TimeZones))
                {
                    // Partitions are handled in request order. Any error returns before the final
                    // SaveChanges, so records revived for earlier partitions in the same request
                    // are dropped with the context.
                    foreach (int partId in request.PartitionIds)
                    {
                        // The name check ignores case and only considers live records of this one
                        // partition. The same name may exist in other partitions.
                        if (db.HolidayUserGroupTimeZones.Any(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("A User Holiday Time Zone with this name already exists. Name must be unique", new[] { "Name" }));
                        }
                        
			            // Reuse a free (deleted) record of the partition instead of adding a new one.
                        HolidayUserGroupTimeZone tzone = db.HolidayUserGroupTimeZones.Include("TimeSpans").Where(a => a.DeletedOn != null && a.PartitionId == partId).FirstOrDefault();
                        // There is no deleted record left in this partition to revive. The error
                        // names no member, so it applies to the request as a whole.
                        if (tzone == null)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("No User Holiday Time Zones are available in partition", new string[] { }));
                        }

                        // The reused record may still hold spans from its former life. They are
                        // deleted the same way Put(UpdateTimeSpans) does it.
                        foreach(HolidayUserGroupTimeSpan span in tzone.TimeSpans.ToList()) 
                        {
                            db.HolidayUserGroupTimeSpans.Remove(span);
                        }
                        tzone.TimeSpans.Clear();

                        foreach (UserTimeSpan span in request.TimeSpans)
                        {
                            tzone.TimeSpans.Add(new HolidayUserGroupTimeSpan(span.StartTime, span.StopTime, span.Mode));
                        }

                        // Clearing DeletedOn revives the record, and name and description are
                        // overwritten. The record keeps its existing Id and PartitionId.
                        tzone.DeletedOn = null;
                        tzone.Name = request.Name;
                        tzone.Description = request.Description;

                        // Audit logging
			            AdminLogFactory.HolidayUserTimeZoneActivity(db, ActivityType.Add, adminSession, tzone, null);
                    }

                    // A single save covers every partition's revived record and its spans.
                    db.SaveChanges();
                    return new GenericAddResponse();
                }
                // Reached when ValidatePartitionSelection returns false; nothing is saved.
                return null;
            }
        }
    }

        /// <summary>
        /// Times are minutes from midnight with an inclusive stop. The span validators require each
        /// next start to be the previous stop plus 1 and the last stop to be 1439, as in 0-599 then
        /// 600-1439.
        /// </summary>
        public class UserTimeSpan
        {
            [Required]
            [Description("Start time of the time span. Range 0 - 1440 (minutes from midnight)")]
            public int StartTime { get; set; }

            [Required]
            [Description("Stop time of the time span. Range 0 - 1440 (minutes from midnight)")]
            public int StopTime { get; set; }

            /// <summary>
            /// Mode applies for the whole span and is copied unchanged into the stored
            /// HolidayUserGroupTimeSpan.
            /// </summary>
            [Required]
            [Description("Operating mode during this time span")]
            public UserTimeZoneMode Mode { get; set; }
        }

        /// <summary>
        /// One request can add the same zone to several partitions, reusing a deleted record in
        /// each. Name must be 2 to 60 characters without any listed character.
        /// </summary>
        [Route("/api/UserHolidayTimeZones", "POST")]
        public class AddUserHolidayTimeZone : IValidatableObject
        {
            [Required]
            [Description("Unique ids of the partition to add this record too")]
            public int[] PartitionIds { get; set; }

            [Required]
            [StringLength(60, MinimumLength = 2)]
            [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
            [FieldDescription("HolidayUserGroupTimeZone_Name_Description")]
            [PlaceHolder("HolidayUserGroupTimeZone_Name_PlaceHolder")]
            [Display(Name = "HolidayUserGroupTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
            public string Name { get; set; }

            [StringLength(255)]
            [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
            [FieldDescription("HolidayUserGroupTimeZone_Description_Description")]
            [PlaceHolder("HolidayUserGroupTimeZone_Description_PlaceHolder")]
            [Display(Name = "HolidayUserGroupTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
            public string Description { get; set; }

            [Required]
            public List<UserTimeSpan> TimeSpans { get; set; }

            /// <summary>
            /// Only the time span rules are checked here. The attribute rules on the properties are
            /// separate from this method.
            /// </summary>
            public IEnumerable<ValidationResult> Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
            {
                List<ValidationResult> results = new List<ValidationResult>();
                results.AddRange(ValidateTimeSpans(validationContext));
                return results;
            }

            /// <summary>
            /// Every rule is checked and every failure collected. For example, more than four spans
            /// adds an error but the walk still continues. A null or empty list gives one error on
            /// TimeSpans.
            /// </summary>
            private IEnumerable<ValidationResult> ValidateTimeSpans(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
            {
                List<ValidationResult> results = new List<ValidationResult>();

                if (TimeSpans != null && TimeSpans.Count > 0)
                {
                    if (TimeSpans.Count > 4)
                    {
                        results.Add(new ValidationResult(String.Format("User Holiday Time Zone only Supports {0} spans but Time Zone contains {1}", 4u, TimeSpans.Count)));
                    }

                    int expectedTimeSpanStart = 0;
                    int endTime = 0;
                    // Each start must equal the previous stop plus 1, and the first must be 0.
                    // Example: spans 0-599 and 601-1439 report "Expected 600 but started at 601".
                    foreach (UserTimeSpan timeSpan in TimeSpans)
                    {
                        int startTime = timeSpan.StartTime;
                        if (startTime != expectedTimeSpanStart)
                        {
                            results.Add(new ValidationResult(String.Format("Expected a TimeSpan  Starting at {0} but TimeSpan Started at {1} this is invalid", expectedTimeSpanStart, startTime)));
                        }

                        endTime = timeSpan.StopTime;
                        expectedTimeSpanStart = endTime + 1; // Ensure tha the next timespan starts at the end of the previous timespan
                    }

                    // Spans must stop at exactly 1439. Example: spans 0-599 and 600-1439 pass, but
                    // a last span ending at 1200 or 1440 fails.
                    if (endTime != 1439)
                    {
                        results.Add(new ValidationResult(String.Format("Expected a TimeSpan Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", endTime)));
                    }
                }
                else
                {
                    results.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
                }

                // ValidationResult.Success is null, so a passing request returns a one-element
                // list holding null.
                if (results.Count == 0)
                {
                    results.Add(ValidationResult.Success);
                }

                return results;
            }
        }

        /// <summary>
        /// The span rules here are a copy of AddUserHolidayTimeZone's, so any change to them must
        /// be made in both classes. Id comes from the route.
        /// </summary>
        [Route("/api/UserHolidayTimeZones/{Id}/TimeSpans", "PUT")]
        public class UpdateTimeSpans : IValidatableObject
        {
            [Required] 
            [Description("Unique id of the door holiday time zone")]
            public Int32 Id { get; set; }

            [Required]
            [Description("Collection of time spans in the time zone")]
            public List<UserTimeSpan> TimeSpans { get; set; }

            /// <summary>
            /// Runs the same span rules as the add request, over the replacement span list.
            /// </summary>
            public IEnumerable<ValidationResult> Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
            {
                List<ValidationResult> results = new List<ValidationResult>();
                results.AddRange(ValidateTimeSpans(validationContext));
                return results;
            }

            /// <summary>
            /// Same contiguity walk as in the add request: the first span starts at 0 and each
            /// later start follows the previous stop by 1.
            /// </summary>
            private IEnumerable<ValidationResult> ValidateTimeSpans(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
            {
                List<ValidationResult> results = new List<ValidationResult>();

                if (TimeSpans != null && TimeSpans.Count > 0)
                {
                    if (TimeSpans.Count > 4)
                    {
                        results.Add(new ValidationResult(String.Format("User Holiday Time Zone only Supports {0} spans but Time Zone contains {1}", 4u, TimeSpans.Count)));
                    }

                    int expectedTimeSpanStart = 0;
                    int endTime = 0;
                    foreach (UserTimeSpan timeSpan in TimeSpans)
                    {
                        int startTime = timeSpan.StartTime;
                        if (startTime != expectedTimeSpanStart)
                        {
                            results.Add(new ValidationResult(String.Format("Expected a TimeSpan  Starting at {0} but TimeSpan Started at {1} this is invalid", expectedTimeSpanStart, startTime)));
                        }

                        endTime = timeSpan.StopTime;
                        expectedTimeSpanStart = endTime + 1; // Ensure tha the next timespan starts at the end of the previous timespan
                    }

                    // As in the add request, the last span must stop at exactly 1439, so a final
                    // stop of 1440 fails.
                    if (endTime != 1439)
                    {
                        results.Add(new ValidationResult(String.Format("Expected a TimeSpan Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", endTime)));
                    }
                }
                else
                {
                    results.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
                }

                if (results.Count == 0)
                {
                    results.Add(ValidationResult.Success);
                }

                return results;
            }
        }

        /// <summary>
        /// Id comes from the {Id} segment; Get(FindUserHolidayTimeZones) returns the zone with its
        /// spans.
        /// </summary>
        [Route("/api/UserHolidayTimeZones/{Id}", "GET")]
        public class FindUserHolidayTimeZones : GenericFindRequest
        {
        }

        /// <summary>
        /// The second route fills Permission from the path, and Get uses it in place of the manage
        /// permission.
        /// </summary>
        [Route("/api/UserHolidayTimeZones", "GET")]
        [Route("/api/UserHolidayTimeZones/ByPrivilege/{Permission}", "GET")]
        public class QueryUserHolidayTimeZones : PermissionBasedGenericPagedRequest<HolidayUserGroupTimeZone>
        {
            /// <summary>
            /// Passes the manage permission to the base constructor.
            /// </summary>
            public QueryUserHolidayTimeZones() : base(Permissions.Manage_User_Holiday_TimeZones) { }
        }

        /// <summary>
        /// The route without {Id} relies on ServiceStack filling Id from the query string or body.
        /// </summary>
        [Route("/api/UserHolidayTimeZones", "DELETE")]
        [Route("/api/UserHolidayTimeZones/{Id}", "DELETE")]
        public class DeleteUserHolidayTimeZones : GenericDeleteRequest
        {
        }

        /// <summary>
        /// Put binds this request's Properties onto the stored record, with Name checked by
        /// ValidateUniqueName.
        /// </summary>
        [Route("/api/UserHolidayTimeZones/{Id}", "PUT")]
        public class UpdateUserHolidayTimeZones : GenericUpdateRequest
        {
        }
}
