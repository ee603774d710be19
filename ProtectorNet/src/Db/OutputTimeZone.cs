/*
 * Defines the stored output schedule: a named record that belongs to one partition and holds a
 * collection of per-weekday output spans. A row-version timestamp is used for optimistic
 * concurrency. Soft deletion is recorded through a nullable deletion date. Both constructors
 * create TimeSpans as an empty list, so it is never null on a new instance. A small extension lets
 * several spans be appended to any span collection in one call.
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

	/// <summary>
	/// Named output schedule made of per-weekday spans.
	/// </summary>
	[DataContract]
	public class OutputTimeZone : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges {

		/// <summary>
		/// Returns AllSettings unconditionally. Its three ignore attributes keep it out of storage
		/// and out of serialized output.
		/// </summary>
		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges {
			get { return PanelChangeAffectsMethod.AllSettings; }
		}

		[Key]
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Name must be 2 to 60 characters and must contain none of the listed characters.
		/// Uniqueness within a partition is not checked here; the output time zone service does
		/// that.
		/// </summary>
		[Required]
		[DataMember]
		[StringLength(60, MinimumLength = 2)]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[PlaceHolder("OutputTimeZone_Name_PlaceHolder")]
		[Display(Name = "OutputTimeZone_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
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
		/// Marked as an Entity Framework row version with a concurrency check, so a save made
		/// against a stale copy of the row fails instead of overwriting it.
		/// </summary>
		[ConcurrencyCheck]
		[Timestamp]
		[IgnorePanelChange]
		public Byte[] TimeStamp { get; set; }

		#region ISoftDeletable Members

		[IgnoreDataMember]
		[Bindable(false)]
		public bool Deleted {
			// Derived only from DeletedOn: setting any date there makes the zone count as deleted.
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
        public ICollection<OutputTimeSpan> TimeSpans { get; set; }

		#endregion

		#region Ctors

		/// <summary>
		/// TimeSpans starts as an empty list, so spans can be added before it is saved.
		/// </summary>
		public OutputTimeZone(String name, String description = null) {
			Name = name;
			Description = description;
			TimeSpans = new List<OutputTimeSpan>();
		}

		/// <summary>
		/// TimeSpans is also initialized here, so an instance created without a name still has a
		/// usable span collection.
		/// </summary>
		protected OutputTimeZone() {
			TimeSpans = new List<OutputTimeSpan>();
		}

		#endregion

	}

	public static class OTZExtensions {
		/// <summary>
		/// Adds each item in argument order, and calling it with no arguments adds nothing. An
		/// explicitly passed null array makes the foreach throw.
		/// </summary>
		public static void AddRange(this ICollection<OutputTimeSpan> collection, params OutputTimeSpan[] data) {
			foreach (var item in data) {
				collection.Add(item);
			}
		}
	}
}
