/*
 * Carries the POST body that creates an output holiday time zone: the target partition ids, a
 * length-limited name and optional description that may not contain a set of punctuation
 * characters, and the ordered spans. Validate, required by IValidatableObject, hands off to
 * ValidateTimeSpans, which walks the spans once and gathers one error per problem instead of
 * stopping at the first. UpdateTimeSpans repeats these span checks, so a rule changed here must be
 * changed there too.
 */
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ServiceStack.ServiceHost;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.OutputHolidayTimeZonesService
{
    // ReSharper disable once InconsistentNaming
   [Route("/api/OutputHolidayTimeZones", HttpMethods.Post)]
   public class AddOutputHolidayTimeZone : IValidatableObject
   {

        /// <summary>
        /// The service's Post builds a separate record, with its own copy of the spans, for each id
        /// here.
        /// </summary>
        [Required]
        [Description("Unique ids of the partition to add this record too")]
        public int[] PartitionIds { get; set; }

        /// <summary>
        /// Uniqueness is not checked here; the service compares names case-insensitively against
        /// live records in each target partition.
        /// </summary>
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [ProtectorNet.Common.Data.FieldDescription("HolidayOutputGroupTimeZone_Name_Description")]
        [ProtectorNet.Common.Data.PlaceHolder("HolidayOutputGroupTimeZone_Name_PlaceHolder")]
        [Display(Name = "HolidayOutputGroupTimeZone_Name_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        public string Name { get; set; }
        [StringLength(255)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [ProtectorNet.Common.Data.FieldDescription("HolidayOutputGroupTimeZone_Description_Description")]
        [ProtectorNet.Common.Data.PlaceHolder("HolidayOutputGroupTimeZone_Description_PlaceHolder")]
        [Display(Name = "HolidayOutputGroupTimeZone_Description_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
        public string Description { get; set; }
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
        /// Spans must follow on with no gap or overlap, starting at minute 0, and there may be at
        /// most 5 of them. For example, 0-599, 600-1439 is valid; 0-599, 601-1439 fails at the
        /// second span.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            List<ValidationResult> errors = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                // Going over the limit adds an error but does not end the check, so the chain
                // below is still walked and may add more errors.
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
                    // A gap and an overlap fail alike: with 0-599 then 500-1439, the second span
                    // is expected at 600, starts at 500 and adds an error.
                    if (startTime != expectedStartInMinutes)
                    {
                        errors.Add(new ValidationResult(
                            $"Expected a TimeSpan Starting at {expectedStartInMinutes} but TimeSpan Started at {startTime} this is invalid"));
                    }

                    stoppingTime = span.StopTime;
                    // The next expected start comes from the actual stop, not from where the span
                    // should have ended, so one bad joint reports once: 0-599, 601-899, 900-1439
                    // gives a single error at 601.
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
                // A null or empty list lands here, and this is the only error in this method tied
                // to a member name.
                errors.Add(new ValidationResult("No Timespans were provided", new[] {"TimeSpans"}));
            }
            // ValidationResult.Success is null, so a valid list comes back as a one-item list
            // holding null rather than as an empty list.
            if (errors.Count == 0)
            {
                errors.Add(ValidationResult.Success);
            }
            return errors;
        }
   }
}
