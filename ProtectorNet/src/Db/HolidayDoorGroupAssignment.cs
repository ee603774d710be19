/*
 * Joins one Holiday, one HolidayDoorGroupTimeZone and one HolidayDoorGroup, each held both as a
 * navigation property and as a required foreign-key id. Only the ids and Id are serialized; the
 * navigation objects carry IgnoreDataMember.
 */
#region

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

#endregion

namespace ProtectorNet.Db {
	[DataContract]
	public class HolidayDoorGroupAssignment : IAffectPanelChanges, IBelongToAPartitionIndirectly {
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

        #region QueryEntities

        [IgnoreDataMember]
		public HolidayDoorGroupTimeZone TimeZone { get; set; }

		[DataMember]
		[Required]
		[ForeignKey("TimeZone")]
		public int TimeZoneId { get; set; }

		[IgnoreDataMember]
		public HolidayDoorGroup DoorGroup { get; set; }

		[DataMember]
		[Required]
		[ForeignKey("DoorGroup")]
		public int DoorGroupId { get; set; }

		[IgnoreDataMember]
		public Holiday Holiday { get; set; }

		[DataMember]
		[Required]
		[ForeignKey("Holiday")]
		public int HolidayId { get; set; }
		#endregion

		public HolidayDoorGroupAssignment() { }

		/// <summary>
		/// Sets only the navigation objects, so the three id properties stay 0 until they are
		/// filled in. GetPartitionId reads DoorGroupId, so before that it finds no group.
		/// </summary>
		public HolidayDoorGroupAssignment(Holiday holiday, HolidayDoorGroupTimeZone tz, HolidayDoorGroup group) {
			Holiday = holiday;
			TimeZone = tz;
			DoorGroup = group;
		}

		#region IBelongToAPartitionIndirectly Members

		public int GetPartitionId(MainDatabaseContext dbContext) {
			// The partition comes from the door group, not the holiday. The method returns 0 when
			// no door group matches.
			return (from a in dbContext.HolidayDoorGroups
				where a.Id == DoorGroupId
				select a.PartitionId).FirstOrDefault();
		}

		#endregion
	}
}
