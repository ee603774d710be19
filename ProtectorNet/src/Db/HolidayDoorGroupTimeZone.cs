/*
 * Defines a named, partition-owned time zone for holiday door groups that owns its list of spans
 * and checks them. Validate delegates to ValidateTimeSpans, which requires at most four spans
 * that, in collection order, cover the day from minute 0 to 1439 with no gaps or overlaps. The
 * extension class appends several spans at once, and with a List the order they are added in is
 * the order validation walks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayDoorGroupTimeZone :  IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition,IAffectPanelChanges
    {
        [Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges { get { return PanelChangeAffectsMethod.Structure; } }

        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Must be between 2 and 60 characters and may not contain any of the listed punctuation.
        /// </summary>
        [DataMember]
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("HolidayDoorGroupTimeZone_Name_Description")]
        [PlaceHolder("HolidayDoorGroupTimeZone_Name_PlaceHolder")]
        [Display(Name = "HolidayDoorGroupTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        [DataMember]
        [StringLength(255)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("HolidayDoorGroupTimeZone_Description_Description")]
        [PlaceHolder("HolidayDoorGroupTimeZone_Description_PlaceHolder")]
        [Display(Name = "HolidayDoorGroupTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        [DataMember]
        [Required]
        [Range(0,255)]
        [FieldDescription("HolidayDoorGroupTimeZone_CustomerIdentifier_Description")]
        [PlaceHolder("HolidayDoorGroupTimeZone_CustomerIdentifier_PlaceHolder")]
        [Display(Name = "HolidayDoorGroupTimeZone_CustomerIdentifier_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public int CustomerIdentifier { get; set; }

        /// <summary>
        /// Row version used as a concurrency token: saving fails if the stored value changed since
        /// this instance was read.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        [IgnoreDataMember]
        [Bindable(false)]
        public bool Deleted{get { return DeletedOn.HasValue; }}

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        [IgnoreDataMember]
        public virtual Partition Partition { get; set; }

        [DisplayName("Partition")]
        [Required]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        [IgnoreDataMember]
        public virtual ICollection<HolidayDoorGroup> AssociatedGroups { get; set; }

        /// <summary>
        /// Serialized with the zone, unlike Partition and AssociatedGroups, which are not data
        /// members.
        /// </summary>
        [DataMember]
        public ICollection<HolidayDoorGroupTimeSpan> TimeSpans { get; set; }

        public HolidayDoorGroupTimeZone(string name, string description)
        {
            Name = name;
            Description = description;
            // Starts with an empty list, so validating a new zone with no spans reports a stop at
            // 0 instead of skipping the checks.
            TimeSpans = new List<HolidayDoorGroupTimeSpan>();
        }

        protected HolidayDoorGroupTimeZone()
        {
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();
            // When there are no errors the list holds ValidationResult.Success rather than being
            // empty.
            result.AddRange(ValidateTimeSpans(validationContext));
            return result;
        }

        IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            List<ValidationResult> result = new List<ValidationResult>();

            // A null span collection or a soft-deleted zone skips all span checks.
            if (TimeSpans != null && !DeletedOn.HasValue)
            {
                // A count above four is reported, but the walk below still runs over every span.
                if (TimeSpans.Count > 4)
                    result.Add(new ValidationResult(
                        String.Format("User Holiday Time Zone only Supports {0} spans but Time Zone contains {1}",
                        4, TimeSpans.Count)));

                // The first span must start at minute 0, and each later span exactly one minute
                // after the previous stop, e.g. 0–479 then 480–1439.
                Int32 nextStart = 0;

                Int32 stop = 0;

                foreach (var span in TimeSpans)
                {
                    // TotalMinutes is a double compared with the int nextStart, so a start with
                    // leftover seconds fails, e.g. 08:00:30 gives 480.5, not 480.
                    var startMin = (span.StartTime.TimeOfDay).TotalMinutes;

                    if (startMin != nextStart)
                        result.Add(new ValidationResult(
                            String.Format("Expected a TimeSpan  Starting at {0} but TimeSpan Started at {1} this is invalid", nextStart, startMin)));

                    stop = (Int32)span.StopTime.TimeOfDay.TotalMinutes;
                    // With spans 0–479 and 500–1439, nextStart becomes 480 and the second span's
                    // 500 is reported as a gap.
                    nextStart = stop + 1;

                }

                // stop holds the last span's stop; an empty collection leaves it at 0, which is
                // reported here.
                if (stop < 1439)
                {
                    result.Add(new ValidationResult(
                        String.Format("Expected a TimeSpan Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", stop)));
                }
            }

            if (result.Count == 0)
                result.Add(ValidationResult.Success);

            return result;
        }
    }

    public static class DHTZExtensions
    {

        /// <summary>
        /// Appends items in argument order; a null collection throws on the first Add when at least
        /// one item is passed.
        /// </summary>
        public static void AddRange(this ICollection<HolidayDoorGroupTimeSpan> collection, params HolidayDoorGroupTimeSpan[] data)
        {
            foreach (var item in data)
            {
                collection.Add(item);
            }
        }
    }
}
