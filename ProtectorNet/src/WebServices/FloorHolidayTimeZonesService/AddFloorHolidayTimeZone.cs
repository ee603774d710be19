/*
 * Request body for creating a floor holiday time zone: partitions, name, description and an
 * ordered list of time spans. Attributes check the fields, and Validate checks that the spans
 * cover one whole day. There may be at most four spans, the first starts at 0, each later one
 * starts one minute after the previous stop, and the last stops at 1439. The service's Post
 * handler makes one record per listed partition and copies the spans into each.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ProtectorNet.WebServices.FloorHolidayTimeZonesService;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.FloorHolidayTimeZonesService
{
    [Route("/api/FloorHolidayTimeZones", "POST")]
    public class AddFloorHolidayTimeZone : IValidatableObject
    {
        /// <summary>
        /// Each id gets its own copy of the time zone when the request is posted.
        /// </summary>
        [Required]
        [Description("Unique ids of the partition to add this record too")]
        public int[] PartitionIds { get; set; }
        /// <summary>
        /// Between 2 and 60 characters; the label, placeholder and description text come from the
        /// named resource keys.
        /// </summary>
        [Required, StringLength(60, MinimumLength = 2), MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("HolidayFloorGroupTimeZone_Name_Description"), PlaceHolder("HolidayFloorGroupTimeZone_Name_PlaceHolder"), System.ComponentModel.DataAnnotations.Display(Name = "HolidayFloorGroupTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Name { get; set; }
        [StringLength(255), MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("HolidayFloorGroupTimeZone_Description_Description"), PlaceHolder("HolidayFloorGroupTimeZone_Description_PlaceHolder"), System.ComponentModel.DataAnnotations.Display(Name = "HolidayFloorGroupTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Description { get; set; }
        /// <summary>
        /// Order matters: Validate reads the spans in list order as consecutive parts of one day.
        /// </summary>
        [Required]
        [Description("Timespans within the time zone")]
        public List<FloorTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// Returns the span check's results; when nothing fails, the list holds only
        /// ValidationResult.Success.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();
            errors.AddRange(ValidateTimeSpans(validationContext));

            return errors;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // A null or empty list falls to the else branch and yields one error tied to
            // TimeSpans.
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                const int maxSpans = 4;
                // Too many spans is reported, but the continuity check still runs, so one request
                // can get several errors.
                if (TimeSpans.Count > maxSpans)
                {
                    results.Add(new ValidationResult(string.Format("Floor Holiday Time Zone only Supports {0} spans but Time Zone contains {1}", maxSpans, TimeSpans.Count)));
                }

                //Check spans are logically correct
                //Need them to work from 00.00 to 23.59 (0 - 1439) without any gaps
                //Spans should start at 0 and roll onto next span with the stop time
                //Stop time should never be 1440 but 1439 (i.e. last minute of the day)
                int expectedStartTime = 0;
                // Keeps the last span's stop time after the loop for the end-of-day check.
                int stopTime = 0;
                foreach (var span in TimeSpans)
                {
                    //span should start at expected value
                    var startTime = span.StartTime;
                    // Example: spans 0-479, 480-1079 and 1080-1439 expect starts 0, 480 and 1080
                    // and pass; if the second started at 500, the error would say expected 480 but
                    // got 500.
                    if (startTime != expectedStartTime)
                    {
                        results.Add(new ValidationResult(string.Format("Expected a TimeSpan Starting at {0} but TimeSpan Started at {1} this is invalid", expectedStartTime, startTime)));
                    }
                    //prepare for next step in list
                    stopTime = span.StopTime;
                    // A span's stop minute is inclusive, so the next span must begin one minute
                    // later.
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
                // Callers get a non-empty list either way, holding errors or only Success.
                results.Add(ValidationResult.Success);
            }

            return results;
        }
    }
}
