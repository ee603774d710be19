using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.Validators;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.FloorHolidayTimeZonesService
{
    /// <summary>
    /// Replaces every span of a time zone; the body must describe the whole day.
    /// </summary>
    [Route("/api/FloorHolidayTimeZones/{Id}/TimeSpans", "Put")]
    public class UpdateTimeSpans : IValidatableObject
    {
        [Required]
        [Description("Unique id of the floor holiday time zone")]
        public int Id { get; set; }
        [Description("Collection of time spans in the time zone")]
        [Required]
        public List<FloorTimeSpan> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();
            errors.AddRange(ValidateTimeSpans(validationContext));

            return errors;
        }

        /// <summary>
        /// Same rules as adding a time zone: at most four spans, starting at 0, each starting one
        /// minute after the previous stop, the last stopping at 1439.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                const int maxSpans = 4;
                if (TimeSpans.Count > maxSpans)
                {
                    results.Add(new ValidationResult(string.Format("Floor Holiday Time Zone only Supports {0} spans but Time Zone contains {1}", maxSpans, TimeSpans.Count)));
                }

                //Check spans are logically correct
                //Need them to work from 00.00 to 23.59 (0 - 1439) without any gaps
                //Spans should start at 0 and roll onto next span with the stop time
                //Stop time should never be 1440 but 1439 (i.e. last minute of the day)
                int expectedStartTime = 0;
                // Example: spans 0-719 and 721-1439 fail, since 721 is not 720.
                int stopTime = 0;
                foreach (var span in TimeSpans)
                {
                    //span should start at expected value
                    var startTime = span.StartTime;
                    if (startTime != expectedStartTime)
                    {
                        results.Add(new ValidationResult(string.Format("Expected a TimeSpan Starting at {0} but TimeSpan Started at {1} this is invalid", expectedStartTime, startTime)));
                    }
                    //prepare for next step in list
                    stopTime = span.StopTime;
                    expectedStartTime = stopTime + 1;
                }

                //check final time is correct
                if (stopTime != 1439)
                {
                    results.Add(new ValidationResult(string.Format("Expected a TimeSpan Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", stopTime)));
                }

            }
            else
            {
                results.Add(new ValidationResult("No Timespans were provided", new[] { "TimeSpans" }));
            }

            //if nothing has failed add a success result
            if (results.Count == 0)
            {
                results.Add(ValidationResult.Success);
            }

            return results;
        }
    }
}
