/*
 * Defines the ServiceStack request messages for the output time zone API: create, replace spans,
 * find, query, delete and update. The create and span-replacement requests implement
 * IValidatableObject, and their Validate methods pass to a private checker with the same code in
 * both. It groups the spans by weekday, sorts each day by start minute, and requires each day to
 * begin at 0, chain with no gap or overlap, and end at 1439. It also caps the spans per day using
 * IO8Limitations. The other requests add no members and take everything from generic base
 * requests.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using DayOfWeek = System.DayOfWeek;

#endregion


namespace ProtectorNet.WebServices.OutputTimeZonesService {

    /// <summary>
    /// Creates an output schedule in the listed partitions. Name is 2 to 60 characters and
    /// Description is at most 255, and neither may contain the listed symbols. The spans must cover
    /// each present weekday from 0 to 1439 with no gaps.
    /// </summary>
    [Route("/api/OutputTimeZones", "POST")]
    public class AddOutputTimeZone : IValidatableObject
    {
        /// <summary>
        /// Required only rejects a null array, so an empty array still passes this attribute.
        /// </summary>
        [Required]
        [Description("Unique Ids of the partitions to add this Output time zone to")]
        public int[] PartitionIds { get; set; }

        /// <summary>
        /// Required also rejects an empty or whitespace-only string, and StringLength then bounds
        /// the value to 2 to 60 characters. The Display label is looked up in
        /// ModelFieldDescriptions.
        /// </summary>
        [Required]
        [DataMember, StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("OutputTimeZone_Name_Description"), PlaceHolder("OutputTimeZone_Name_PlaceHolder")]
        [Display(Name = "OutputTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Name { get; set; }

        /// <summary>
        /// Without Required a null passes, and StringLength only limits a supplied value to 255
        /// characters.
        /// </summary>
        [DataMember, StringLength(255)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("OutputTimeZone_Description_Description"), PlaceHolder("OutputTimeZone_Description_PlaceHolder")]
        [Display(Name = "OutputTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Description { get; set; }
        
        /// <summary>
        /// Required only catches null, so an empty list is reported by ValidateTimeSpans instead.
        /// </summary>
        [Required]
        public List<OutputTimeSpan> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            // Copies the span results into a new list, which is what Validate returns.
            results.AddRange(ValidateTimeSpans(validationContext));
            return results;
        }
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // The grouping is deferred and is only enumerated when spans exist, and the null
            // fallback lets the query be built without throwing. Groups are ordered by DayOfWeek
            // number, from Sunday (0) to Saturday (6).
            var dayTimeSpans = (TimeSpans ?? new List<OutputTimeSpan>()).GroupBy(a=> a.DayOfWeek).OrderBy(a=>(int)a.Key);

            // Kept across all days, not reset per day. It advances by one each time a span reaches
            // 1439, and once it equals Saturday such a span ends that day's loop early.
            var curDay = DayOfWeek.Sunday;
            
            var validationResults = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var singleDayTimeSpans in dayTimeSpans)
                {
                    var ascStartTimeList = singleDayTimeSpans.OrderBy(a => a.StartTime);

                    // Each day restarts the chain at minute 0 and tracks the stop minute of the
                    // last span it saw.
                    int expectedStartTime = 0;
                    int lastStopTime = 0;

                    // An over-limit day still goes through the coverage checks below, so one day
                    // can produce several errors.
                    if (ascStartTimeList.Count() > SystemLimitations.DeviceLimitations.IO8Limitations.MaxOutputTimeZoneTimeSpans)
                    {
                        validationResults.Add(
                        new ValidationResult(
                            $"Output Time Zone only Supports 11 spans but Time Zone for {singleDayTimeSpans.Key} contains {ascStartTimeList.Count()}"));

                    }

                    foreach (var currentTimeSpan in ascStartTimeList)
                    {
                        var curStartTime = currentTimeSpan.StartTime;
                        // A start must equal the previous stop plus one. With (0–599) then
                        // (700–1439) the expected start is 600 and the actual is 700, giving one
                        // error. (0–599) then (500–1439) fails the same way, so overlaps are
                        // rejected too.
                        if (curStartTime != expectedStartTime)
                        {
                            validationResults.Add(
                                new ValidationResult(
                                    $"Expected a TimeSpan on {currentTimeSpan.DayOfWeek} Starting at {expectedStartTime} but TimeSpan Started at {curStartTime} this is invalid"));
                        }


                        // A stop of 1439 or more counts as reaching the end of the day.
                        if ((lastStopTime = currentTimeSpan.StopTime) >= 1439)
                        {
                            if (curDay == DayOfWeek.Saturday)
                                break;
                            curDay++;
                        }

                        // After a stop of 1439 this becomes 1440, so any later span on that day
                        // fails the start check.
                        expectedStartTime = lastStopTime + 1;
                    }

                    // The last span of the day must reach 1439, otherwise the day is left
                    // uncovered and an error is added.
                    if (lastStopTime != 1439)
                    {
                        validationResults.Add(
                            new ValidationResult(
                                $"Expected a TimeSpan on {singleDayTimeSpans.Key - 1} Stopping at 1439 but TimeSpan Stopped at {lastStopTime} this is invalid"));
                        lastStopTime = 0;
                    }

                }
            }
            else
            {
                // A null or empty list gives a single error tied to the TimeSpans member, and no
                // per-day checks run.
                validationResults.Add(new ValidationResult("No Timespans were provided", new[] {"TimeSpans"}));
            }

            if (validationResults.Count == 0)
            {
                // ValidationResult.Success is null, so a valid request returns a one-element list
                // holding null.
                validationResults.Add(ValidationResult.Success);
            }

            return validationResults;
        }
    }

    /// <summary>
    /// Replaces the spans of an existing schedule and applies the same per-day coverage rules as
    /// creation: start at 0, run back to back, end at 1439, and hold at most eleven spans per day.
    /// </summary>
    [Route("/api/OutputTimeZones/{Id}/TimeSpans", "Put")]
    public class UpdateTimeSpans : IValidatableObject
    {
        /// <summary>
        /// As a non-nullable int this Required attribute never fails, and a missing value arrives
        /// as 0.
        /// </summary>
        [Required]
        [Description("Unique id of the associated Output time zone")]
        public int Id { get; set; }

        [Required]
        [Description("Timespans within the time zone")]
        public List<OutputTimeSpan> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            results.AddRange(ValidateTimeSpans(validationContext));
            return results;
        }
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // Same logic as AddOutputTimeZone's checker. The two must be edited together to keep
            // the create and update rules alike.
            var dayTimeSpans = (TimeSpans ?? new List<OutputTimeSpan>()).GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);

            // Like the create checker, this counter spans all days and is never reset per day.
            var curDay = DayOfWeek.Sunday;

            var validationResults = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var singleDayTimeSpans in dayTimeSpans)
                {
                    var ascStartTimeList = singleDayTimeSpans.OrderBy(a => a.StartTime);

                    int expectedStartTime = 0;
                    int lastStopTime = 0;

                    if (ascStartTimeList.Count() > SystemLimitations.DeviceLimitations.IO8Limitations.MaxOutputTimeZoneTimeSpans)
                    {
                        validationResults.Add(
                        new ValidationResult(
                            $"Output Time Zone only Supports 11 spans but Time Zone for {singleDayTimeSpans.Key} contains {ascStartTimeList.Count()}"));

                    }

                    foreach (var currentTimeSpan in ascStartTimeList)
                    {
                        var curStartTime = currentTimeSpan.StartTime;
                        if (curStartTime != expectedStartTime)
                        {
                            validationResults.Add(
                                new ValidationResult(
                                    $"Expected a TimeSpan on {currentTimeSpan.DayOfWeek} Starting at {expectedStartTime} but TimeSpan Started at {curStartTime} this is invalid"));
                        }


                        if ((lastStopTime = currentTimeSpan.StopTime) >= 1439)
                        {
                            if (curDay == DayOfWeek.Saturday)
                                break;
                            curDay++;
                        }

                        // Example: a lone span (0–1439) leaves this at 1440 and lastStopTime at
                        // 1439, so the day passes.
                        expectedStartTime = lastStopTime + 1;
                    }

                    if (lastStopTime != 1439)
                    {
                        validationResults.Add(
                            new ValidationResult(
                                $"Expected a TimeSpan on {singleDayTimeSpans.Key - 1} Stopping at 1439 but TimeSpan Stopped at {lastStopTime} this is invalid"));
                        lastStopTime = 0;
                    }

                }
            }
            else
            {
                // Matches the create request: an absent or empty list is one member-tagged error.
                validationResults.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }

            if (validationResults.Count == 0)
            {
                // The null Success entry is what a caller sees when every present day is fully
                // covered.
                validationResults.Add(ValidationResult.Success);
            }

            return validationResults;
        }
    }

    /// <summary>
    /// Adds nothing to GenericFindRequest; the route supplies the Id segment.
    /// </summary>
    [Route("/api/OutputTimeZones/{Id}", "GET")]
    public class FindOutputTimeZones : GenericFindRequest
    {
        
    }

    /// <summary>
    /// Both GET routes map to this request, and the second one also takes a Permission segment from
    /// the path.
    /// </summary>
    [Route("/api/OutputTimeZones", "GET")]
    [Route("/api/OutputTimeZones/ByPrivilege/{Permission}", "GET")]
    public class QueryOutputTimeZones : PermissionBasedGenericPagedRequest<OutputTimeZone>
    {
        /// <summary>
        /// Hands the base request the Manage_Output_TimeZones permission, fixed for every instance
        /// built through this constructor.
        /// </summary>
        public QueryOutputTimeZones() : base(Permissions.Manage_Output_TimeZones)
        {
        }
    }

    /// <summary>
    /// One route carries an Id in the path and the other has none; both bind to the same
    /// GenericDeleteRequest shape.
    /// </summary>
    [Route("/api/OutputTimeZones", "DELETE")]
    [Route("/api/OutputTimeZones/{Id}", "DELETE")]
    public class DeleteOutputTimeZones : GenericDeleteRequest
    {
    }

    /// <summary>
    /// Same path as the GET find route but with PUT, and its fields all come from
    /// GenericUpdateRequest.
    /// </summary>
    [Route("/api/OutputTimeZones/{Id}", "PUT")]
    public class UpdateOutputTimeZones : GenericUpdateRequest
    {
        
    }
}
