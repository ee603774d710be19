using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// A site is stored in the OrmLite table Sites. Only members marked DataMember are serialized.
    /// </summary>
    [DataContract]
    [Alias("Sites")]
    public class Site : ISoftDeletable, IBelongToACustomer, IAmVersioned, ISupportDefaultValues, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        // NotMapped attribute indicates that EF does not need to map this proeprty
        [Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges
        {
            // This property is computed, and its attributes keep it out of OrmLite, EF mapping and
            // data-contract serialization.
            get
            {
                // Any change to a site is reported as a modification, never as an add or a
                // removal.
                return PanelChangeAffectsMethod.Modify;
            }
        }

        
        /// <summary>
        /// Changes to Id are excluded from panel change tracking.
        /// </summary>
        [Key]
        [DataMember]
        [IgnorePanelChange]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name of the Site.
        /// </value>

        [Required]
        [DataMember]
        [StringLength(64,MinimumLength = 2)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("Site_Name_Description")]
        [PlaceHolder("Site_Name_PlaceHolder")]
        [Display(Name = "Site_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description of the site.
        /// </value>
        [DataMember]
        [StringLength(255)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("Site_Description_Description")]
        [PlaceHolder("Site_Description_PlaceHolder")]
        [Display(Name = "Site_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Gets the priority.
        /// </summary>
        /// <value>
        /// The priority position an actor (the one which have the lowest priority would be the slave).
        /// </value>
        [Required]
        [Range(0, 99)]
        [DataMember]
        [DefaultValue(0)]
        [IgnorePanelChange]
        public int Priority { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Site"/> is deleted.
        /// </summary>
        /// <value>
        /// <c>true</c> if deleted; otherwise, <c>false</c>.
        /// </value>
        [IgnoreDataMember]
        [Bindable(false)]
        [Ignore]
        [NotMapped]
        [IgnorePanelChange]
        public bool Deleted
        {
            // Deleted is computed and never stored. A site counts as soft-deleted exactly when
            // DeletedOn has a value, and clearing DeletedOn brings it back.
            get { return DeletedOn != null; }
        }

        /// <summary>
        /// Gets or sets the deleted on.
        /// </summary>
        /// <value>
        /// The deleted on.
        /// </value>
        [IgnoreDataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Gets or sets the time zone.
        /// </summary>
        /// <value>
        /// The time zone.
        /// </value>
        [Required]
        [DataMember]
        [FieldDescription("Site_TimeZone_Description")]
        [PlaceHolder("Site_TimeZone_PlaceHolder")]
        [Display(Name = "Site_TimeZone_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public string TimeZone { get; set; }

        /// <summary>
        /// This navigation property is hidden from OrmLite and from serialization. The stored and
        /// serialized link is CustomerId.
        /// </summary>
        [IgnoreDataMember]
        [Ignore]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Gets or sets the Customer's Id.
        /// </summary>
        /// <value>
        /// The Customer Id.
        /// </value>
        [Required]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// As with Customer, only PartitionId is stored and serialized. This navigation property is
        /// not.
        /// </summary>
        [IgnoreDataMember]
        [Ignore]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Gets or sets the Partition's Id.
        /// </summary>
        /// <value>
        /// The Partition Id.
        /// </value>
        [Required]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }


        /// <summary>
        /// Panels is excluded from OrmLite and from serialization, so a deserialized site arrives
        /// without its panels.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public virtual ICollection<HardwarePanel> Panels { get; set; }

        /// <summary>
        /// APBUserPositions is created in both constructors, so it is non-null after construction
        /// by either one.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public virtual ICollection<APBUserPosition> APBUserPositions { get; set; }

        /// <summary>
        /// Areas has no IgnoreDataMember. It still stays out of data-contract serialization because
        /// the class is a DataContract and this member has no DataMember.
        /// </summary>
        [Ignore]
        public ICollection<Area> Areas { get; set; }

        /// <summary>
        /// When this is true, RequiredIf makes APBTimeOut mandatory, and it must then lie in 30 to
        /// 2550. When this is false, APBTimeOut may stay null. Range does not reject a null value.
        /// </summary>
        [Required]
        [DefaultValue(false)]
        [SupportsModelBinding]
        [DataMember]
        public bool EnableAPBTimeOut { get; set; }

        /// <summary>
        /// Gets or sets the Timeout.  The time limit to re-swip a card
        /// before triggering an APB.
        /// </summary>
        /// <value>
        /// The Timeout.
        /// </value>
        [RequiredIf("EnableAPBTimeOut", true)]
        [Range(30, 2550)]
        [DataMember]
        [DefaultValue(null)]
        [UnitType(UnitTypes.Minutes, 10, 10)]
        [FieldDescription("Door_APBTimeOut_Description")]
        [PlaceHolder("Door_APBTimeOut_PlaceHolder")]
        [Display(Name = "Door_APBTimeOut_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public int? APBTimeOut { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [Enable APB].
        /// </summary>
        /// <value>
        /// 'true' if [Enable APB]; otherwise, 'false'.
        /// </value>
        [Required]
        [DataMember]
        [FieldDescription("Door_EnableAPB_Description")]
        [PlaceHolder("Door_EnableAPB_PlaceHolder")]
        [Display(Name = "Door_EnableAPB_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool EnableAPB { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [APB Report User Location].
        /// When the keypad is mounted outside the door, this must be disabled
        /// to prevent false anti-passback events.
        /// </summary>
        /// <value>
        /// 'true' if [APB Report User Location]; otherwise, 'false'.
        /// </value>
        [Required]
        [DataMember]
        [FieldDescription("Door_APBReportUserLocation_Description")]
        [PlaceHolder("Door_APBReportUserLocation_PlaceHolder")]
        [Display(Name = "Door_APBReportUserLocation_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool APBReportUserLocation { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether [APB Ignore Door Contact].
        /// If the door is outside of the Reader's purview, the we should
        /// set/reset we should only use the Reader's internal APB state to
        /// track security position.
        /// </summary>
        /// <value>
        /// 'true' if [APB Ignore Door Contact]; otherwise, 'false'.
        /// </value>
        [Required]
        [DataMember]
        [FieldDescription("Door_APBIgnoreDoorContact_Description")]
        [PlaceHolder("Door_AAPBIgnoreDoorContact_PlaceHolder")]
        [Display(Name = "Door_APBIgnoreDoorContact_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool APBIgnoreDoorContact { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [APB soft].
        /// Allow a card to access an APB door when the card's system position
        /// is not the same as the door reader's cached position.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [APB soft]; otherwise, <c>false</c>.
        /// </value>
        [Required]
        [DataMember]
        [FieldDescription("Door_APBSoft_Description")]
        [PlaceHolder("Door_APBSoft_PlaceHolder")]
        [Display(Name = "Door_APBSoft_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool APBSoft { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [APB exclude security].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [APB exclude security]; otherwise, <c>false</c>.
        /// </value>
        [Required]
        [DataMember]
        [FieldDescription("Door_APBExcludeSecurity_Description")]
        [PlaceHolder("Door_APBExcludeSecurity_PlaceHolder")]
        [Display(Name = "Door_APBExcludeSecurity_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool APBExcludeSecurity { get; set; }

        /// <summary>
        /// APBExcludeSupervisor is a required flag, set alongside APBExcludeSecurity.
        /// </summary>
        [Required]
        [DataMember]
        [FieldDescription("Door_APBExcludeSupervisor_Description")]
        [PlaceHolder("Door_APBExcludeSupervisor_PlaceHolder")]
        [Display(Name = "Door_APBExcludeSupervisorLabel", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool APBExcludeSupervisor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [Reset system APB daily] at ResetAPBOnHour.
        /// </summary>
        /// <value>
        /// 'true' if [Reset APB]; otherwise, 'false'.
        /// </value>
        [FieldDescription("DoorPanel_ResetAPBDaily_Description")]
        [PlaceHolder("DoorPanel_ResetAPBDaily_PlaceHolder")]
        [Display(Name = "DoorPanel_ResetAPBDaily_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        [DataMember]
        [DefaultValue(false)]
        public bool ResetAPBDaily { get; set; }

        /// <summary>
        /// This is an hour of the day from 0 to 23. It is required only while ResetAPBDaily is
        /// true, but as a non-nullable int it always holds a value, 0 by default.
        /// </summary>
        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0,23)]
        [RequiredIf("ResetAPBDaily", true)]
        public int ResetAPBOnHour { get; set; }

        /// <summary>
        /// There is one card format setting per card bit length: 26, 32, 33, 34, 35, 36, 37 and 39.
        /// Each DefaultValue attribute declares the format a new site starts with.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat26Bit.HIDStandard)]
        public CardFormat26Bit CardFormat26Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat32Bit.Kantech)]
        public CardFormat32Bit CardFormat32Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat33Bit.DSX)]
        public CardFormat33Bit CardFormat33Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat34Bit.HID)]
        public CardFormat34Bit CardFormat34Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat35Bit.XceedID)]
        public CardFormat35Bit CardFormat35Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat36Bit.KeyscanIndala)]
        public CardFormat36Bit CardFormat36Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat37Bit.XceedID)]
        public CardFormat37Bit CardFormat37Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat39Bit.KantechXSF)]
        public CardFormat39Bit CardFormat39Bit { get; set; }


        /// <summary>
        /// Timestamps this instance.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="Site" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="timeZone">The time zone.</param>
        public Site(string name, string description, string timeZone)
        {            
            // SetDefaults runs before the arguments are assigned, so the name, description and
            // time zone passed in always win over any default. Moving this call lower could
            // overwrite them.
            SetDefaults();
            Description = description;
            Name = name;
            // Panels is created only in this constructor. Areas is created in neither constructor.
            Panels = new List<HardwarePanel>();
            APBUserPositions = new List<APBUserPosition>();            
            TimeZone = timeZone;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Site" /> class.
        /// </summary>
        protected Site()
        {            
            // This constructor applies no defaults and creates only APBUserPositions. Panels and
            // Areas stay null here unless something assigns them, so code reaching them through
            // this path must allow for null.
            APBUserPositions = new List<APBUserPosition>();
        }


        /// <summary>
        /// Sets the defaults.
        /// </summary>
        public void SetDefaults()
        {
            // SetDefaults satisfies ISupportDefaultValues by handing this instance to
            // DefaultsModelManager. The public constructor calls it first.
            DefaultsModelManager.SetToDefaults(this);         
        }        
    }
}
