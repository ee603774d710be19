/*
 * Describes a holiday in a partition: its name, start date, whether it repeats, a customer
 * identifier from 0 to 255, and the assignment rows that tie it to user, door, floor and IO
 * groups. The full constructor first applies stored defaults through DefaultsModelManager and then
 * overwrites the fields it receives, so the passed values win over any defaults. Both constructors
 * start the four assignment collections as empty lists. Soft deletion is read from DeletedOn, and
 * updates are guarded by the TimeStamp row version.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db {
	[DataContract]
	public class Holiday : IDisplayable, ISoftDeletable, IAmVersioned, ISupportDefaultValues,
		IActor, IBelongToAPartition, IAffectPanelChanges {
		#region IAffectPanelChanges Members

		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges {
			get { return PanelChangeAffectsMethod.AllSettings; }
		}

		#endregion

		#region IDisplayable Members

		[Key]
		[DataMember]
		public int Id { get; set; }

		[Required]
		[DataMember]
		[DisplayFormat(ApplyFormatInEditMode = true, DataFormatString = "{0:yyyy-MM-dd}")]
		[FieldDescription("Holiday_InitialDate_Description")]
		[PlaceHolder("Holiday_InitialDate_PlaceHolder")]
		[Display(Name = "Holiday_InitialDate_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		public DateTime InitialDate { get; set; }

		#region ISoftDeletable Members

		[IgnoreDataMember]
		[Bindable(false)]
		[NotMapped]
		public bool Deleted {
			// This value is computed from DeletedOn and is not mapped. Queries that run in the
			// database must test DeletedOn instead, because an unmapped property cannot be
			// translated.
			get { return DeletedOn != null; }
		}

		[DataMember]
		[Bindable(false)]
		[IgnoreDataMember]
		public DateTime? DeletedOn { get; set; }

		#endregion

		#region ICustomerIdentifiable Members

		[Required]
		[DataMember]
		[Range(0, 255)]
		[Bindable(false)]
		[IgnoreDataMember]
		public int CustomerIdentifier { get; set; }

		#endregion



		/// <summary>
		/// Names must be 2 to 60 characters and must contain none of the listed symbols.
		/// Description allows up to 255 characters under the same symbol ban.
		/// </summary>
		[Required]
		[DataMember]
		[StringLength(60, MinimumLength = 2)]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[FieldDescription("Holiday_Name_Description")]
		[PlaceHolder("Holiday_Name_PlaceHolder")]
		[Display(Name = "Holiday_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Name { get; set; }

		[DataMember]
		[StringLength(255)]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[FieldDescription("Holiday_Description_Description")]
		[PlaceHolder("Holiday_Description_PlaceHolder")]
		[Display(Name = "Holiday_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Description { get; set; }

		[Required]
		[DataMember]
		[FieldDescription("Holiday_WillReoccur_Description")]
		[PlaceHolder("Holiday_WillReoccur_PlaceHolder")]
		[Display(Name = "Holiday_WillReoccur_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		public bool WillReoccur { get; set; }

		/// <summary>
		/// Entity Framework checks this row version on update, so a save fails if the row changed
		/// after it was loaded.
		/// </summary>
		[ConcurrencyCheck]
		[Timestamp]
		public Byte[] TimeStamp { get; set; }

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

        /// <summary>
        /// The assignment collections are virtual so Entity Framework can load them lazily. Both
        /// constructors fill them with empty lists.
        /// </summary>
        [Bindable(false)]
        [IgnoreDataMember]
        public virtual ICollection<HolidayUserGroupAssignment> HolidayUserGroups { get; set; }

        [Bindable(false)]
        [IgnoreDataMember]
        public virtual ICollection<HolidayDoorGroupAssignment> HolidayDoorGroups { get; set; }

        [Bindable(false)]
        [IgnoreDataMember]
        public virtual ICollection<HolidayFloorGroupAssignment> HolidayFloorGroups { get; set; }

		[Bindable(false)]
		[IgnoreDataMember]
		public virtual ICollection<HolidayIOGroupAssignment> HolidayIOGroups { get; set; }


		#endregion

		#region ctor

		public Holiday(String name, DateTime initialDate, Boolean willReoccur, int customerIdentifier, String description = null) {
            // Defaults are applied before the assignments below. Any value that SetDefaults gives
            // to Name, InitialDate, WillReoccur, CustomerIdentifier or Description is then
            // replaced by the arguments.
            SetDefaults();
			Name = name;
			InitialDate = initialDate;
			WillReoccur = willReoccur;
			CustomerIdentifier = customerIdentifier;
			Description = description;
            HolidayDoorGroups = new List<HolidayDoorGroupAssignment>();
			HolidayUserGroups = new List<HolidayUserGroupAssignment>();
			HolidayFloorGroups = new List<HolidayFloorGroupAssignment>();
			HolidayIOGroups = new List<HolidayIOGroupAssignment>();
		}

		/// <summary>
		/// Unlike the full constructor, this one does not call SetDefaults. Callers that want
		/// defaults have to call it themselves.
		/// </summary>
		public Holiday() {
			HolidayDoorGroups = new List<HolidayDoorGroupAssignment>();
			HolidayUserGroups = new List<HolidayUserGroupAssignment>();
			HolidayFloorGroups = new List<HolidayFloorGroupAssignment>();
			HolidayIOGroups = new List<HolidayIOGroupAssignment>();
		}

        public void SetDefaults() {
            DefaultsModelManager.SetToDefaults(this);
        }

		#endregion
	}
}
