/*
 * Defines a named door group scoped to a partition, which holidays are attached to through
 * HolidayDoorGroupAssignment rows. Both constructors start Doors and HolidayDoorGroupAssignments
 * as empty lists. The parameterless constructor is protected, so code outside the class and its
 * subclasses must supply a name. Soft deletion is read from DeletedOn, and edits are guarded by
 * the TimeStamp row version.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db {
	[DataContract]
	public class HolidayDoorGroup : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges {
		#region IAffectPanelChanges Members

		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges {
			// Reports OnlyDoorTimeZones, the same value as DoorTimeZone, while Holiday and the
			// assignment rows report AllSettings.
			get { return PanelChangeAffectsMethod.OnlyDoorTimeZones; }
		}

		#endregion

		[Key]
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Name must be 2 to 60 characters and Description at most 255, and both must be free of
		/// the listed symbols.
		/// </summary>
		[Required]
		[DataMember]
		[StringLength(60, MinimumLength = 2)]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[FieldDescription("HolidayDoorGroup_Name_Description")]
		[PlaceHolder("HolidayDoorGroup_Name_PlaceHolder")]
		[Display(Name = "HolidayDoorGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Name { get; set; }

		[DataMember]
		[StringLength(255)]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[FieldDescription("HolidayDoorGroup_Description_Description")]
		[PlaceHolder("HolidayDoorGroup_Description_PlaceHolder")]
		[Display(Name = "HolidayDoorGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Description { get; set; }

		/// <summary>
		/// Entity Framework compares this row version on update, so a concurrent change makes the
		/// save fail.
		/// </summary>
		[ConcurrencyCheck]
		[Timestamp]
		public Byte[] TimeStamp { get; set; }

		#region ISoftDeletable Members

		[NotMapped]
		[Bindable(false)]
		public bool Deleted {
			get { return DeletedOn != null; }
		}

		[DataMember]
		[Bindable(false)]
		public DateTime? DeletedOn { get; set; }

		#endregion

		#region QueryEntities

		/// <summary>
		/// Doors holds the doors in this group. It and the assignment collection are virtual
		/// navigation collections.
		/// </summary>
		public virtual ICollection<Door> Doors { get; set; }

		#region Partition Entities

		[IgnoreDataMember]
		public virtual Partition Partition { get; set; }

		[Required]
		[DisplayName("Partition")]
		[ForeignKey("Partition")]
		[DataMember]
        public int PartitionId { get; set; }

        #endregion

        public virtual ICollection<HolidayDoorGroupAssignment> HolidayDoorGroupAssignments { get; set; }
		#endregion

		public HolidayDoorGroup(String name, String description = null) {
			Name = name;
			Description = description;
            Doors = new List<Door>();
			HolidayDoorGroupAssignments = new List<HolidayDoorGroupAssignment>();
		}

		protected HolidayDoorGroup() {
            Doors = new List<Door>();
			HolidayDoorGroupAssignments = new List<HolidayDoorGroupAssignment>();
		}
	}

}
