/*
 * Holds one reader's settings: its name, timing intervals, feature switches and five special
 * action codes, attached to a hardware panel and a customer. Attributes on each property drive
 * validation ranges, defaults, storage mapping, serialization and form binding. Each special
 * action code is stored as a byte column and also exposed as an unmapped enum property that casts
 * to and from that byte. Both constructors create an empty group-assignment list and then call
 * SetDefaults. Deletion is soft: a reader counts as deleted once DeletedOn has a value. The
 * partition is found indirectly, through the parent panel's row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;
using AliasAttribute = ServiceStack.DataAnnotations.AliasAttribute;
using SsIgnore = ServiceStack.DataAnnotations.IgnoreAttribute;
using ForeignKeyAttribute = System.ComponentModel.DataAnnotations.Schema.ForeignKeyAttribute;

namespace ProtectorNet.Db
{
	[Serializable]
	[DataContract]
	[Alias("Readers")]
	public class Reader 
		: IDisplayable, ISoftDeletable, IBelongToACustomer, IAmVersioned, ISupportDefaultValues, IActor
        , IAffectPanelChanges
        ,IBelongToAPartitionIndirectly
	{
        /// <summary>
        /// Fixed combination of three flags, joined with bitwise OR so each can be tested on its
        /// own. The Ignore, IgnoreDataMember and NotMapped attributes keep it out of storage and
        /// serialization.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges
        {
            get
            {
                return
                    PanelChangeAffectsMethod.OPTIONS_AFFECTED | 
                    PanelChangeAffectsMethod.NUM_ACTORS_AFFECTED | 
                    PanelChangeAffectsMethod.CREDENTIAL_MEDIA_AFFECTED;
            }
        }

        /// <summary>
        /// Primary key, marked not bindable so form input is not meant to set it.
        /// </summary>
        [Key]
        [DataMember]
        [Bindable(false)]
        public int Id { get; set; }

		/// <summary>
		/// Must be 2 to 60 characters and free of every listed symbol. IgnorePanelChange is set
		/// here and on Description, but not on the timing fields below.
		/// </summary>
		[Required]
		[StringLength(60, MinimumLength = 2)]
		[DataMember]
		[MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("Reader_Name_Description")]
        [PlaceHolder("Reader_Name_PlaceHolder")]
        [Display(Name = "Reader_Name_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

		[StringLength(255)]
		[DataMember]
		[MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("Reader_Description_Description")]
        [PlaceHolder("Reader_Description_PlaceHolder")]
        [Display(Name = "Reader_Description_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

		/// <summary>
		/// Milliseconds, valid from 100 to 10000, with a default of 5000.
		/// </summary>
		[Required]
		[Range(100, 10000)]
		[DataMember]
		[DefaultValue(5000)]
        [UnitType(UnitTypes.MilliSeconds, 100, 100)]
        [FieldDescription("Reader_KeyPadInterval_Description")]
        [PlaceHolder("Reader_KeyPadInterval_PlaceHolder")]
        [Display(Name = "Reader_KeyPadInterval_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
		public int KeyPadInterval { get; set; }

		/// <summary>
		/// Milliseconds, valid from 500 to 5000, with a default of 2000.
		/// </summary>
		[Required]
        [Range(500, 5000)]	
        [DataMember]
        [UnitType(UnitTypes.MilliSeconds, 100, 100)]
        [DefaultValue(2000)]
        [FieldDescription("Reader_BackToBackInterferenceInterval_Description")]
        [PlaceHolder("Reader_BackToBackInterferenceInterval_PlaceHolder")]
        [Display(Name = "Reader_BackToBackInterferenceInterval_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
		public int BackToBackInterferenceInterval { get; set; }

		/// <summary>
		/// Range 0 to 255 fits one byte. The default is 0 and the field is marked not bindable.
		/// </summary>
		[Required]
		[Range(0, 255)]
		[DataMember]
		[Bindable(false)]
		[DefaultValue(0)]
        [FieldDescription("Reader_BitField_Description")]
        [PlaceHolder("Reader_BitField_PlaceHolder")]
        [Display(Name = "Reader_BitField_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
		public int BitField { get; set; }

		/// <summary>
		/// Valid positions are 0 to 15. The parameterised constructor sets it from its indexOnPanel
		/// argument.
		/// </summary>
		[Required]
		[Range(0, 15)]
		[DataMember]
		[Bindable(false)]
        [FieldDescription("Reader_IndexOnPanel_Description")]
        [PlaceHolder("Reader_IndexOnPanel_PlaceHolder")]
        [Display(Name = "Reader_IndexOnPanel_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
		public int IndexOnPanel { get; set; }

	    /// <summary>
	    /// Derived only from DeletedOn and has no setter. A null DeletedOn gives false, and any
	    /// date gives true.
	    /// </summary>
	    [NotMapped]
		[IgnoreDataMember]
		[Ignore]
		public bool Deleted
		{
			get
			{
				if (!DeletedOn.HasValue)
				{
					return false;
				}
				return true;
			}
		}


		/// <summary>
		/// Setting a date soft-deletes the reader, and that flips Deleted to true. It is stored and
		/// serialized, unlike Deleted.
		/// </summary>
		[DataMember]
		[Bindable(false)]
		public DateTime? DeletedOn { get; set; }

	    /// <summary>
	    /// Unmapped enum view of SpecialActionCode0Val. The getter casts the stored byte, so the
	    /// default of 255 comes back as (ReaderSpecialActionCode)255 even if no named member has
	    /// that value.
	    /// </summary>
	    [Required]
		[IgnoreDataMember]
		[NotMapped]
        [FieldDescription("Reader_SpecialActionCode0_Description")]
        [PlaceHolder("Reader_SpecialActionCode0_PlaceHolder")]
        [Display(Name = "Reader_SpecialActionCode0_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [Ignore]
		public ReaderSpecialActionCode SpecialActionCode0
		{
			get
			{
				return (ReaderSpecialActionCode) SpecialActionCode0Val;
			}
			set
			{
				SpecialActionCode0Val = (byte) value;
			}
		}

		/// <summary>
		/// Stored byte behind SpecialActionCode0. Column and Alias both map it to the column
		/// "SpecialActionCode0", so the column carries the wrapper's name without the Val suffix.
		/// The default is 255.
		/// </summary>
		[Required]
		[DataMember]
		[Bindable(false)]
		[DefaultValue((byte) 255)]
		[Column("SpecialActionCode0")]
        [FieldDescription("Reader_SpecialActionCode0_Description")]
        [PlaceHolder("Reader_SpecialActionCode0_PlaceHolder")]
        [Display(Name = "Reader_SpecialActionCode0_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [Alias("SpecialActionCode0")]
		public byte SpecialActionCode0Val { get; set; }

		/// <summary>
		/// Stored byte behind SpecialActionCode1, mapped to column "SpecialActionCode1", with a
		/// default of 255.
		/// </summary>
		[Required]
		[DataMember]
		[Bindable(false)]
		[DefaultValue((byte) 255)]
		[Column("SpecialActionCode1")]
        [FieldDescription("Reader_SpecialActionCode1_Description")]
        [PlaceHolder("Reader_SpecialActionCode1_PlaceHolder")]
        [Display(Name = "Reader_SpecialActionCode1_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [Alias("SpecialActionCode1")]
		public byte SpecialActionCode1Val { get; set; }

		/// <summary>
		/// Enum view of SpecialActionCode1Val, and the setter narrows the enum value to a byte.
		/// </summary>
		[Required]
		[IgnoreDataMember]
		[NotMapped]
        [FieldDescription("Reader_SpecialActionCode1_Description")]
        [PlaceHolder("Reader_SpecialActionCode1_PlaceHolder")]
        [Display(Name = "Reader_SpecialActionCode1_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [Ignore]
		public ReaderSpecialActionCode SpecialActionCode1
		{
			get
			{
				return (ReaderSpecialActionCode) SpecialActionCode1Val;
			}
			set
			{
				SpecialActionCode1Val = (byte) value;
			}
		}

		/// <summary>
		/// Stored byte behind SpecialActionCode2, with a default of 255.
		/// </summary>
		[Required]
		[DataMember]
		[Bindable(false)]
		[DefaultValue((byte) 255)]
		[Column("SpecialActionCode2")]
        [FieldDescription("Reader_SpecialActionCode2_Description")]
        [PlaceHolder("Reader_SpecialActionCode2_PlaceHolder")]
        [Display(Name = "Reader_SpecialActionCode2_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [Alias("SpecialActionCode2")]
        public byte SpecialActionCode2Val { get; set; }

		/// <summary>
		/// Enum view of SpecialActionCode2Val, and neither storage nor serialization sees it.
		/// </summary>
		[Required]
		[IgnoreDataMember]
		[NotMapped]
        [FieldDescription("Reader_SpecialActionCode2_Description")]
        [PlaceHolder("Reader_SpecialActionCode2_PlaceHolder")]
        [Display(Name = "Reader_SpecialActionCode2_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [Ignore]
        public ReaderSpecialActionCode SpecialActionCode2
		{
			get
			{
				return (ReaderSpecialActionCode) SpecialActionCode2Val;
			}
			set
			{
				SpecialActionCode2Val = (byte) value;
			}
		}

		/// <summary>
		/// Stored byte behind SpecialActionCode3, with a default of 255.
		/// </summary>
		[Required]
		[DataMember]
		[Bindable(false)]
		[DefaultValue((byte) 255)]
		[Column("SpecialActionCode3")]
        [FieldDescription("Reader_SpecialActionCode3_Description")]
        [PlaceHolder("Reader_SpecialActionCode3_PlaceHolder")]
        [Display(Name = "Reader_SpecialActionCode3_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [Alias("SpecialActionCode3")]
		public byte SpecialActionCode3Val { get; set; }

		/// <summary>
		/// Enum view of SpecialActionCode3Val, working the same way as the other four wrappers.
		/// </summary>
		[Required]
		[IgnoreDataMember]
		[NotMapped]
        [FieldDescription("Reader_SpecialActionCode3_Description")]
        [PlaceHolder("Reader_SpecialActionCode3_PlaceHolder")]
        [Display(Name = "Reader_SpecialActionCode3_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [Ignore]
		public ReaderSpecialActionCode SpecialActionCode3
		{
			get
			{
				return (ReaderSpecialActionCode) SpecialActionCode3Val;
			}
			set
			{
				SpecialActionCode3Val = (byte) value;
			}
		}

		/// <summary>
		/// Stored byte behind SpecialActionCode4, the last of the five codes, with a default of
		/// 255.
		/// </summary>
		[Required]
		[DataMember]
		[Bindable(false)]
		[DefaultValue((byte) 255)]
		[Column("SpecialActionCode4")]
        [FieldDescription("Reader_SpecialActionCode4_Description")]
        [PlaceHolder("Reader_SpecialActionCode4_PlaceHolder")]
        [Display(Name = "Reader_SpecialActionCode4_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [Alias("SpecialActionCode4")]
		public byte SpecialActionCode4Val { get; set; }

		/// <summary>
		/// Enum view of SpecialActionCode4Val.
		/// </summary>
		[Required]
		[IgnoreDataMember]
		[NotMapped]
        [FieldDescription("Reader_SpecialActionCode4_Description")]
        [PlaceHolder("Reader_SpecialActionCode4_PlaceHolder")]
        [Display(Name = "Reader_SpecialActionCode4_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [Ignore]
		public ReaderSpecialActionCode SpecialActionCode4
		{
			get
			{
				return (ReaderSpecialActionCode) SpecialActionCode4Val;
			}
			set
			{
				SpecialActionCode4Val = (byte) value;
			}
		}

		/// <summary>
		/// Row version used as a concurrency token, so an update carrying a stale value is
		/// detected. It has no DataMember attribute, so data contract serialization leaves it out.
		/// </summary>
		[ConcurrencyCheck]
		[Timestamp]
		public byte[] TimeStamp { get; set; }


		/// <summary>
		/// This and the next two feature switches all default to false.
		/// </summary>
		[DisplayName("Enable Triple Swipe")]
		[DefaultValue(false)]
        [FieldDescription("Reader_TripleSwipeEnabled_Description")]
        [PlaceHolder("Reader_TripleSwipeEnabled_PlaceHolder")]
        [Display(Name = "Reader_TripleSwipeEnabled_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [DataMember]
        [SupportsModelBinding]
		public bool TripleSwipeEnabled { get; set; }

		[DisplayName("Enable Keypad")]
		[DefaultValue(false)]
        [FieldDescription("Reader_KeypadEnabled_Description")]
        [PlaceHolder("Reader_KeypadEnabled_PlaceHolder")]
        [Display(Name = "Reader_KeypadEnabled_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [DataMember]
		public bool KeypadEnabled { get; set; }

		[DisplayName("Enable B2B Filter")]
		[DefaultValue(false)]
        [FieldDescription("Reader_BackToBackFilterEnabled_Description")]
        [PlaceHolder("Reader_BackToBackFilterEnabled_PlaceHolder")]
        [Display(Name = "Reader_BackToBackFilterEnabled_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        [DataMember]
		public bool BackToBackFilterEnabled { get; set; }

	    /// <summary>
	    /// Serialized as a data member but neither stored nor mapped, so it only travels with
	    /// transferred copies.
	    /// </summary>
	    [NotMapped]
		[Ignore]
	    [DataMember]
		public int? AreaId { get; set; }

        /// <summary>
        /// Milliseconds, valid from 0 to 25000, with a default of 0.
        /// </summary>
        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 25000)]
        [UnitType(UnitTypes.MilliSeconds, 100, 100)]
        public int SameCardFilterInterval { get; set; }

        /// <summary>
        /// Milliseconds, valid from 2000 to 25000, with a default of 5000.
        /// </summary>
        [DefaultValue(5000)]
        [SupportsModelBinding]
        [DataMember]
        [Range(2000, 25000)]
        [UnitType(UnitTypes.MilliSeconds, 100, 100)]
	    public int ReaderInputInterval { get; set; }

		/// <summary>
		/// Navigation to the owning panel, paired with ParentPanelId through the ForeignKey
		/// attribute on that property.
		/// </summary>
		[IgnoreDataMember]
		[Bindable(false)]
		[Ignore]
		public virtual HardwarePanel ParentPanel { get; set; }

		/// <summary>
		/// Foreign key read by GetPartitionId. Neither constructor assigns it.
		/// </summary>
		[DisplayName("ParentPanel")]
		[ForeignKey("ParentPanel")]
		[DataMember]
		[Bindable(false)]
        [FieldDescription("Reader_ParentPanelId_Description")]
        [PlaceHolder("Reader_ParentPanelId_PlaceHolder")]
        [Display(Name = "Reader_ParentPanelId_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [Alias("ParentPanelId")]
		public int ParentPanelId { get; set; }

		/// <summary>
		/// Both constructors set this to a new empty list, so it is not null after construction
		/// unless it is reassigned.
		/// </summary>
		[IgnoreDataMember]
		[Bindable(false)]
		[Ignore]
		public virtual ICollection<APGReaderAssignment> AssignedToGroups { get; set; }

		[IgnoreDataMember]
		[Bindable(false)]
		[Ignore]
		public virtual Customer Customer { get; set; }

		/// <summary>
		/// Foreign key paired with the Customer navigation, and it is required.
		/// </summary>
		[Required]
		[DisplayName("Customer")]
		[ForeignKey("Customer")]
		[DataMember]
		[Bindable(false)]
		public int CustomerId { get; set; }

		/// <summary>
		/// Sets the Customer and ParentPanel navigations, not CustomerId or ParentPanelId. A
		/// DoorPanel is accepted and stored into the HardwarePanel-typed property.
		/// </summary>
		public Reader(Customer customer, DoorPanel panel, string name, string description, int indexOnPanel)
		{
			Customer = customer;
			ParentPanel = panel;
			IndexOnPanel = indexOnPanel;
			Name = name;
			AssignedToGroups = new List<APGReaderAssignment>();
			Description = description;
			// SetDefaults runs last, after the passed arguments have already been assigned.
			SetDefaults();
		}

		/// <summary>
		/// Parameterless constructor: it creates the list and applies defaults, the same as the
		/// other constructor.
		/// </summary>
		public Reader()
		{
			AssignedToGroups = new List<APGReaderAssignment>();
			SetDefaults();
		}

		/// <summary>
		/// Public, so it can be called again to reapply defaults. The actual work is done by
		/// DefaultsModelManager.
		/// </summary>
		public void SetDefaults()
		{
			DefaultsModelManager.SetToDefaults(this);
		}

        /// <summary>
        /// Queries the Panels set by ParentPanelId rather than using the loaded ParentPanel.
        /// FirstOrDefault yields 0 when no panel has that Id, for example when ParentPanelId is
        /// still unset.
        /// </summary>
        public int GetPartitionId(MainDatabaseContext dbContext)
	    {
            return dbContext.Panels
                .Where(a=>a.Id == ParentPanelId)
                .Select(a=>a.PartitionId)
                .FirstOrDefault();
	    }
	}
}
