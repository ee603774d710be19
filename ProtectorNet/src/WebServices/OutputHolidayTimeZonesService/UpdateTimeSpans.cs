/*
 * Carries the PUT body that replaces every span of the zone named by Id. Validate hands off to
 * ValidateTimeSpans, which repeats the checks of AddOutputHolidayTimeZone line for line and
 * collects every error it finds, so the two copies have to change together.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.OutputHolidayTimeZonesService
{
    // ReSharper disable once InconsistentNaming
    [Route("/api/OutputHolidayTimeZones/{Id}/TimeSpans", "Put")]
   public class UpdateTimeSpans : IValidatableObject
   {
        [Required]
        [Description("Unique id of the output holiday time zone")]
        public int Id { get; set; }
        /// <summary>
        /// The service deletes all of the zone's current spans and adds these, so the list must
        /// cover the whole day, not only the spans being changed.
        /// </summary>
        [Required]
        [Description("Collection of time spans in the time zone")]
        public List<OutputTimeSpan> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> errors = new List<ValidationResult>();
            errors.AddRange(ValidateTimeSpans(validationContext));
            return errors;
        }

        /// <summary>
        /// Same rules as AddOutputHolidayTimeZone: at most 5 spans, the first starting at 0, each
        /// one starting at the previous StopTime + 1, and the last stopping at 1439.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            List<ValidationResult> errors = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                // An oversize list adds an error and the chain is still walked, so one request can
                // report several errors.
                if (TimeSpans.Count > SystemLimitations.DeviceLimitations.IO8Limitations.MaxOutputHolidayTimeZoneTimeSpans)
                {
                    errors.Add(new ValidationResult(
                        $"Output Holiday Time Zone only Supports 5 spans but Time Zone contains {TimeSpans.Count}"));
                }
                int expectedStartInMinutes = 0;
                // ReSharper disable once NotAccessedVariable
                int stoppingTime = 0;
                foreach (OutputTimeSpan span in TimeSpans)
                {
                    int startTime = span.StartTime;
                    // With 0-719, 721-1439 the second span is expected at 720 and adds one error;
                    // the last stop still matches 1439, so that is the only error.
                    if (startTime != expectedStartInMinutes)
                    {
                        errors.Add(new ValidationResult(
                            $"Expected a TimeSpan Starting at {expectedStartInMinutes} but TimeSpan Started at {startTime} this is invalid"));
                    }

                    stoppingTime = span.StopTime;
                    expectedStartInMinutes = stoppingTime + 1;
                }

                // Only the final StopTime is compared with 1439, and it must equal it.
                if (stoppingTime != 1439)
                {
                    errors.Add(new ValidationResult(
                        $"Expected a TimeSpan Stopping at 1439 but TimeSpan Stopped at {stoppingTime} this is invalid"));
                    // ReSharper disable once RedundantAssignment
                   stoppingTime = 0;
                }
            }
            else
            {
                errors.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }
            // Success is null, so a valid list returns one null entry rather than an empty list.
            if (errors.Count == 0)
            {
                errors.Add(ValidationResult.Success);
            }
            return errors;
        }
   }
}
