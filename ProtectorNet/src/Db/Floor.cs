/*
 * Maps one elevator floor for storage and for data-contract serialization: where its relay sits on
 * the elevator panel, its owning customer and parent elevator, its floor time zone, its holiday
 * floor group and its one-time-run time zones. Deletion is soft. A floor is marked deleted by a
 * time in DeletedOn rather than by removing the row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
	/// <summary>
	/// One floor of an elevator, switched by relay RelayIndex (1-8) of expander ExpanderIndex
	/// (from 1) on the elevator panel.
	/// </summary>
	[DataContract]
	public class Floor : ISoftDeletable, IActor, IBelongToACustomer, IAffectPanelChanges
	{
		/// <summary>
		/// Every floor reports PanelChangeAffectsMethod.All, while the time zones in these files
		/// report AllSettings or Structure. The value is computed, so it is kept out of storage,
		/// ServiceStack and the data contract.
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

		[Required]
		[StringLength(60)]
		[DataMember]
		[SupportsModelBinding]
		public string Name { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public int FloorNumber { get; set; }

		[DataMember]
		public int ExpanderIndex { get; set; }

		[DataMember]
		public int RelayIndex { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public bool Disabled { get; set; }

		[IgnoreDataMember]
		[NotMapped]
		public bool Deleted
		{
			// A floor counts as deleted as soon as DeletedOn has any value, and setting DeletedOn
			// back to null makes it count as live again.
			get { return DeletedOn != null; }
		}

		[DataMember]
		public DateTime? DeletedOn { get; set; }

		[DataMember]
		[ForeignKey("Customer")]
		public int CustomerId { get; set; }

		[IgnoreDataMember]
		public virtual Customer Customer { get; set; }

		[IgnoreDataMember]
		public virtual Elevator Parent { get; set; }

		/// <summary>
		/// The column is named ParentlId in the database.
		/// </summary>
		[DataMember]
		[ForeignKey("Parent")]
		public int ParentlId { get; set; }

		[IgnoreDataMember]
		public virtual FloorTimeZone FloorTimeZone { get; set; }

		[DataMember]
		[ForeignKey("FloorTimeZone")]
		[SupportsModelBinding]
		public int FloorTimeZoneId { get; set; }

		[IgnoreDataMember]
		public virtual HolidayFloorGroup HolidayTimeZoneGroup { get; set; }

		[DataMember]
		[ForeignKey("HolidayTimeZoneGroup")]
		[SupportsModelBinding]
		public int HolidayTimeZoneGroupId { get; set; }

		[IgnoreDataMember]
		public virtual ICollection<FloorOneTimeRunTimeZone> OTRTimeZones { get; set; }

		public Floor()
		{
			// The list exists from construction, so one-time-run zones can be added to a new floor
			// without a null check.
			OTRTimeZones = new List<FloorOneTimeRunTimeZone>();
		}
	}
}
