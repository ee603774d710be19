/*
 * Describes the PUT request that replaces the full set of spans on an existing input time zone.
 * Validation applies the same weekday checks as adding a zone. Spans are grouped by day and sorted
 * by start minute. Each day must begin at 0, chain without gaps, stay within the device span
 * limit, and end at exactly 1439. All failures are collected, and a single Success entry is
 * returned only when there are none.
 */
using ProtectorNet.Common;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.WebServices.InputTimeZonesService
{
    [Route("/api/InputTimeZones/{Id}/TimeSpans", "Put")]
    public class UpdateTimeSpans : IValidatableObject
    {
        /// <summary>
        /// Id comes from the route path and selects the zone whose spans are being replaced.
        /// </summary>
        [Description("Unique id of the associated Input time zone")]
        [Required]
        public int Id { get; set; }

        /// <summary>
        /// The list replaces the stored spans as a whole, so any day left out of it is not checked.
        /// </summary>
        [Description("Timespans within the time zone")]
        [Required]
        public List<InputTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// Collects the span results into a new list and returns that list.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            results.AddRange(ValidateTimeSpans(validationContext));

            return results;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // Moves forward only when a span reaches 1439, and once it is Saturday a span ending
            // at 1439 or later ends that day's loop early.
            var currentDay = System.DayOfWeek.Sunday;
            List<ValidationResult> results = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                // Ordering by the weekday's numeric value makes Sunday's group come first and
                // Saturday's last.
                IOrderedEnumerable<IGrouping<System.DayOfWeek, InputTimeSpan>> dayGroupings = TimeSpans.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
                //validate present 24 hr period is spanned
                foreach (var day in dayGroupings)
                {
                    IOrderedEnumerable<InputTimeSpan> daySpans = day.OrderBy(a => a.StartTime);
                    // Both values are reset for each weekday, so one day's chain never carries
                    // over into the next day.
                    int expectedStart = 0;
                    int expectedStop = 0; //reset values to invalid
                    // The limit applies to each day separately. A day over the limit is reported,
                    // and its spans are still walked below.
                    if (daySpans.Count() > SystemLimitations.DeviceLimitations.IO8Limitations.MaxInputTimeZoneTimeSpans)
                    {
                        results.Add(new ValidationResult(string.Format("Input Time Zone only Supports {0} spans but Time Zone for {1} contains {2}", SystemLimitations.DeviceLimitations.IO8Limitations.MaxInputTimeZoneTimeSpans, day.Key, daySpans.Count())));
                    }
                    foreach (InputTimeSpan daySpan in daySpans)
                    {
                        int start = daySpan.StartTime;
                        // Example: spans 0-599 and 601-1439 produce an error for the second span,
                        // because the expected start was 600.
                        if (start != expectedStart)
                        {
                            results.Add(new ValidationResult(string.Format("Expected a TimeSpan on {2} Starting at {0} but TimeSpan Started at {1} this is invalid", expectedStart, start, daySpan.DayOfWeek)));
                        }

                        expectedStop = daySpan.StopTime;
                        // A stop of 1439 or later closes out the day.
                        if (expectedStop >= 1439)
                        {
                            //day ends
                            if (Convert.ToInt32(currentDay) >= Convert.ToInt32(System.DayOfWeek.Saturday))
                            {
                                break;
                            }
                            currentDay = (currentDay + 1);
                        }
                        // The next span must start one minute after this one stops; for example, a
                        // stop of 599 means the next start must be 600.
                        expectedStart = expectedStop + 1;
                    }

                    // Raised when the final span of a day stops before 1439.
                    if (expectedStop != 1439)
                    {
                        // Example: a day whose last span is 0-1200 leaves expectedStop at 1200,
                        // which produces this error.
                        results.Add(new ValidationResult(string.Format("Expected a TimeSpan on {1} Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", expectedStop, day.Key - 1)));
                        expectedStop = 0;
                    }
                
                }
            }
            else
            {
                // Covers both a null list and an empty list.
                results.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }
            
            // When nothing failed, the null Success value is added as the only entry.
            if(results.Count == 0)
            {
                results.Add(ValidationResult.Success);
            }

            return results;
        }
    }
}
