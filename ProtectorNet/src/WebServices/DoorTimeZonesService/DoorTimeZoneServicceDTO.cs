/*
 * Defines the ServiceStack request objects for the door time zone API, each bound to its HTTP
 * routes by Route attributes. A time zone is a list of DoorTimeSpan entries, each a minute range
 * on one weekday with a mode. AddDoorTimeZone and UpdateTimeSpans both implement
 * IValidatableObject with the same span checks. Spans are grouped by weekday and sorted by start,
 * and must chain from minute 0 to 1439 with no gap or overlap, at most 40 per day. Validation
 * collects every error instead of stopping at the first. The other requests add no members: they
 * set their routes, and QueryDoorTimeZones also sets a permission, inheriting the rest from shared
 * base requests.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.DoorTimeZonesService
{

    /// <summary>
    /// One interval on one weekday. The validators read StartTime and StopTime as minutes with
    /// StopTime inclusive, so a single span covering a whole day runs 0 to 1439.
    /// </summary>
    public class DoorTimeSpan
    {
        [Description("Start time of the time span. Range 0 - 1440 (minutes from midnight)")]
        [Required]
        public int StartTime { get; set; }

        /// <summary>
        /// The validators require the last span of each supplied day to stop at exactly 1439, and
        /// the next span on that day to start at this value plus one.
        /// </summary>
        [Description("End time of the time span")]
        [Required]
        public int StopTime { get; set; }

        [Description("Operating mode of the time span")]
        [Required]
        public DoorTimeZoneMode Mode { get; set; }

        [Description("Day of the week the time span applies to")]
        [Required]
        public System.DayOfWeek DayOfWeek { get; set; }
    }

    [Route("/api/DoorTimeZones", "POST")]
    public class AddDoorTimeZone : IValidatableObject
    {
        [Required]
        [Description("Unique Ids of the partitions to add this door time zone to")]
        public int[] PartitionIds { get; set; }

        [Display(Name = "DoorTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("DoorTimeZone_Name_Description")]
        [DataMember]
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [ProtectorNet.Db.Validators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [PlaceHolder("DoorTimeZone_Name_PlaceHolder")]
        public string Name { get; set; }

        [Display(Name = "DoorTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("DoorTimeZone_Description_Description")]
        [DataMember]
        [StringLength(255)]
        [ProtectorNet.Db.Validators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [PlaceHolder("DoorTimeZone_Description_PlaceHolder")]
        public string Description { get; set; }

        [Description("Timespans within the time zone")]
        [Required]
        public List<DoorTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// Validate forwards to ValidateTimeSpans and returns its results unchanged.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var returnData = new List<ValidationResult>();
            returnData.AddRange(ValidateTimeSpans(validationContext));
            return returnData;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // Ordering by the enum's integer value visits Sunday (0) through Saturday (6). Only
            // weekdays that appear in the list get a group, so a week with no Tuesday spans raises
            // no error for Tuesday.
            var timeSpans = TimeSpans.GroupBy(a => a.DayOfWeek).OrderBy(a => (int) a.Key);
            // currentDay only counts the spans that reach the end of a day. It is never compared
            // with a group's key.
            var currentDay = System.DayOfWeek.Sunday;
            var returnValue = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var dayTimeSpans in timeSpans)
                {
                    var spans = dayTimeSpans.OrderBy(a => a.StartTime);
                    // Both pointers reset for every day, so each day's first span must start at
                    // minute 0.
                    int startPointer = 0;
                    int endPointer = 0;
                    // Exceeding 40 spans adds an error, but that day's spans are still checked
                    // below.
                    if (spans.Count() > 40u)
                    {
                        returnValue.Add(
                            new ValidationResult(
                                string.Format(
                                    "Door Time Zone only Supports {0} spans but Time Zone for {1} contains {2}",
                                    40u, dayTimeSpans.Key, spans.Count())));
                    }
                    foreach (var timeSpan in spans)
                    {
                        var currentStart = timeSpan.StartTime;
                        // Each span must begin one minute after the previous span's StopTime, so
                        // StopTime is inclusive. For example, spans 0-599 and 600-1439 chain with
                        // no gap, while 0-599 followed by 601-1439 is reported.
                        if (currentStart != startPointer)
                        {
                            // Overlaps and duplicate starts fail here too. With 0-599 followed by
                            // 500-1439, the second span was expected at 600.
                            returnValue.Add(
                                new ValidationResult(
                                    string.Format(
                                        "Expected a TimeSpan on {2} Starting at {0} but TimeSpan Started at {1} this is invalid",
                                        startPointer, currentStart, timeSpan.DayOfWeek)));
                        }
                        endPointer = timeSpan.StopTime;
                        // 1439 is the stop minute that counts as reaching the end of the day. A
                        // span that reaches it advances currentDay, which is shared across all
                        // days and stops advancing at Saturday.
                        if (endPointer >= 1439)
                        {
                            // The break skips any later spans of this day. The end-of-day check
                            // below still runs, using the stop value just read.
                            if (currentDay >= System.DayOfWeek.Saturday)break;
                            currentDay += 1;
                        }
                        // With a stop of 599, the next span on this day is expected to start at
                        // 600.
                        startPointer = endPointer + 1;
                    }
                    // A day whose last span stops before 1439 leaves the end of that day
                    // uncovered. The message names the day before the group's key, so a Monday
                    // group is reported as Sunday.
                    if (endPointer != 1439)
                    {
                        returnValue.Add(
                            new ValidationResult(
                                string.Format(
                                    "Expected a TimeSpan on {1} Stopping at 1439 but TimeSpan Stopped at {0} this is invalid",
                                    endPointer, (System.DayOfWeek) ((int) dayTimeSpans.Key -1))));
                        endPointer = 0;
                    }

                }
            }
            else
            {
                // The error is tied to the TimeSpans member name so it can be reported against
                // that field.
                returnValue.Add(new ValidationResult("No Timespans were provided", new string[] {"TimeSpans"}));
            }
            // When nothing failed, the list holds only ValidationResult.Success, so the method
            // never returns an empty list.
            if(returnValue.Count == 0) returnValue.Add(ValidationResult.Success);
            return returnValue;
        }
    }

    /// <summary>
    /// Replaces the spans of the time zone whose Id comes from the route. Validate applies the same
    /// rules as AddDoorTimeZone.
    /// </summary>
    [Route("/api/DoorTimeZones/{Id}/TimeSpans", "Put")]
    public class UpdateTimeSpans : IValidatableObject
    {
        [Required]
        [Description("Unique id of the associated door time zone")]
        public int Id { get; set; }

        [Description("Timespans within the time zone")]
        [Required]
        public List<DoorTimeSpan> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var returnData = new List<ValidationResult>();
            returnData.AddRange(ValidateTimeSpans(validationContext));
            return returnData;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // The same chaining check as in AddDoorTimeZone. Trace: Sunday 0-599 and 600-1439 plus
            // Monday 0-1439 give no errors. Monday 0-1200 alone gives one error, because
            // endPointer 1200 is not 1439.
            var timeSpans = TimeSpans.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
            var currentDay = System.DayOfWeek.Sunday;
            var returnValue = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var dayTimeSpans in timeSpans)
                {
                    var spans = dayTimeSpans.OrderBy(a => a.StartTime);
                    int startPointer = 0;
                    int endPointer = 0;
                    // More than 40 spans on one day is reported, and checking of that day
                    // continues.
                    if(spans.Count() > 40u)
                    {
                        returnValue.Add(
                            new ValidationResult(
                                string.Format(
                                    "Door Time Zone only Supports {0} spans but Time Zone for {1} contains {2}",
                                    40u, dayTimeSpans.Key, spans.Count())));
                    }
                    foreach (var timeSpan in spans)
                    {
                        var currentStart = timeSpan.StartTime;
                        if(currentStart != startPointer)
                        {
                            returnValue.Add(
                                new ValidationResult(
                                    string.Format(
                                        "Expected a TimeSpan on {2} Starting at {0} but TimeSpan Started at {1} this is invalid",
                                        startPointer, currentStart,timeSpan.DayOfWeek)));
                        }
                        endPointer = timeSpan.StopTime;
                        // Any stop of 1439 or more advances the shared currentDay counter, up to
                        // Saturday.
                        if(endPointer >= 1439)
                        {
                            if (currentDay >= System.DayOfWeek.Saturday) break;
                            currentDay += 1;
                        }
                        startPointer = endPointer + 1;
                    }
                    // A stop that is not exactly 1439, either short of it or past it, adds an
                    // end-of-day error for this group.
                    if (endPointer != 1439)
                    {
                        returnValue.Add(
                            new ValidationResult(
                                string.Format(
                                    "Expected a TimeSpan on {1} Stopping at 1439 but TimeSpan Stopped at {0} this is invalid",
                                    endPointer, (System.DayOfWeek)((int)dayTimeSpans.Key -1))));
                        endPointer = 0;
                    }
                    
                }
            }
            else
            {
                 // Both a null and an empty TimeSpans list are meant to end here, with the error
                 // bound to TimeSpans.
                 returnValue.Add(new ValidationResult("No Timespans were provided",new string[]{"TimeSpans"}));
            }
            // With no errors, the caller receives a single ValidationResult.Success entry.
            if (returnValue.Count == 0) returnValue.Add(ValidationResult.Success);
            return returnValue;
        }
    }

    /// <summary>
    /// GET with an Id in the path. The class declares no members of its own.
    /// </summary>
    [Route("/api/DoorTimeZones/{Id}", "GET")]
    public class FindDoorTimeZones : GenericFindRequest
    {

    }

    /// <summary>
    /// Listing and permission-filtered listing share this type. The second route also takes
    /// Permission from the path.
    /// </summary>
    [Route("/api/DoorTimeZones", "GET")]
    [Route("/api/DoorTimeZones/ByPrivilege/{Permission}", "GET")]
    public class QueryDoorTimeZones : PermissionBasedGenericPagedRequest<DoorTimeZone>
    {
        /// <summary>
        /// Passes Permissions.Manage_Door_TimeZones to the paged base request.
        /// </summary>
        public QueryDoorTimeZones()
            : base(Permissions.Manage_Door_TimeZones)
        {
        }
    }


    /// <summary>
    /// DELETE is accepted both with and without an Id in the path. The class declares no members of
    /// its own.
    /// </summary>
    [Route("/api/DoorTimeZones", "DELETE")]
    [Route("/api/DoorTimeZones/{Id}", "DELETE")]
    public class DeleteDoorTimeZones : GenericDeleteRequest
    {

    }

    /// <summary>
    /// PUT on the time zone itself. Span changes go through the UpdateTimeSpans route instead.
    /// </summary>
    [Route("/api/DoorTimeZones/{Id}", "PUT")]
    public class UpdateDoorTimeZones : GenericUpdateRequest
    {

    }
}
