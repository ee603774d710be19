/*
 * Describes the POST request that creates an input time zone in one or more partitions, and checks
 * that its spans form a complete schedule for each weekday they mention. Validate returns whatever
 * ValidateTimeSpans produces. ValidateTimeSpans groups the spans by weekday and sorts each group
 * by start minute. It then walks each group, checking the per-day span limit, a first start at
 * minute 0, gap-free chaining from one span to the next, and a last stop of exactly 1439. Every
 * problem is added as a separate result instead of stopping at the first one.
 */
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Db.Validators;

namespace ProtectorNet.WebServices.InputTimeZonesService
{
    [Route("/api/InputTimeZones", "POST")]
    public class AddInputTimeZone : IValidatableObject
    {
        /// <summary>
        /// Holds one or more partition ids; the creating service makes a separate zone for each id.
        /// </summary>
        [Required]
        [Description("Unique Ids of the partitions to add this Input time zone to")]
        public int[] PartitionIds { get; set; }

        [Required]
        [StringLength(60, MinimumLength = 2)]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("InputTimeZone_Name_Description")]
        [PlaceHolder("InputTimeZone_Name_PlaceHolder")]
        [Display(Name = "InputTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Name { get; set; }

        [DataMember]
        [StringLength(255)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("InputTimeZone_Description_Description")]
        [PlaceHolder("InputTimeZone_Description_PlaceHolder")]
        [Display(Name = "InputTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Description { get; set; }

        /// <summary>
        /// Required only rejects a missing list. An empty list is rejected by ValidateTimeSpans
        /// with the "No Timespans were provided" result.
        /// </summary>
        [Required]
        [Description("Collection of time spans in the time zone")]
        public List<InputTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// Adds the span results to a new list, so other checks can be appended here later without
        /// changing how the span check reports.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            results.AddRange(ValidateTimeSpans(validationContext));

            return results;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // Advances only when a span reaches 1439; once Saturday is reached, a span ending at
            // 1439 or later stops that day's loop early.
            var currentDay = System.DayOfWeek.Sunday;
            List<ValidationResult> results = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                // Groups are ordered by the numeric weekday, Sunday (0) through Saturday (6). A
                // weekday with no spans forms no group and is not checked at all.
                IOrderedEnumerable<IGrouping<System.DayOfWeek, InputTimeSpan>> dayGroupings = TimeSpans.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
                //validate present 24 hr period is spanned
                foreach (var day in dayGroupings)
                {
                    IOrderedEnumerable<InputTimeSpan> daySpans = day.OrderBy(a => a.StartTime);
                    // Each day must start at minute 0 and chain with no gaps: the next start is
                    // the previous stop plus one, e.g. 0-479 then 480-1439.
                    int expectedStart = 0;
                    int expectedStop = 0; //reset values to invalid
                    // Count() re-runs the ordered query each time it is called. Going over the
                    // limit records an error, but the spans are still checked one by one below.
                    if (daySpans.Count() > SystemLimitations.DeviceLimitations.IO8Limitations.MaxInputTimeZoneTimeSpans)
                    {
                        results.Add(new ValidationResult(string.Format("Input Time Zone only Supports {0} spans but Time Zone for {1} contains {2}", SystemLimitations.DeviceLimitations.IO8Limitations.MaxInputTimeZoneTimeSpans, day.Key, daySpans.Count())));
                    }
                    foreach (InputTimeSpan daySpan in daySpans)
                    {
                        int start = daySpan.StartTime;
                        // Example: spans 0-479 and 500-1439 give an expected start of 480 against
                        // an actual start of 500, so an error is recorded. Chaining still
                        // continues from that span's stop.
                        if (start != expectedStart)
                        {
                            results.Add(new ValidationResult(string.Format("Expected a TimeSpan on {2} Starting at {0} but TimeSpan Started at {1} this is invalid", expectedStart, start, daySpan.DayOfWeek)));
                        }

                        expectedStop = daySpan.StopTime;
                        // 1439 is the end-of-day threshold: a stop at or past it counts as the day
                        // being fully covered.
                        if (expectedStop >= 1439)
                        {
                            //day ends
                            if (Convert.ToInt32(currentDay) >= Convert.ToInt32(System.DayOfWeek.Saturday))
                            {
                                break;
                            }
                            currentDay = (currentDay + 1);
                        }
                        // Example: a span stopping at 479 makes the next expected start 480.
                        expectedStart = expectedStop + 1;
                    }

                    // A day whose last span stops short of 1439 leaves the day uncovered.
                    if (expectedStop != 1439)
                    {
                        // Only an exact stop of 1439 passes this check. A stop of 1440 ends the
                        // loop through the branch above, yet it is still reported here.
                        results.Add(new ValidationResult(string.Format("Expected a TimeSpan on {1} Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", expectedStop, day.Key - 1)));
                        expectedStop = 0;
                    }
                    
                }
            }
            else
            {
                // This result is tied to the TimeSpans member, so the error is attached to that
                // field.
                results.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }
            
            // Success is added only when no check failed. ValidationResult.Success is null, so the
            // returned list then holds a single null entry.
            if(results.Count == 0)
            {
                results.Add(ValidationResult.Success);
            }

            return results;
        }
    }
}
