/*
 * Request DTO that replaces the time spans of one user time zone and validates them itself.
 * Validate returns what ValidateTimeSpans finds. That method groups the spans by day of week and
 * sorts each day by start minute. Each day's spans must chain without gaps or overlaps from minute
 * 0 to 1439, with at most 8 spans per day. Every failure is collected rather than stopping at the
 * first, and a request with no failures returns a single ValidationResult.Success entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.UserTimeZonesService
{
    [Route("/api/UserTimeZones/{Id}/TimeSpans", "PUT")]
    public class UpdateTimeSpans : IValidatableObject
    {
        /// <summary>
        /// Filled from the {Id} segment of the PUT route.
        /// </summary>
        [Required]
        [Description("Unique id of the time zone")]
        public int Id { get; set; }

        [Required]
        [Description("Timespans contained within the time zone")]
        public List<UserTimeSpan> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var validationResult=new List<ValidationResult>();
            validationResult.AddRange(ValidateTimeSpans(validationContext));
            return validationResult;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // A null list becomes an empty one so grouping cannot throw; a missing or empty list
            // is still reported through the check below.
            var daysGroup = (TimeSpans ?? new List<UserTimeSpan>()).GroupBy(a => a.DayOfWeek);
            // Declared outside the day loop, so it counts closing spans across the whole request
            // rather than per day.
            var expectedditionalDays = DayOfWeek.Sunday;
            List<ValidationResult> validationResults=new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var dayGroup in daysGroup)
                {
                    var orderedSpans = dayGroup.OrderBy(a => a.StartTime);
                    // Starts at 0 because the first span of every day is compared with it, so each
                    // day must begin at minute 0.
                    var expectedEndNumber = 0;
                    var actualEndNumber = 0;

                    var overLimitZones = orderedSpans.Count();
                    // Exceeding the limit is reported, but the day's spans are still checked for
                    // gaps below.
                    if (overLimitZones > 8)
                    {
                        validationResults.Add(
                            new ValidationResult(string.Format(
                                "User Time Zone only Supports {0} zones but Time Zone for {1} contains {2}", 8, dayGroup.Key, orderedSpans.Count())));
                    }

                    foreach (var span in orderedSpans)
                    {
                        var endNumber = span.StartTime;
                        // Each span must start where the previous one left off: after 0–599 the
                        // next must start at 600, so a start of 650 (a gap) or 500 (an overlap) is
                        // reported.
                        if (endNumber != expectedEndNumber)
                        {
                            validationResults.Add(new ValidationResult(string.Format(
                                "Expected a TimeSpan on {2} Starting at {0} but TimeSpan Started at {1} this is invalid",expectedEndNumber,endNumber,span.DayOfWeek)));
                        }
                        // A stop at 1439 or above closes the day; the counter is advanced at most
                        // up to Saturday, then the loop stops.
                        if ((actualEndNumber = span.StopTime) >= 1439)
                        {
                            if (expectedditionalDays >= DayOfWeek.Saturday)
                            {
                                break;
                            }
                            expectedditionalDays += 1;
                        }
                        // The next span must start one minute after this stop, so 599 here makes
                        // 600 the expected start.
                        expectedEndNumber = actualEndNumber+1;
                    }
                    // A day whose last span stops before 1439 leaves part of the day uncovered.
                    if (actualEndNumber != 1439)
                    {
                        validationResults.Add(new ValidationResult(
                        string.Format(
                            "Expected a TimeSpan on {1} Stopping at 1439 but TimeSpan Stopped at {0} this is invalid",actualEndNumber,dayGroup.Key - 1)));
                        actualEndNumber = 0;
                    }
                }
            }
            else
            {
                // Tied to the TimeSpans member so the error names that field.
                validationResults.Add(new ValidationResult("No Timespans were provided",new[] {"TimeSpans"}));
            }

            // Success is added explicitly only when no check above produced an error.
            if (validationResults.Count == 0)
            {
                validationResults.Add(ValidationResult.Success);
            }
            return validationResults;
        }
    }
}
