/*
 * Defines a named door time zone in a partition that owns a set of DoorTimeSpan rows, and checks
 * through IValidatableObject that those spans cover each listed day without gaps. Validate hands
 * the work to ValidateTimeSpans. That method groups the spans by day, sorts each day by start
 * time, and walks the spans, comparing each start with the minute after the previous stop. A small
 * extension lets several spans be added to the collection in one call.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Db.Validators;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;

#endregion

namespace ProtectorNet.Db {

	[DataContract]
	public class DoorTimeZone : IAmVersioned, ISoftDeletable, IValidatableObject, IActor, IBelongToAPartition, IAffectPanelChanges {

		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges {
			get { return PanelChangeAffectsMethod.OnlyDoorTimeZones; }
		}

		[Key]
		[DataMember]
		public int Id { get; set; }

		[Required]
		[DataMember]
		[StringLength(60, MinimumLength = 2)]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[FieldDescription("DoorTimeZone_Name_Description")]
		[PlaceHolder("DoorTimeZone_Name_PlaceHolder")]
		[Display(Name = "DoorTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Name { get; set; }

		[DataMember]
		[StringLength(255)]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[FieldDescription("DoorTimeZone_Description_Description")]
		[PlaceHolder("DoorTimeZone_Description_PlaceHolder")]
		[Display(Name = "DoorTimeZone_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Description { get; set; }

		/// <summary>
		/// This is a row-version token. With Timestamp and ConcurrencyCheck, Entity Framework puts
		/// the loaded value in the WHERE clause of each update, so a save fails if another writer
		/// changed the row in the meantime.
		/// </summary>
		[ConcurrencyCheck]
		[Timestamp]
		[IgnorePanelChange]
		public Byte[] TimeStamp { get; set; }

		#region ISoftDeletable Members

		[IgnoreDataMember]
		[Bindable(false)]
		public bool Deleted {
			// A zone counts as soft-deleted once DeletedOn is set; Deleted is only computed from
			// it.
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

        [DataMember]
        public ICollection<DoorTimeSpan> TimeSpans { get; set; }

		#endregion

		#region Ctors

		/// <summary>
		/// Both constructors start TimeSpans as an empty list, so spans can be added at once.
		/// Description stays null unless it is given.
		/// </summary>
		public DoorTimeZone(String name, String description = null) {
			Name = name;
			Description = description;
			TimeSpans = new List<DoorTimeSpan>();
		}

		protected DoorTimeZone() {
			TimeSpans = new List<DoorTimeSpan>();
		}

		#endregion

		#region IValidatableObject Members

		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
			var results = new List<ValidationResult>();

			// ValidateTimeSpans always returns at least one entry, so results is never empty. A
			// valid zone yields only ValidationResult.Success.
			results.AddRange(ValidateTimeSpans(validationContext));

			return results;
		}

		private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext) {
			var sortedTimeSpans =
				(TimeSpans ?? Enumerable.Empty<DoorTimeSpan>()).GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
			DayOfWeek dow = DayOfWeek.Sunday;

			var results = new List<ValidationResult>();

			if (TimeSpans != null) {
				// Zones that are already soft-deleted are not checked.
				if (!DeletedOn.HasValue) {
					foreach (var item in sortedTimeSpans) {
						var foreachTimeSpans = item.OrderBy(a => a.StartTime);

						int expectedStart = 0;
						int expectedStop = 0;
						// More than 40 spans on one day adds an error, but the walk still goes on,
						// so the same day can also report gap errors.
						if (foreachTimeSpans.Count() > 40) {
							results.Add(
								new ValidationResult(
									String.Format(
										"Door Time Zone only Supports {0} spans but Time Zone for {1} contains {2}", 40,
											item.Key,
										 foreachTimeSpans.Count())));
						}
						foreach (var timespan in foreachTimeSpans) {
							double actualStart = ((timespan.StartTime - timespan.StartTime.Date).TotalMinutes);

							// Each day must begin at minute 0, and each span must start one minute
							// after the previous stop. For example, spans 0–479 then 480–1439
							// pass. Spans 0–479 then 500–1439 fail at 500, because 480 was
							// expected.
							if (actualStart != expectedStart) {
								results.Add(new ValidationResult(String.Format("Expected a TimeSpan on {2} Starting at {0} but TimeSpan Started at {1} this is invalid", expectedStart, actualStart, timespan.DayOfWeek)));
							}

							expectedStop = (int)((timespan.StopTime - timespan.StopTime.Date).TotalMinutes);
							if (expectedStop >= 1439) {
								if (dow >= DayOfWeek.Saturday) {
									break;
								}
								dow++;
							}
							// Stop minutes are inclusive, so the next span is expected to start
							// one minute later.
							expectedStart = expectedStop + 1;
						}
						// The last span of a day must stop at minute 1439 or later. A day with no
						// spans forms no group and is not checked.
						if (expectedStop < 1439) {
							results.Add(new ValidationResult(String.Format("Expected a TimeSpan on {1} Stopping at 1439 but TimeSpan Stopped at {0} this is invalid", expectedStop, item.Key - 1)));
							expectedStop = 0;
						}
					}
				}
			}

			// Success is added only when no error was found, so it never appears alongside errors.
			if (results.Count == 0) {
				results.Add(ValidationResult.Success);
			}

			return results;
		}
		#endregion
	}

	public static class DTZExtensions {
		/// <summary>
		/// Adds each argument in order. This lets callers write zone.TimeSpans.AddRange(a, b, c) on
		/// an ICollection, which has no AddRange of its own.
		/// </summary>
		public static void AddRange(this ICollection<DoorTimeSpan> collection, params DoorTimeSpan[] data) {
			foreach (var item in data) {
				collection.Add(item);
			}
		}
	}
}
