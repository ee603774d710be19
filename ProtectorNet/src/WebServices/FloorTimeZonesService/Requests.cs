/*
 * Defines the request types for floor time zone routes. One of them replaces a time zone's time
 * spans and validates itself through IValidatableObject. Validate hands off to ValidateTimeSpans,
 * which groups the spans by day of week and sorts each day by start minute. It then walks each
 * day's spans in order, expecting each to start one minute after the previous one stopped and the
 * last to stop at 1439. Failures are collected rather than thrown, one ValidationResult per
 * problem.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;

namespace ProtectorNet.WebServices.FloorTimeZonesService
{
    /// <summary>
    /// Request to replace all time spans of one floor time zone; each day must be covered from 0 to
    /// 1439 by back-to-back spans, at most 8 per day.
    /// </summary>
    [Route("/api/FloorTimeZones/{Id}/TimeSpans", "Put")]
    public class UpdateTimeSpans : IValidatableObject
    {
        [Description("Unique id of the associated floor time zone")]
        [Required]
        public Int32 Id { get; set; }

        [Description("Timespans within the time zone")]
        [Required]
        public List<FloorTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// Returns whatever ValidateTimeSpans yields, so a valid request produces a single
        /// ValidationResult.Success entry rather than an empty sequence.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> problems = new List<ValidationResult>();

            // Validate ranges
            problems.AddRange(ValidateTimeSpans(validationContext));

            return problems;
        }

        /// <summary>
        /// Checks each day present in TimeSpans separately and keeps going after a failure, so one
        /// call reports every gap, bad ending and over-limit day at once.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // Null is replaced by an empty list so grouping cannot throw; groups are ordered by
            // the day's numeric value.
            var grouped = (TimeSpans ?? new List<FloorTimeSpan>()).GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
            DayOfWeek currentDoW = DayOfWeek.Sunday;
            List<ValidationResult> failures = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var group in grouped)
                {
                    // Spans are sorted by StartTime within the day, so clients may send them in
                    // any order; firstTime and lastTime restart at 0 for each day.
                    var orderedSpans = group.OrderBy(a => a.StartTime);
                    Int32 firstTime = 0;
                    Int32 lastTime = 0;
                    // An over-limit day is reported, but its spans are still walked and checked
                    // for gaps below.
                    if (orderedSpans.Count() > SystemLimitations.DeviceLimitations.ElevatorV1Limitations.MaxFloorTimeZoneTimeSpans)
                    {
                        failures.Add(new ValidationResult($"Floor Time Zone only Supports {SystemLimitations.DeviceLimitations.ElevatorV1Limitations.MaxFloorTimeZoneTimeSpans} spans but Time Zone for {group.Key} contains {orderedSpans.Count()}"));
                    }
                    foreach (var span in orderedSpans)
                    {
                        // ensure the timespan starts where the previous one stopped
                        var current = span.StartTime;
                        // Example: Monday spans 0-479 and 500-1439. After the first span firstTime
                        // is 480, so the second, starting at 500, is reported. An overlap such as
                        // 0-479 then 400-1439 fails the same way.
                        if (current != firstTime)
                        {
                            failures.Add(new ValidationResult(String.Format("Expected a TimeSpan on {2} Starting at {0} but TimeSpan Started at {1} this is invalid", firstTime, current, span.DayOfWeek)));
                        }

                        // find the end
                        lastTime = span.StopTime;
                        // Reaching 1439 closes the day; currentDoW is only advanced here and is
                        // not otherwise read.
                        if (lastTime >= 1439)
                        {
                            // the day is complete, move on to the next day
                            if (currentDoW >= DayOfWeek.Saturday)
                            {
                                // Once currentDoW has been advanced to Saturday, each later span
                                // reaching 1439 exits here, skipping any spans after it in that
                                // day's group.
                                break;
                            }
                            else
                            {
                                currentDoW++;
                            }
                        }

                        // the next span must start right after this one
                        firstTime = lastTime + 1;
                    }


                    // A day whose last span stops before 1439 is incomplete.
                    if (lastTime != 1439)
                    {
                        // A stop past 1439 fails here too, since the test is for exactly 1439. A
                        // day ending with a span up to 1500 is reported with 1500.
                        failures.Add(new ValidationResult(String.Format("Expected a TimeSpan on {1} Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", lastTime, group.Key - 1)));
                        lastTime = 0;
                    }
                }
            }
            else
            {
                // A null or empty list gives this single error, keyed to TimeSpans.
                failures.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }

            if (failures.Count == 0)
            {
                failures.Add(ValidationResult.Success);
            }

            return failures;
        }
    }

    /// <summary>
    /// The remaining types are route-bound DTOs that reuse the generic find, query, delete and
    /// update request bases.
    /// </summary>
    [Route("/api/FloorTimeZones/{Id}", "GET")]
    public class FindFloorTimeZones : GenericFindRequest { }

    [Route("/api/FloorTimeZones", "GET")]
    [Route("/api/FloorTimeZones/ByPrivilege/{Permission}", "GET")]
    public class QueryFloorTimeZones : PermissionBasedGenericPagedRequest<FloorTimeZone>
    {
        public QueryFloorTimeZones() : base(Permissions.Manage_Floor_TimeZones) { }
    }

    [Route("/api/FloorTimeZones", "DELETE")]
    [Route("/api/FloorTimeZones/{Id}", "DELETE")]
    public class DeleteFloorTimeZones : GenericDeleteRequest { }

    [Route("/api/FloorTimeZones/{Id}", "PUT")]
    public class UpdateFloorTimeZones : GenericUpdateRequest { }
}
