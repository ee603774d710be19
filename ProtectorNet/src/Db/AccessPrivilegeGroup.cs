using System;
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
using IgnoreAttribute = ServiceStack.DataAnnotations.IgnoreAttribute;
namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents an AccessPrivilegeGroup database object.
    /// </summary>
    [DataContract]
    public class AccessPrivilegeGroup : IDisplayable, ISoftDeletable, IActor, IBelongToAPartition, PanelChangeTracker.IAffectPanelChanges
    {
        /// <summary>
        /// Every change to a group is reported as an assignment change, whatever property changed.
        /// The three attributes keep this computed value out of serialization, Entity Framework
        /// mapping and OrmLite.
        /// </summary>
        [IgnoreDataMember]
        [NotMapped]
        [Ignore]
        public PanelChangeAffectsMethod AffectsChanges
        {
            get
            {
                return PanelChangeAffectsMethod.AssignmentsChanged;
            }
        }

        /// <summary>
        /// Gets or sets the system assigned unique key.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name of the AccessPrivilegeGroup.
        /// </value>
        [Required]
        [StringLength(60, MinimumLength = 2)] 
        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("AccessPrivilegeGroup_Name_Description")]
        [PlaceHolder("AccessPrivilegeGroup_Name_PlaceHolder")]
        [Display(Name="AccessPrivilegeGroup_Name_Label", ResourceType=typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description for the AccessPrivilegeGroup.
        /// </value>
        [DataMember]
        [StringLength(255)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [IgnorePanelChange]
        [FieldDescription("AccessPrivilegeGroup_Description_Description")]
        [PlaceHolder("AccessPrivilegeGroup_Description_PlaceHolder")]
        [Display(Name="AccessPrivilegeGroup_Description_Label", ResourceType=typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public string Description { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AccessPrivilegeGroup"/> is deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if deleted; otherwise, <c>false</c>.
        /// </value>
        [IgnoreDataMember]
        [Bindable(false)]
        public bool Deleted
        {
            // This is derived only from DeletedOn. Any non-null timestamp counts as deleted, so
            // undeleting a group means clearing DeletedOn.
            get { if ( DeletedOn != null ) return true; return false; }
        }

        /// <summary>
        /// Gets or sets the deleted on.
        /// </summary>
        /// <value>
        /// The deleted on.
        /// </value>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Gets or sets the group source.
        /// </summary>
        /// <value>
        /// The group source.
        /// </value>
        [DataMember]
        [IgnorePanelChange]
        public ObjectSource GroupSource { get; set; }

        //////////////////////////////////
        // LDAP Synchronization
        /// <summary>
        /// Gets or sets the ldap id.
        /// </summary>
        /// <value>
        /// The ldap id.
        /// </value>
        [DataMember]
        [IgnorePanelChange]
        public Guid? LDAPId { get; set; }

        /// <summary>
        /// Gets or sets the ldap path.
        /// </summary>
        /// <value>
        /// The ldap path.
        /// </value>
        [DataMember]
        [IgnorePanelChange]
        public string LDAPPath { get; set; }

        /// <summary>
        /// Gets or sets the last sync.
        /// </summary>
        /// <value>
        /// The last sync.
        /// </value>
        [DataMember]
        [IgnorePanelChange]
        public DateTime? LastSync { get; set; }

        /// <summary>
        /// Gets or sets the user ids.
        /// </summary>
        /// <value>
        /// The user ids.
        /// </value>
        [IgnoreDataMember]
        public ICollection<User> Users { get; set; }

        /// <summary>
        /// Gets or sets the partition.
        /// </summary>
        /// <value>
        /// The partition.
        /// </value>
        [IgnoreDataMember]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Gets or sets the partition id.
        /// </summary>
        /// <value>
        /// The ID of the Partition to which this AccessPrivilegeGroup belongs.
        /// </value>
        [Required]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        /// <summary>
        /// Gets or sets the reader ids.
        /// </summary>
        /// <value>
        /// The reader ids.
        /// </value>
        [IgnoreDataMember]
        public ICollection<APGReaderAssignment> ReadersAssigned { get; set; }

        /// <summary>
        /// Gets or sets the floor ids.
        /// </summary>
        /// <value>
        /// The floor ids.
        /// </value>
        [IgnoreDataMember]
        public ICollection<APGFloorAssignment> FloorsAssigned { get; set; }

        /// <summary>
        /// Gets or sets the HolidayTimeZoneGroup.
        /// </summary>
        [IgnoreDataMember]
        public HolidayUserGroup HolidayTimeZoneGroup { get; set; }

        /// <summary>
		/// Gets or sets the HolidayTimeZoneGroup that determines how restrictions on this AccessPrivilegeGroup's
		/// members are enforced (optional).
        /// </summary>
        /// <value>
		/// The ID of the HolidayTimeZoneGroup that determines how restrictions on this AccessPrivilegeGroup's
		/// members are enforced.
        /// </value>
        [DisplayName("Holiday Group")]
        [ForeignKey("HolidayTimeZoneGroup")]
        [DataMember]
        [FieldDescription("AccessPrivilegeGroup_HolidayTimeZoneGroupId_Description")]
        [Display(Name = "AccessPrivilegeGroup_HolidayTimeZoneGroupId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [Required]
        public int HolidayTimeZoneGroupId { get; set; }
        
		/// <summary>
		/// Gets or sets the time stamp.
		/// </summary>
		/// <value>
		/// The time stamp.
		/// </value>
		[ConcurrencyCheck]
		[Timestamp]
		public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessPrivilegeGroup" /> class.
        /// </summary>
        /// <param name="partition">The owning Partition of the AccessPrivilegeGroup.</param>
        /// <param name="holidayGroup">The TimeZone Group subjected to AccessPrivilegeGroups holidays</param>
        /// <param name="name">The name of the AccessPrivilegeGroup.</param>
        /// <param name="description">The description.</param>
        public AccessPrivilegeGroup( Partition partition, HolidayUserGroup holidayGroup, string name, string description = null)
        {
            // Only the navigation properties are set here. PartitionId and HolidayTimeZoneGroupId
            // stay 0 until they are assigned directly or taken from Partition and
            // HolidayTimeZoneGroup by Entity Framework. Name is not checked here; its length and
            // character rules apply only when the model is validated.
            Name = name;
            Description = description;
            Partition = partition;
            HolidayTimeZoneGroup = holidayGroup;
            // The collections start empty so callers can add members, readers and floors without a
            // null check.
            Users = new List<User>();
            ReadersAssigned = new List<APGReaderAssignment>();
            FloorsAssigned = new List<APGFloorAssignment>();
            // New groups default to a local source. Any other source must be set by the caller
            // after construction.
            GroupSource = ObjectSource.Local;
        }

        /// <summary>
        /// Entity Framework needs a parameterless constructor to materialize rows. This one leaves
        /// Name, Partition and the holiday group unset, but initializes the collections and source
        /// the same way as the other constructor.
        /// </summary>
        public AccessPrivilegeGroup()
        {
            Users = new List<User>();
            ReadersAssigned = new List<APGReaderAssignment>();
            FloorsAssigned = new List<APGFloorAssignment>();
            // Keep these defaults in step with the other constructor so both creation paths give
            // the same initial state.
            GroupSource = ObjectSource.Local;
        }
    }
}
