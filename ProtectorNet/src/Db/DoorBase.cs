/*
 * DoorBase is the abstract base shared by door records, all mapped to the "Doors" table. Soft
 * deletion is expressed through DeletedOn, and DoorType is derived from the runtime subclass. Each
 * door links by nullable id to inside and outside readers and an optional camera integrator. It
 * links by required id to its parent panel and customer. GetPartitionId resolves the door's
 * partition through the parent panel with one database query.
 */
using ProtectorNet.Common.Data;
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
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Authentication;

namespace ProtectorNet.Db
{
	/// <summary>
	/// Alias and Table both name "Doors", so OrmLite and EF read and write the same table.
	/// </summary>
	[Serializable]
	[DataContract]
	[Alias("Doors")]
	[Table("Doors")]
	public abstract class DoorBase : IDisplayable, IBelongToACustomer, IAmVersioned, ISoftDeletable, IActor, IValidatableObject, IAffectPanelChanges, IBelongToAPartitionIndirectly
	{
		/// <summary>
		/// This is always All and is excluded from storage and serialization.
		/// </summary>
		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges
		{
			get { return PanelChangeAffectsMethod.All; }
		}

		[Key]
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// Name must be 2 to 60 characters. The forbidden set is the customer's set plus a comma,
		/// so "Door 1" passes and "Door,1" fails.
		/// </summary>
		[DataMember]
		[Required]
		[StringLength(60, MinimumLength = 2)]
		[MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
		
		[Common.Data.FieldDescription("Door_Name_Description")]
		[Common.Data.PlaceHolder("Door_Name_PlaceHolder")]
		[Display(Name = "Door_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Name { get; set; }
		[DataMember]
		[MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
		
		[Common.Data.FieldDescription("Door_Description_Description")]
		[Common.Data.PlaceHolder("Door_Description_PlaceHolder")]
		[Display(Name = "Door_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[StringLength(255)]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Description { get; set; }
		/// <summary>
		/// Priority must lie in 0 to 99. A new door starts at the int default of 0.
		/// </summary>
		[DataMember]
		[Required]
		[Range(0, 99)]
		[DefaultValue(0)]
		[Common.Data.FieldDescription("Door_Priority_Description")]
		[Common.Data.PlaceHolder("Door_Priority_PlaceHolder")]
		[Display(Name = "Door_Priority_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public int Priority { get; set; }
		/// <summary>
		/// A null value means the door is live. Any value marks it soft-deleted.
		/// </summary>
		[DataMember]
		[Bindable(false)]
		public DateTime? DeletedOn { get; set; }

		[ConcurrencyCheck]
		[Timestamp]
		[IgnorePanelChange]
		public byte[] TimeStamp { get; set; }

		/// <summary>
		/// This is derived only from DeletedOn and is neither stored nor serialized.
		/// </summary>
		[Ignore]
		[NotMapped]
		[Bindable(false)]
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
		/// UnmanagedDoor is tested before Door, so a type matching both reports Unmanaged. Any
		/// other subclass gives Unknown.
		/// </summary>
		[Ignore]
		[DataMember]
		[IgnorePanelChange]
		public DoorType DoorType
		{
			get
			{
				if (this is UnmanagedDoor)
					return DoorType.Unmanaged;
				if (this is Door)
					return DoorType.Managed;
				return DoorType.Unknown;
			}
		}
		/// <summary>
		/// Each reader object is serialized but skipped by OrmLite. The matching *Id property
		/// carries EF's foreign key link to it.
		/// </summary>
		[DataMember]
		[Ignore]
		[Bindable(false)]
		public Reader InsideReader { get; set; }
		[ForeignKey("InsideReader")]
		[DataMember]
		[Bindable(false)]
		[Common.Data.FieldDescription("Door_InsideReaderId_Description")]
		[Common.Data.PlaceHolder("Door_InsideReaderId_PlaceHolder")]
		[Display(Name = "Door_InsideReaderId_Label", ResourceType = typeof(ModelFieldDescriptions))]
		public int? InsideReaderId { get; set; }
		[DataMember]
		[Ignore]
		[Bindable(false)]
		public Reader OutsideReader { get; set; }
		[ForeignKey("OutsideReader")]
		[DataMember]
		[Bindable(false)]
		[Common.Data.FieldDescription("Door_OutsideReaderId_Description")]
		[Common.Data.PlaceHolder("Door_OutsideReaderId_PlaceHolder")]
		[Display(Name = "Door_OutsideReaderId_Label", ResourceType = typeof(ModelFieldDescriptions))]
		public int? OutsideReaderId { get; set; }

		/// <summary>
		/// The id is model-bindable even though it is marked Bindable(false). Changes to it are
		/// excluded from panel tracking.
		/// </summary>
		[DataMember]
		[Ignore]
		[Bindable(false)]
		[IgnorePanelChange]
		public CameraIntegrator CameraIntegrator { get; set; }
		[DataMember]
		[ForeignKey("CameraIntegrator")]
		[Bindable(false)]
		[IgnorePanelChange]
		[SupportsModelBinding]
		public int? CameraIntegratorId { get; set; }

		/// <summary>
		/// Required always passes on a non-nullable int. A parent panel id left at 0 still
		/// validates.
		/// </summary>
		[Required]
		[ForeignKey("ParentPanel")]
		[DataMember]
		[Bindable(false)]
		[Common.Data.FieldDescription("Door_ParentPanelId_Description")]
		[Common.Data.PlaceHolder("Door_ParentPanelId_PlaceHolder")]
		[Display(Name = "Door_ParentPanelId_Label", ResourceType = typeof(ModelFieldDescriptions))]
		public int ParentPanelId { get; set; }

		[Ignore]
		[Bindable(false)]
		public virtual HardwarePanel ParentPanel { get; set; }

		/// <summary>
		/// This is the required owning customer id. It is excluded from panel change tracking.
		/// </summary>
		[DataMember]
		[DisplayName("Customer")]
		[ForeignKey("Customer")]
		[Required]
		[Bindable(false)]
		[IgnorePanelChange]
		public int CustomerId { get; set; }

		[Bindable(false)]
		[Ignore]
		[IgnorePanelChange]
		public virtual Customer Customer { get; set; }
		[IgnorePanelChange]
		[Bindable(false)]
		[Ignore]
		public virtual ICollection<CameraAssociation> Associations { get; set; }

		/// <summary>
		/// Only the Customer navigation is assigned here. CustomerId and ParentPanelId keep 0 until
		/// set.
		/// </summary>
		public DoorBase(Customer customer, string name, string description)
		{
			Customer = customer;
			Name = name;
			Description = description;

			Associations = new List<CameraAssociation>();
		}

		/// <summary>
		/// Both constructors create Associations, so it is never null on a new instance.
		/// </summary>
		protected DoorBase()
		{
			Associations = new List<CameraAssociation>();
		}

		/// <summary>
		/// No object-level checks are added, so only the property attributes decide validity.
		/// </summary>
		public IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
		{
			return new List<ValidationResult>();
		}

		/// <summary>
		/// The partition is looked up through the parent panel. If no panel has ParentPanelId,
		/// FirstOrDefault yields 0.
		/// </summary>
		public int GetPartitionId(ProtectorNet.Db.MainDatabaseContext db)
		{
			return db.Panels.Where(a => a.Id == ParentPanelId).Select(a => a.PartitionId).FirstOrDefault();
		}
	}
}
