/*
 * Represents a named holiday user group within a partition, soft-deleted by stamping DeletedOn and
 * revived through Activate. It links to access privilege groups and to the assignments that pair
 * it with holidays and time zones; those links are not serialized. TimeStamp acts as the
 * optimistic concurrency token for updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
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
    public class HolidayUserGroup : IDisplayable, ISoftDeletable, IAmVersioned, IActor, IBelongToAPartition,IAffectPanelChanges
    {
        public const Int32 MaxHolidays = 50; 
        [Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges { get { return PanelChangeAffectsMethod.Structure; } }

        [Key]
        [DataMember]
        public int Id { get; set; }


        /// <summary>
        /// Accepts 0 through 255, the same range as the holiday door-group time zone identifier.
        /// </summary>
        [DataMember]
        [Required]
        [Range(0, 255)]
        [FieldDescription("HolidayUserGroup_CustomerIdentifier_Description")]
        [PlaceHolder("HolidayUserGroup_CustomerIdentifier_PlaceHolder")]
        [Display(Name = "HolidayUserGroup_CustomerIdentifier_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public int CustomerIdentifier { get; set; }

        /// <summary>
        /// Required, at most 60 characters and free of the listed punctuation; unlike the holiday
        /// time zone names there is no minimum length.
        /// </summary>
        [Required]
        [StringLength(60)]
        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("HolidayUserGroup_Name_Description")]
        [PlaceHolder("HolidayUserGroup_Name_PlaceHolder")]
        [Display(Name = "HolidayUserGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        [StringLength(255)]
        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("HolidayUserGroup_Description_Description")]
        [PlaceHolder("HolidayUserGroup_Description_PlaceHolder")]
        [Display(Name = "HolidayUserGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Derived from DeletedOn and not stored; clearing DeletedOn is what makes the group active
        /// again.
        /// </summary>
        [NotMapped]
        [Bindable(false)]
        public bool Deleted { get { return DeletedOn.HasValue; } }

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        [IgnoreDataMember]
        public virtual Partition Partition { get; set; }

        [DisplayName("Partition")]
        [Required]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        [IgnoreDataMember]
        public virtual ICollection<AccessPrivilegeGroup> Groups { get; set; }

        [IgnoreDataMember]
        public virtual ICollection<HolidayUserGroupAssignment> HolidayAssignments { get; set; }

        /// <summary>
        /// Sets the customer identifier, name and optional description; PartitionId and the link
        /// collections are left for the caller to fill.
        /// </summary>
        public HolidayUserGroup(int customerIdentfier, string name, string description = null)
        {
            CustomerIdentifier = customerIdentfier;
            Name = name;
            Description = description;

        }

        protected HolidayUserGroup()
        {
        }

        /// <summary>
        /// Revives a soft-deleted group under a new name and description and returns the same
        /// instance for chaining; nothing is saved here.
        /// </summary>
        public HolidayUserGroup Activate(string name, string description)
        {
            // Calling this on a group that is already active throws InvalidOperationException and
            // leaves the group unchanged.
            if (DeletedOn == null)
                throw new InvalidOperationException("Holiday User Group Already Active");
            Name = name;
            Description = description;
            // Clearing the stamp flips Deleted back to false.
            DeletedOn = null;
            return this;
        }
    }
}
