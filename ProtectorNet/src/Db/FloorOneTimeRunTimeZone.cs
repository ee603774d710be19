using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Core.Objects;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.Validators;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
	/// <summary>
	/// A one-time floor schedule from StartTime to StopTime. It is soft-deleted through DeletedOn.
	/// </summary>
	public class FloorOneTimeRunTimeZone : ISoftDeletable, IAmVersioned, IValidatableObject, IActor,
		IBelongToAPartition, IAffectPanelChanges
	{
		public const int MAX_PER_FLOOR = 32;

		[Ignore, NotMapped, IgnoreDataMember]
		public PanelChangeTracker.PanelChangeAffectsMethod AffectsChanges
		{
			// A constant reported to the panel change tracker; it is neither stored nor
			// serialized.
			get
			{
				return PanelChangeAffectsMethod.OnDateRangeMidnight;
			}
		}

		[IgnoreDataMember]
        public virtual Partition Partition { get; set; }
        [Required, DisplayName( "Partition" ), ForeignKey( "Partition" )]
        [DataMember]
		public int PartitionId { get; set; }

		[Key, DataMember]
		public int Id { get; set; }

		[Required]
		[DataMember]
		[StringLength( 60, MinimumLength = 2 )]
		[MayNotContainValidator( new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' } )]
		[FieldDescription( "OneTimeRunTimeZone_Name_Description" )]
		[PlaceHolder( "OneTimeRunTimeZone_Name_PlaceHolder" )]
		[Display( Name = "OneTimeRunTimeZone_Name_Label", ResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
		[ProtectorNet.Db.ModelBinder.SupportsModelBinding]
		[IgnorePanelChange]
		public string Name { get; set; }

		[DataMember]
		[StringLength( 255 )]
		[MayNotContainValidator( new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' } )]
		[FieldDescription( "OneTimeRunTimeZone_Description_Description" )]
		[PlaceHolder( "OneTimeRunTimeZone_Description_PlaceHolder" )]
		[Display( Name = "OneTimeRunTimeZone_Description_Label", ResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
		[ProtectorNet.Db.ModelBinder.SupportsModelBinding]
		[IgnorePanelChange]
		public string Description { get; set; }

		/// <summary>
		/// Row version used for optimistic concurrency. Saving a row that changed since it was
		/// loaded fails instead of overwriting.
		/// </summary>
		[ConcurrencyCheck, Timestamp, IgnoreDataMember]
		[IgnorePanelChange]
		public byte[] TimeStamp { get; set; }


        [Required]
        [DataMember]
		[FieldDescription( "OneTimeRunTimeZone_StartTime_Description" )]
		[PlaceHolder( "OneTimeRunTimeZone_StartTime_PlaceHolder" )]
		[Display( Name = "OneTimeRunTimeZone_StartTime_Label", ResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
		[DateLessThenValidator( "StopTime", ErrorMessageResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
        public DateTime StartTime { get; set; }

        [Required]
        [DataMember]
		[FieldDescription( "OneTimeRunTimeZone_StopTime_Description" )]
		[PlaceHolder( "OneTimeRunTimeZone_StopTime_PlaceHolder" )]
        [Display(Name = "OneTimeRunTimeZone_StopTime_Label", ResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions))]
		[DateGreaterThenValidator( "StartTime", ErrorMessageResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// A single backing field shared by TimeSpanState (the enum, not stored) and
        /// TimeSpanStateVal (the stored column), so the two always agree.
        /// </summary>
        private int timeSpanState;
        [NotMapped]
        [DataMember]
		[FieldDescription( "OneTimeRunTimeZone_TimeSpanState_Description" )]
		[PlaceHolder( "OneTimeRunTimeZone_TimeSpanState_PlaceHolder" )]
		[Display( Name = "OneTimeRunTimeZone_TimeSpanState_Label", ResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
		[ProtectorNet.Db.ModelBinder.SupportsModelBinding]
		public FloorTimeZoneMode TimeSpanState
        {
            get { return (FloorTimeZoneMode)timeSpanState; }
            set { timeSpanState = (int)value; }
        }

        /// <summary>
        /// The stored column. Its setter is protected, so outside code changes the state through
        /// TimeSpanState.
        /// </summary>
        [Required]
        [DataMember]
        [Column("TimeSpanState")]
        [DisplayName("TimeSpanState")]
		[FieldDescription( "OneTimeRunTimeZone_TimeSpanState_Description" )]
		[PlaceHolder( "OneTimeRunTimeZone_TimeSpanState_PlaceHolder" )]
		[Display( Name = "OneTimeRunTimeZone_TimeSpanState_Label", ResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
		[ProtectorNet.Db.ModelBinder.SupportsModelBinding]
		public int TimeSpanStateVal
        {
            get { return timeSpanState; }
            protected set { timeSpanState = value; }
        }


        [Bindable(false)]
		public virtual Floor Floor { get; set; }

        [Required]
        [ForeignKey("Floor")]
        [DataMember]
        [DisplayName("Floor")]
        [Bindable(false)]
		[FieldDescription( "OneTimeRunTimeZone_FloorId_Description" )]
		[PlaceHolder( "OneTimeRunTimeZone_FloorId_PlaceHolder" )]
		[Display( Name = "OneTimeRunTimeZone_FloorId_Label", ResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
		public int FloorId { get; set; }



        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Derived only from DeletedOn; clearing DeletedOn makes the row active again.
        /// </summary>
        public bool Deleted { get { return DeletedOn != null; } }

        public IEnumerable<ValidationResult> Validate( ValidationContext validationContext )
        {
            List<ValidationResult> validationRes = new List<ValidationResult>();
            // Only a start after the stop is rejected here. Equal start and stop times pass this
            // check.
            if( StartTime > StopTime )
            {
                validationRes.Add( new ValidationResult( "Start Time Cannot be Greater then Stop Time" ) );
            }
            return validationRes;
        }
    }
}
