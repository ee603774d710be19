/*
 * Defines a soft-deletable time zone entity made of per-day time spans, with a rule that each
 * day's spans must cover the whole day without gaps or overlaps. Both constructors start the two
 * collections empty. Activate brings a soft-deleted zone back with a new name and description, and
 * Validate reports span problems through IValidatableObject. An extension method lets callers add
 * several spans to a collection in one call.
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

namespace ProtectorNet.Db
{
    /// <summary>
    /// Only members marked DataMember are serialized; the partition navigation, the associated
    /// groups and the derived flags are left out.
    /// </summary>
    [DataContract]
    public class UserTimeZone : IAmVersioned, ISoftDeletable, IValidatableObject, IActor, IBelongToAPartition,IAffectPanelChanges
    {
        /// <summary>
        /// Both collections start empty, so TimeSpans is non-null unless a caller later assigns
        /// null to it.
        /// </summary>
        public UserTimeZone(string name,string description=null)
        {
            Name = name;
            Description = description;
            TimeSpans = new List<UserTimeSpan>();
            AssociatedGroups = new List<AccessPrivilegeGroup>();
        }

        /// <summary>
        /// Leaves Name and Description unset but still creates both collections.
        /// </summary>
        protected UserTimeZone()
        {
            TimeSpans = new List<UserTimeSpan>();
            AssociatedGroups = new List<AccessPrivilegeGroup>();
        }

        /// <summary>
        /// Combines the same two flags for every instance. Because it is computed, it is neither
        /// stored nor serialized.
        /// </summary>
        [ServiceStack.DataAnnotations.Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges { get { return PanelChangeAffectsMethod.Site|PanelChangeAffectsMethod.AccessPrivilegeGroup; } }

        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Name must be 2 to 60 characters long and contain none of the listed characters.
        /// SupportsModelBinding lets ModelBinder.Bind change it.
        /// </summary>
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [DataMember]
        [MayNotContainValidator('?', '#', '$','%','^','&','*','@','!','<','>','+','=','\\','/',';','"','~',',')]
        [FieldDescription("UserTimeZone_Name_Description")]
        [PlaceHolder("UserTimeZone_Name_PlaceHolder")]
        [Display(Name = "UserTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }
        
        /// <summary>
        /// Optional, up to 255 characters, with the same disallowed characters as Name.
        /// </summary>
        [StringLength(255)]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("UserTimeZone_Description_Description")]
        [PlaceHolder("UserTimeZone_Description_PlaceHolder")]
        [Display(Name = "UserTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Limited to 0–255. It isn't marked for model binding, so Bind rejects a change to it.
        /// </summary>
        [Range(0, 255)]
        [Required]
        [DataMember]
        [FieldDescription("UserTimeZone_CustomerIdentifier_Description")]
        [PlaceHolder("UserTimeZone_CustomerIdentifier_PlaceHolder")]
        [Display(Name = "UserTimeZone_CustomerIdentifier_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public int CustomerIdentifier { get; set; }

        /// <summary>
        /// Derived from DeletedOn, so a soft delete is recorded only by setting DeletedOn.
        /// </summary>
        [Bindable(false)]
        [IgnoreDataMember]
        public bool Deleted { 
            get {
                return DeletedOn != null;
            } 
        }

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Row version, checked on update as a concurrency token.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        [IgnoreDataMember]
        public virtual Partition Partition { get; set; }

        [Required]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        [DataMember]
        public ICollection<UserTimeSpan> TimeSpans { get; set; }

        [IgnoreDataMember]
        public virtual ICollection<AccessPrivilegeGroup> AssociatedGroups { get; set; }

        /// <summary>
        /// Works only on a soft-deleted zone and throws on an active one. On success it replaces
        /// the name and description and clears DeletedOn.
        /// </summary>
        public UserTimeZone Activate(string name, string description)
        {
            if (DeletedOn == null)
            {
                throw new InvalidOperationException("User Time Zone Already Active");
            }

            Name = name;
            Description = description;

            DeletedOn = null;
            return this;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            // The span checks are the only object-level rule added here.
            results.AddRange(ValidateTimeSpans(validationContext));

            return results;
        }

        /// <summary>
        /// For each day, spans sorted by start must begin at minute 0, and each must start one
        /// minute after the previous stop. The last stop must be at minute 1439 or later. Deleted
        /// zones skip these checks.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {


            // Deferred query over a non-null source; it only runs inside the null check below.
            var groupedByDate = from timespan in (TimeSpans ?? Enumerable.Empty<UserTimeSpan>())
                                group timespan by timespan.DayOfWeek into g
                                select g;
            // Declared outside the day loop, so this day counter carries over from one group to
            // the next instead of restarting for each day.
            var currDay = DayOfWeek.Sunday;
            
            var results = new List<ValidationResult>();
            if (TimeSpans != null)
            {
                if (DeletedOn == null)
                {
                    foreach (var timespangrp in groupedByDate)
                    {

                        // Spans are grouped by day. Within a day they are compared in start order,
                        // whatever order they were added in.
                        var orderedIntervals = timespangrp.OrderBy(a => a.StartTime);
                        var nextMinuteExpected = 0;
                        var stopTime = 0;

                        // More than 8 spans in one day adds an error, but the span checks below
                        // still run for that day.
                        if (orderedIntervals.Count() > 8)
                        {
                            results.Add(
                                new ValidationResult(
                                    string.Format(
                                        "User Time Zone only Supports {0} zones but Time Zone for {1} contains {2}",
                                        8, timespangrp.Key, orderedIntervals.Count())));
                        }

                        foreach (var uts in orderedIntervals)
                        {
                            // Minutes since midnight of the start, so 08:30 gives 510. It must
                            // equal one past the previous stop, or 0 for the first span.
                            var minutesFromStart = (uts.StartTime - uts.StartTime.Date).TotalMinutes;

                            if (minutesFromStart != nextMinuteExpected)
                            {
                                results.Add(new ValidationResult(string.Format("Expected a TimeSpan on {2} Starting at {0} but TimeSpan Started at {1} this is invalid", nextMinuteExpected, minutesFromStart,uts.DayOfWeek)));
                            }

                            // Truncated to whole minutes, e.g. 23:59:59 gives 1439.
                            stopTime = ((int)(uts.StopTime - uts.StopTime.Date).TotalMinutes);
                            if (stopTime >= 1439)
                            {
                                if (currDay == DayOfWeek.Saturday)
                                {
                                    break;
                                }
                                currDay = currDay + 1;
                            }

                            // Example: spans 00:00–11:59 and 12:00–23:59 give stops of 719 and
                            // then 1439. The second span is expected at 720, so the day passes; a
                            // second span starting at 12:05 would be reported.
                            nextMinuteExpected = stopTime + 1;
                        }
                        // Only the last span of each day is checked against minute 1439.
                        if (stopTime < 1439)
                        {
                            results.Add(
                                new ValidationResult(
                                    string.Format(
                                        "Expected a TimeSpan on {1} Stopping at 1439 but TimeSpan Stopped at {0} this is invalid",
                                        stopTime,(DayOfWeek)timespangrp.Key-1)));
                            stopTime = 0;
                        }
                    }
                }
            }
            // With no errors, the list holds a single ValidationResult.Success entry instead of
            // being empty.
            if (results.Count == 0)
            {
                results.Add(ValidationResult.Success);
            }
            return results;
        }
    }

    public static class UTZExtensions
    {
        /// <summary>
        /// Adds the spans in the order given, with no check for duplicates or nulls.
        /// </summary>
        public static void AddRange(this ICollection<UserTimeSpan> collection,params UserTimeSpan[] data)
        {
            foreach (var userTimeSpan in data)
            {
                collection.Add(userTimeSpan);
            }
        }
    }
}
