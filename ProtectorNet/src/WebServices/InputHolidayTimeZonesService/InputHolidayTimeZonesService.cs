namespace ProtectorNet.WebServices.InputHolidayTimeZonesService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;

    using Common.Data;

    using Data;

    using Db;
    using Db.ModelBinder;
    using Db.Validators;

    using Resources;

    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface;

    /// <summary>
    ///     Input Holiday timezones service
    /// </summary>
    [Authenticate]
    [ServiceDescription("Input Holiday Timezone Service", "Manage input holiday time zones")]
    public class InputHolidayTimeZonesService : HCServiceBase
    {
        /// <summary>
        ///     This function will execute when the web service receives a <see cref="QueryInputHolidayTimeZones" />
        ///     object
        /// </summary>
        [ServiceMethodDescription("Query input holiday time zones")]
        [ServiceReturnType(typeof(GenericPagedResponse<HolidayInputGroupTimeZone>))]
        public object Get(QueryInputHolidayTimeZones request)
        {
            // The caller may name another permission through the ByPrivilege route. Without one,
            // this service's own manage permission decides which partitions are visible.
            IAdminSession session = AdminSession;
            var permission = request.Permission ?? Permissions.Manage_Input_Holiday_TimeZones;

            using (var db = new MainDatabaseContext(session))
            {
                // Partition filtering comes before the soft-delete filter and the caller's
                // optional filter, so a filter can never widen results past the partitions the
                // session may see.
                var query =
                    db.HolidayInputGroupTimeZones.FilterByPartitionAccess(session, permission)
                        .FilterSoftDeleted()
                        .OptionalFilter(request.Filter);
                // Results are ordered by Name ascending unless the request sets its own order.
                return DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        ///     This function will execute when the web service receives a <see cref="FindInputHolidayTimeZones" />
        ///     object
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Input_Holiday_TimeZones)]
        [ServiceMethodDescription("Find a specific input holiday time zone")]
        [ServiceReturnType(typeof(GenericFindResponse<HolidayInputGroupTimeZone>))]
        public object Get(FindInputHolidayTimeZones request)
        {
            IAdminSession session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // TimeSpans is loaded eagerly because the context is disposed before the response
                // is serialized, and the spans must already be in memory by then.
                var result =
                    db.HolidayInputGroupTimeZones.Include("TimeSpans")
                        .Where(a => a.Id == request.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Input_Holiday_TimeZones)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                // A missing id, a record in a partition the session cannot manage and a
                // soft-deleted record all give the same error, so the caller cannot tell them
                // apart.
                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult(
                                                     "No Input Holiday Time Zone Found",
                                                     new[] { "Id" }));
                }
                return new GenericFindResponse<HolidayInputGroupTimeZone>(result);
            }
        }

        /// <summary>
        ///     This function will execute when the web service receives a <see cref="DeleteInputHolidayTimeZones" />
        ///     object
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Input_Holiday_TimeZones)]
        [ServiceMethodDescription("Delete a specific input holiday time zone")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteInputHolidayTimeZones request)
        {
            IAdminSession session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // The same lookup rules as Find apply here, so a zone can only be deleted by
                // someone who could also see it.
                var result =
                    db.HolidayInputGroupTimeZones.Where(a => a.Id == request.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Input_Holiday_TimeZones)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult(
                                                     "No Input Holiday Time Zone Found",
                                                     new[] { "Id" }));
                }
                // The zone counts as in use when any holiday that is not soft-deleted has an IO
                // group whose InputTimeZoneId points at it. Links from soft-deleted holidays do
                // not block deletion.
                var anyMatches =
                    db.Holidays.SelectMany(holiday => holiday.HolidayIOGroups,
                                           (holiday, h1) => new { holiday, h1 })
                        .Where(h => h.holiday.DeletedOn == null && h.h1.InputTimeZoneId == result.Id)
                        .Select(h => h.h1)
                        .Any();

                if (anyMatches)
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult(
                                                     "Cannot delete a Input Holiday Time Zone that is in use",
                                                     new[] { "Id" }));
                }
                // The row is only marked deleted, not removed, so existing references stay valid.
                // Queries elsewhere in this service drop it through FilterSoftDeleted.
                result.DoSoftDelete();
                // The activity log entry is added to the same context before SaveChanges, so the
                // delete and its log entry are saved together.
                AdminLogFactory.HolidayInputTimeZoneActivity(db, ActivityType.Delete, session, result);
                // ReSharper disable once AccessToDisposedClosure
                db.SaveChanges();
                return new GenericDeleteResponse();
            }
        }

        /// <summary>
        ///     This function will execute when the web service receives a <see cref="UpdateInputHolidayTimeZones" />
        ///     object
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Input_Holiday_TimeZones)]
        [ServiceMethodDescription("Update a input holiday time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateInputHolidayTimeZones request)
        {
            IAdminSession session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // The same lookup rules as Find apply, so an update can only reach records the
                // session may manage.
                var toUpdate =
                    db.HolidayInputGroupTimeZones.Where(a => a.Id == request.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Input_Holiday_TimeZones)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                if (toUpdate == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult(
                                                     "No Input Holiday Time Zone Found",
                                                     new[] { "Id" }));
                }

                // Properties are bound from the request's property bag. A change to Name is
                // checked first by ValidateUniqueName within the record's partition.
                toUpdate.Bind(
                              request.Properties,
                              db,
                              ModelBinderCustomCheck<HolidayInputGroupTimeZone>.Create(a => a.Name,
                                                                                       ValidateUniqueName));
                // Changes are collected and logged before SaveChanges, while the context still
                // holds both the original and the current values.
                AdminLogFactory.HolidayInputTimeZoneActivity(db, ActivityType.Modify, session, toUpdate,
                                                             FindChanges<HolidayInputGroupTimeZone, int>(db, toUpdate.Id, a => a.Entity.Id));
                // When validation fails, nothing is saved and the method returns null. The
                // validation response is left to Validate.
                if (Validate(toUpdate))
                {
                    var updates = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = updates, Id = request.Id };
                }
            }
            return null;
        }


        /// <summary>
        ///     Validate that the new name is unique
        /// </summary>
        /// <param name="db">DB connection</param>
        /// <param name="record">Record to check validity upon</param>
        /// <param name="property">Name of the property being checked</param>
        /// <param name="value">New value that maybe be assigned to the field</param>
        /// <returns>Success if the check passes</returns>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, HolidayInputGroupTimeZone record,
                                                    System.Reflection.PropertyInfo property, object value)
        {
            // A value that is null or not a string skips the uniqueness check and counts as
            // success.
            var newName = value as string;
            if (newName != null)
            {
                // Both sides are lower-cased, so "Night" and "night" count as the same name. Only
                // zones in the same partition that are not soft-deleted are compared.
                newName = newName.ToLower();
                if (db.HolidayInputGroupTimeZones.Any(a => a.PartitionId == record.PartitionId
                                                           && a.Id != record.Id
                                                           && a.DeletedOn == null
                                                           && a.Name.ToLower() == newName))
                {
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }
            return ValidationResult.Success;
        }

        /// <summary>
        ///     Update a time zones spans
        /// </summary>
        /// <param name="request">Update request</param>
        /// <returns>The response</returns>
        [RequiresAccessToAnyPartition(Permissions.Manage_Input_Holiday_TimeZones)]
        [ServiceMethodDescription("Update time spans within a input holiday time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateTimeSpans request)
        {
            IAdminSession session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // TimeSpans is included so the existing spans are loaded and can be deleted below.
                var toUpdate =
                    db.HolidayInputGroupTimeZones.Include("TimeSpans")
                        .Where(a => a.Id == request.Id)
                        .FilterByPartitionAccess(session, Permissions.Manage_Input_Holiday_TimeZones)
                        .FilterSoftDeleted()
                        .FirstOrDefault();
                if (toUpdate == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult(
                                                     "No Input Holiday Time Zone Found",
                                                     new[] { "Id" }));
                }

                // Each old span is removed through its own set so it is deleted from the database.
                // Clearing the navigation collection alone could leave rows without a parent.
                // ToList takes a copy because removing items changes the collection while it is
                // being looped over.
                foreach (var timeSpan in toUpdate.TimeSpans.ToList())
                {
                    db.HolidayInputGroupTimeSpans.Remove(timeSpan);
                }

                // The collection is emptied so the new spans replace the old ones completely
                // rather than being added after them.
                toUpdate.TimeSpans.Clear();

                // Spans are added in request order. The request's own validation has already
                // checked that this order runs from 0 and has no gaps.
                foreach (var timeSpan in request.TimeSpans)
                {
                    toUpdate.TimeSpans.Add(new HolidayInputGroupTimeSpan(timeSpan.StartTime, timeSpan.StopTime,
                                                                         timeSpan.Mode));
                }

                // When validation fails, nothing is saved. Removed and added spans stay pending in
                // a context that is then disposed.
                if (Validate(toUpdate))
                {
                    var updates = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = updates, Id = request.Id };
                }
            }
            return null;
        }

        /// <summary>
        ///     This function will execute when the web service receives a <see cref="AddInputHolidayTimeZone" />
        ///     object
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Input_Holiday_TimeZones)]
        [ServiceMethodDescription("Add a input holiday time zone")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddInputHolidayTimeZone request)
        {
            var readablePermission = Permissions.Manage_Input_Holiday_TimeZones.ToString();
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Every requested partition must pass this check before any record is created.
                if (ValidatePartitionSelection(db, request, session, request.PartitionIds,
                                               Permissions.Manage_Input_Holiday_TimeZones))
                {
                    var partitionIds = request.PartitionIds;
                    // One separate zone is created per partition, each with its own copy of the
                    // spans.
                    foreach (var partId in partitionIds)
                    {
                        // Names are compared without regard to case, within one partition,
                        // ignoring soft-deleted zones. The first clash returns before SaveChanges,
                        // so no partition gets the record.
                        if (db.HolidayInputGroupTimeZones.Any(a => a.PartitionId == partId
                                                                   && a.DeletedOn == null
                                                                   && a.Name.ToLower() == request.Name.ToLower()))
                        {
                            return ReturnValidationError(Request, Response, request,
                                                         new ValidationResult(
                                                             "A Input Holiday TimeZone with this name already exists. Name must be unique",
                                                             new[] { "Name" }));
                        }
                        var newRec = new HolidayInputGroupTimeZone(request.Name, request.Description)
                                     {
                                         PartitionId = partId
                                     };
                        foreach (var timeSpan in request.TimeSpans)
                        {
                            newRec.TimeSpans.Add(new HolidayInputGroupTimeSpan(timeSpan.StartTime, timeSpan.StopTime,
                                                                               timeSpan.Mode));
                        }
                        // Each new record is logged through the context as it is added. The single
                        // SaveChanges below writes all partitions and their log entries together.
                        db.HolidayInputGroupTimeZones.Add(newRec);
                        AdminLogFactory.HolidayInputTimeZoneActivity(db, ActivityType.Add, session, newRec);
                    }
                    // GenericAddResponse carries no ids, even when several records were created.
                    db.SaveChanges();
                    return new GenericAddResponse();
                }
            }
            return null;
        }
    }

    /// <summary>
    ///     When passing an input time zone in a service call
    /// </summary>
    public class InputTimeSpan
    {
        /// <summary>
        ///     Gets/Sets the start time of the time span in minutes from midnight.
        /// </summary>
        [Description("Start time of the time span. Range 0 - 1440 (minutes from midnight)")]
        [Required]
        public int StartTime { get; set; }

        /// <summary>
        ///     Gets/sets the stop time of the time span in minutes from midnight.
        /// </summary>
        [Description("Stop time of the time span. Range 0 - 1440 (minutes from midnight)")]
        [Required]
        public int StopTime { get; set; }

        /// <summary>
        ///     Gets/sets the operating mode during the time span.
        /// </summary>
        [Description("Operating mode during this time span")]
        [Required]
        public InputTimeZoneMode Mode { get; set; }
    }

    /// <summary>
    ///     Service to add a new input holiday time zone
    /// </summary>
    [Route("/api/InputHolidayTimeZones", "POST")]
    public class AddInputHolidayTimeZone : IValidatableObject
    {
        /// <summary>
        ///     Unique ids of the partitions to add the record to
        /// </summary>
        [Required]
        [Description("Unique ids of the partition to add this record too")]
        public int[] PartitionIds { get; set; }

        /// <summary>
        ///     Gets/sets the name of the time zone.
        /// </summary>
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [FieldDescription("HolidayInputGroupTimeZone_Name_Description")]
        [PlaceHolder("HolidayInputGroupTimeZone_Name_PlaceHolder")]
        [Display(Name = "HolidayInputGroupTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"',
            '~', ',')]
        public string Name { get; set; }

        /// <summary>
        ///     Gets/sets the description of the time zone.
        /// </summary>
        [StringLength(255)]
        [FieldDescription("HolidayInputGroupTimeZone_Description_Description")]
        [PlaceHolder("HolidayInputGroupTimeZone_Description_PlaceHolder")]
        [Display(Name = "HolidayInputGroupTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"',
            '~', ',')]
        public string Description { get; set; }

        /// <summary>
        ///     Gets the time spans for this time zone.
        /// </summary>
        [Required]
        [Description("Collection of time spans in the time zone")]
        public List<InputTimeSpan> TimeSpans { get; set; }

        /// <summary>
        ///     Validate this object calling the implementing class specific Validate function
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>List of validation failures (if any)</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var returnValue = new List<ValidationResult>();
            returnValue.AddRange(ValidateTimeSpans(validationContext));
            return returnValue;
        }


        /// <summary>
        ///     This function will validate the time spans within a input holiday time zone record
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Enumeration of validation results (can be empty)</returns>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var returnValue = new List<ValidationResult>();
            if (TimeSpans != null
                && TimeSpans.Count > 0)
            {
                // Having more than five spans adds an error but does not stop checking, so the
                // order errors below are still reported in the same response.
                if (TimeSpans.Count > SystemLimitations.DeviceLimitations.IO8Limitations.MaxInputHolidayTimeZoneTimeSpans)
                {
                    returnValue.Add(
                        new ValidationResult(string.Format(
                            "Input Holiday Time Zone only Supports {0} spans but Time Zone contains {1}",
                            SystemLimitations.DeviceLimitations.IO8Limitations.MaxInputHolidayTimeZoneTimeSpans,
                            TimeSpans.Count)));
                }
                // The first span must start at minute 0. Every later span must start one minute
                // after the previous span's stop. For example, 0–599 followed by 600–1439 passes,
                // while 0–599 followed by 599–1439 fails because 600 was expected.
                var startTime = 0;
                var endTime = 0;

                foreach (var span in TimeSpans)
                {
                    var start = span.StartTime;
                    if (start != startTime)
                    {
                        returnValue.Add(new ValidationResult(string.Format(
                            "Expected a TimeSpan Starting at {0} but TimeSpan Started at {1} this is invalid",
                            startTime, start)));
                    }
                    // Stop times are not compared with start times here. Only how each span links
                    // to the next one is checked.
                    endTime = span.StopTime;
                    startTime = endTime + 1;
                }

                // The last span's stop must be exactly 1439.
                if (endTime != 1439)
                {
                    returnValue.Add(new ValidationResult(string.Format(
                        "Expected a TimeSpan Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", endTime)));
                }
            }
            else
            {
                // A null list and an empty list give the same error, tied to the TimeSpans field.
                returnValue.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }
            // ValidationResult.Success is added only when no errors were found, so callers always
            // receive at least one entry.
            if (returnValue.Count == 0)
            {
                returnValue.Add(ValidationResult.Success);
            }
            return returnValue;
        }
    }

    /// <summary>
    ///     Class to add or update time spans
    /// </summary>
    [Route("/api/InputHolidayTimeZones/{Id}/TimeSpans", "Put")]
    public class UpdateTimeSpans : IValidatableObject
    {
        /// <summary>
        ///     Unique id of the input holiday time zone
        /// </summary>
        [Required]
        [Description("Unique id of the input holiday time zone")]
        public int Id { get; set; }

        /// <summary>
        ///     Gets the time spans for this time zone.
        /// </summary>
        [Description("Collection of time spans in the time zone")]
        [Required]
        public List<InputTimeSpan> TimeSpans { get; set; }

        /// <summary>
        ///     Validate this object calling the implementing class specific Validate function
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>List of validation failures (if any)</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var returnValue = new List<ValidationResult>();
            returnValue.AddRange(ValidateTimeSpans(validationContext));
            return returnValue;
        }


        /// <summary>
        ///     This function will validate the time spans within a input holiday time zone record
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Enumeration of validation results (can be empty)</returns>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var returnValue = new List<ValidationResult>();
            if (TimeSpans != null
                && TimeSpans.Count > 0)
            {
                // More than five spans adds an error but checking goes on, so the order errors
                // below are reported as well.
                if (TimeSpans.Count > SystemLimitations.DeviceLimitations.IO8Limitations.MaxInputHolidayTimeZoneTimeSpans)
                {
                    returnValue.Add(
                        new ValidationResult(string.Format(
                            "Input Holiday Time Zone only Supports {0} spans but Time Zone contains {1}",
                            SystemLimitations.DeviceLimitations.IO8Limitations.MaxInputHolidayTimeZoneTimeSpans,
                            TimeSpans.Count)));
                }
                // The first span must start at 0, and each later span must start at the previous
                // stop plus 1. For example, 0–719 then 720–1439 passes.
                var startTime = 0;
                var endTime = 0;

                foreach (var span in TimeSpans)
                {
                    var start = span.StartTime;
                    if (start != startTime)
                    {
                        returnValue.Add(new ValidationResult(string.Format(
                            "Expected a TimeSpan Starting at {0} but TimeSpan Started at {1} this is invalid",
                            startTime, start)));
                    }
                    // Only how spans link to each other is checked here. A stop earlier than its
                    // own start is not looked at.
                    endTime = span.StopTime;
                    startTime = endTime + 1;
                }

                // The last stop must be exactly 1439.
                if (endTime != 1439)
                {
                    returnValue.Add(new ValidationResult(string.Format(
                        "Expected a TimeSpan Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", endTime)));
                }
            }
            else
            {
                // A null list and an empty list are both rejected with this message.
                returnValue.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }
            if (returnValue.Count == 0)
            {
                // Success is returned only when the list of errors is empty, so the result always
                // has at least one entry.
                returnValue.Add(ValidationResult.Success);
            }
            return returnValue;
        }
    }

    /// <summary>
    ///     Service to find an input holiday time zone
    /// </summary>
    [Route("/api/InputHolidayTimeZones/{Id}", "GET")]
    public class FindInputHolidayTimeZones : GenericFindRequest
    {
    }

    /// <summary>
    ///     Service to query input holiday time zones
    /// </summary>
    [Route("/api/InputHolidayTimeZones", "GET")]
    [Route("/api/InputHolidayTimeZones/ByPrivilege/{Permission}", "GET")]
    public class QueryInputHolidayTimeZones : PermissionBasedGenericPagedRequest<HolidayInputGroupTimeZone>
    {
        /// <summary>
        ///     Ctor assigning default permissions
        /// </summary>
        public QueryInputHolidayTimeZones()
            : base(Permissions.Manage_Input_Holiday_TimeZones)
        {
        }
    }

    /// <summary>
    ///     Service to delete a input holiday time zone
    /// </summary>
    [Route("/api/InputHolidayTimeZones", "DELETE")]
    [Route("/api/InputHolidayTimeZones/{Id}", "DELETE")]
    public class DeleteInputHolidayTimeZones : GenericDeleteRequest
    {
    }

    /// <summary>
    ///     Service to update a input holiday time zone
    /// </summary>
    [Route("/api/InputHolidayTimeZones/{Id}", "PUT")]
    public class UpdateInputHolidayTimeZones : GenericUpdateRequest
    {
    }
}
