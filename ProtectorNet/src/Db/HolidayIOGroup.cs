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
	/// Named set of inputs and outputs for one partition that holiday assignments can target.
	/// Changes are reported as affecting all settings.
	/// </summary>
	[DataContract]
	public class HolidayIOGroup : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges {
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
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Name { get; set; }

		[DataMember]
		[StringLength(255)]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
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

		#region Partition Entities

		[IgnoreDataMember]
		public virtual Partition Partition { get; set; }

		[Required]
		[DisplayName("Partition")]
		[ForeignKey("Partition")]
		[DataMember]
        public int PartitionId { get; set; }

        #endregion

        public virtual ICollection<HolidayIOGroupAssignment> HolidayIOGroupAssignments { get; set; }
		#endregion

		/// <summary>
		/// Both constructors create an empty assignment collection, so callers can add to it
		/// immediately.
		/// </summary>
		public HolidayIOGroup(String name, String description = null) {
			Name = name;
			Description = description;
			HolidayIOGroupAssignments = new List<HolidayIOGroupAssignment>();
		}

		protected HolidayIOGroup() {
			HolidayIOGroupAssignments = new List<HolidayIOGroupAssignment>();
		}
	}

}
