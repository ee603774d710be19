using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
	/// <summary>
	/// Daily span of a floor-group holiday time zone. It has no partition of its own and takes the
	/// partition of its parent time zone.
	/// </summary>
	[DataContract]
    public class HolidayFloorGroupTimeSpan : ISoftDeletable,IAffectPanelChanges ,IBelongToAPartitionIndirectly
	{
        /// <summary>
        /// Computed value that is not stored: OrmLite, Entity Framework and serialization all skip
        /// it.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges { get { return PanelChangeAffectsMethod.TimeSpans; } }

        [Key]
        [DataMember]
        public int Id { get; set; }


        [NotMapped]
        [DataMember]
        public Int32 StartMinFromMidnight
        {
            // Time of day in whole minutes, so 06:30 gives 390. The date part and any seconds are
            // dropped.
            get { return (Int32)(StartTime.TimeOfDay).TotalMinutes; }
        }

        [NotMapped]
        [DataMember]
        public Int32 StopMinFromMidnight
        {
            get { return (Int32)(StopTime.TimeOfDay).TotalMinutes; }
        }

        [IgnoreDataMember]
        [Required]
        public DateTime StartTime { get; set; }

        [IgnoreDataMember]
        [Required]
        public DateTime StopTime { get; set; }

        [IgnoreDataMember]
        [Required]
        public Int32 TimeSpanLength { get; set; }


        [NotMapped]
        [DataMember]
        public FloorTimeZoneMode TimeSpanState
        {
            // The enum and TimeSpanStateVal share one backing int, so the stored column and the
            // enum always agree. Any int is cast through without a check.
            get { return (FloorTimeZoneMode)timeSpanState; }
            set { timeSpanState = (Int32)value; }
        }

        private Int32 timeSpanState;

        [DisplayName("TimeSpanState")]
        [Required]
        [Column("TimeSpanState")]
        [DataMember]
        public Int32 TimeSpanStateVal { get { return timeSpanState; } set { timeSpanState = value; } }

        [NotMapped]
        [IgnoreDataMember]
        public Boolean Deleted
        {
            get { return DeletedOn.HasValue; }
        }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [DisplayName("TimeZone")]
        [Required]
        [ForeignKey("TimeZone")]
        public Int32 TimeZoneId { get; set; }

        public virtual HolidayFloorGroupTimeZone TimeZone { get; set; }

        public HolidayFloorGroupTimeSpan(DateTime startTime, DateTime stopTime, FloorTimeZoneMode state)
        {
            TimeSpanState = state;
            StartTime = startTime;
            StopTime = stopTime;
            TimeSpanState = state;
        }

        public HolidayFloorGroupTimeSpan(int startTime, int stopTime, FloorTimeZoneMode state)
        {
            TimeSpanState = state;
            // Minutes are added to a fixed base date, so 390 becomes 06:30. A value of 1440 or
            // more rolls into the next day, and StartMinFromMidnight wraps back toward 0.
            StartTime = new DateTime(2012, 1, 1).AddMinutes(startTime);
            StopTime = new DateTime(2012,1,1).AddMinutes(stopTime);
            TimeSpanState = state;
        }

        public HolidayFloorGroupTimeSpan()
        {
        }


        public int GetPartitionId(MainDatabaseContext dbContext)
        {
            // Yields 0 when no time zone with this id exists.
            return  dbContext.HolidayFloorGroupTimeZones.Where(a => a.Id == TimeZoneId).Select(a => a.PartitionId).FirstOrDefault();
        }
	}
}
