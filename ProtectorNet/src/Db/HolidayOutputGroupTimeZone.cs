/*
 * Maps a named holiday time zone for output groups that belongs to one partition. It holds its
 * spans, the holiday IO groups that use it and a CustomerIdentifier from 0 to 255, and it reports
 * Structure to panel change tracking. HOTZExtensions supplies a params AddRange, so several output
 * spans can be added to TimeSpans in one call.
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
    /// <summary>
    /// Holiday time zone for output groups.
    /// </summary>
    [DataContract]
    public class HolidayOutputGroupTimeZone :  IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition,IAffectPanelChanges
    {
        /// <summary>
        /// Computed and excluded from storage, ServiceStack and the data contract.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges { get { return PanelChangeAffectsMethod.Structure; } }

        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The name is required, 2 to 60 characters long, and free of the listed characters. The
        /// description is optional, up to 255 characters, and subject to the same ban.
        /// </summary>
        [DataMember]
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [PlaceHolder("HolidayOutputGroupTimeZone_Name_PlaceHolder")]
        [Display(Name = "HolidayOutputGroupTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        [DataMember]
        [StringLength(255)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Valid values run from 0 to 255 inclusive. As an int, it always satisfies Required.
        /// </summary>
        [DataMember]
        [Required]
        [Range(0,255)]
        public int CustomerIdentifier { get; set; }

        /// <summary>
        /// Row version checked on update. Saving over a row that changed since it was read fails
        /// with a concurrency error instead of overwriting it.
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

        /// <summary>
        /// Has no DataMember, so serialization leaves the group list out, while TimeSpans below is
        /// included.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<HolidayIOGroup> AssociatedGroups { get; set; }

        [DataMember]
        public ICollection<HolidayOutputGroupTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// TimeSpans starts as an empty list. CustomerIdentifier and PartitionId remain 0 until
        /// assigned.
        /// </summary>
        public HolidayOutputGroupTimeZone(string name, string description)
        {
            Name = name;
            Description = description;
            TimeSpans = new List<HolidayOutputGroupTimeSpan>();
        }

        /// <summary>
        /// TimeSpans is left null here, so it must be assigned before any span is added to an
        /// instance built this way.
        /// </summary>
        protected HolidayOutputGroupTimeZone()
        {
        }

    }

    public static class HOTZExtensions
    {

        /// <summary>
        /// Adds the spans in argument order.
        /// </summary>
        public static void AddRange(this ICollection<HolidayOutputGroupTimeSpan> collection, params HolidayOutputGroupTimeSpan[] data)
        {
            // Calls collection.Add once per item. An empty argument list changes nothing. A null
            // array throws, and a null collection throws when the first item is added.
            foreach (var item in data)
            {
                collection.Add(item);
            }
        }
    }
}
