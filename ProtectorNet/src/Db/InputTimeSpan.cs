#region

using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

#endregion

namespace ProtectorNet.Db {
	/// <summary>
	/// Span of one weekday inside a input time zone. Start and stop are kept as full DateTime
	/// values, but only their time of day is read by the minute properties and by the zone's
	/// validator.
	/// </summary>
	[DataContract]
	public class InputTimeSpan : ISoftDeletable, IAffectPanelChanges, IBelongToAPartitionIndirectly {
		#region IAffectPanelChanges Members

		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges {
			// A span change is reported as affecting all settings, while its parent zone reports
			// only input time zones.
			get { return PanelChangeAffectsMethod.AllSettings; }
		}

		#endregion

		[Key]
		[DataMember]
		public int Id { get; set; }

		[Required]
		[IgnoreDataMember]
		public DateTime StartTime { get; set; }

		[Required]
		[IgnoreDataMember]
		public DateTime StopTime { get; set; }

		[Required]
		[IgnoreDataMember]
		public int TimeSpanLength { get; set; }

		private int timeSpanState;

		/// <summary>
		/// This enum view and TimeSpanStateVal share one int field, so setting either changes the
		/// other. Only TimeSpanStateVal is mapped, to the TimeSpanState column.
		/// </summary>
		[NotMapped]
		[DataMember]
		public InputTimeZoneMode TimeSpanState {
			get { return (InputTimeZoneMode)timeSpanState; }
			set { timeSpanState = (int)value; }
		}

		[Required]
		[DisplayName("TimeSpanState")]
		[Column("TimeSpanState")]
		[DataMember]
		public Int32 TimeSpanStateVal {
			get { return timeSpanState; }
			protected set { timeSpanState = value; }
		}

		#region ISoftDeletable Members

		[IgnoreDataMember]
		[NotMapped]
		public bool Deleted {
			get { return DeletedOn != null; }
		}

		[DataMember]
		public DateTime? DeletedOn { get; set; }

		#endregion

		private int dayOfWeek;

		/// <summary>
		/// Same pattern as TimeSpanState: the enum view is unmapped and DayOfWeekVal holds the
		/// stored int.
		/// </summary>
		[NotMapped]
		[DataMember]
		public DayOfWeek DayOfWeek {
			get { return (DayOfWeek)dayOfWeek; }
			set { dayOfWeek = (int)value; }
		}

		[Required]
		[DisplayName("DayOfWeek")]
		[Column("DayOfWeek")]
		[DataMember]
		public Int32 DayOfWeekVal {
			get { return dayOfWeek; }
			protected set { dayOfWeek = value; }
		}

		[NotMapped]
		[DataMember]
		public int StartMinFromMidnight { get { return (int)((StartTime - StartTime.Date).TotalMinutes); } }

		[NotMapped]
		[DataMember]
		public int StopMinFromMidnight { get { return (int)((StopTime - StopTime.Date).TotalMinutes); } }

		#region QueryEntities

		#region Time Zone Entities

		public virtual InputTimeZone TimeZone { get; set; }

		[Required]
		[DisplayName("TimeZone")]
		[ForeignKey("TimeZone")]
		public int TimeZoneId { get; set; }
		#endregion



		#endregion

		#region ctor

		public InputTimeSpan() { }

		public InputTimeSpan(DayOfWeek dow, DateTime start, DateTime stop, InputTimeZoneMode state) {
			DayOfWeek = dow;
			StartTime = start;
			StopTime = stop;
			// Length is in seconds, not minutes. Example: a span from 00:00 to 07:59 gives 28740.
			TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds;
			TimeSpanState = state;
		}

		public InputTimeSpan(DayOfWeek dow, int start, int stop, InputTimeZoneMode state) {
			DayOfWeek = dow;
			// Minute offsets are added to a fixed base date. An offset past 1439 rolls into the
			// next day, so the minute properties wrap. Example: 1500 reads back as 60.
			StartTime = new DateTime(2012, 1, 1).AddMinutes(start);
			StopTime = new DateTime(2012, 1, 1).AddMinutes(stop);
			TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds; ;
			TimeSpanState = state;
		}

		#endregion
		#region IBelongToAPartitionIndirectly Members

		/// <summary>
		/// The partition comes from the parent time zone. This returns 0 when no zone has
		/// TimeZoneId.
		/// </summary>
		public int GetPartitionId(MainDatabaseContext dbContext) {
			return (from a in dbContext.InputTimeZones
				where a.Id == TimeZoneId
				select a.PartitionId).FirstOrDefault();
		}

		#endregion
	}
}
