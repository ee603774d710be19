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
	/// <summary>
	/// Named set of floors for one partition that holiday assignments can target. Changes are
	/// reported as affecting all settings.
	/// </summary>
	[DataContract]
	public class HolidayFloorGroup : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges {
		#region IAffectPanelChanges Members

		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges {
			get { return PanelChangeAffectsMethod.AllSettings; }
		}

		#endregion

		[Key]
		[DataMember]
		public int Id { get; set; }

		[Required]
		[DataMember]
		[StringLength(60, MinimumLength = 2)]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[FieldDescription("HolidayFloorGroup_Name_Description")]
		[PlaceHolder("HolidayFloorGroup_Name_PlaceHolder")]
		[Display(Name = "HolidayFloorGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Name { get; set; }

		[DataMember]
		[StringLength(255)]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[FieldDescription("HolidayFloorGroup_Description_Description")]
		[PlaceHolder("HolidayFloorGroup_Description_PlaceHolder")]
		[Display(Name = "HolidayFloorGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Description { get; set; }

		/// <summary>
		/// Row version checked on update; a stale value makes the save fail.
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
		/// Floors and HolidayFloorGroupAssignments have no DataMember, so they are not part of the
		/// data contract.
		/// </summary>
		public virtual ICollection<Floor> Floors { get; set; }

		#region Partition Entities

		[IgnoreDataMember]
		public virtual Partition Partition { get; set; }

		[Required]
		[DisplayName("Partition")]
		[ForeignKey("Partition")]
		[DataMember]
        public int PartitionId { get; set; }

        #endregion

        public virtual ICollection<HolidayFloorGroupAssignment> HolidayFloorGroupAssignments { get; set; }
		#endregion

		/// <summary>
		/// Both constructors create empty Floors and assignment collections, so callers can add to
		/// them immediately.
		/// </summary>
		public HolidayFloorGroup(String name, String description = null) {
			Name = name;
			Description = description;
            Floors = new List<Floor>();
			HolidayFloorGroupAssignments = new List<HolidayFloorGroupAssignment>();
		}

		protected HolidayFloorGroup() {
            Floors = new List<Floor>();
			HolidayFloorGroupAssignments = new List<HolidayFloorGroupAssignment>();
		}
	}

}
