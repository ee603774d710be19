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
	/// <summary>
	/// Links one holiday to one holiday floor group and the HolidayFloorGroupTimeZone that applies on
	/// that holiday.
	/// </summary>
	[DataContract]
	public class HolidayFloorGroupAssignment : IAffectPanelChanges, IBelongToAPartitionIndirectly {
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

        /// <summary>
        /// These navigation properties are not virtual, so they are not lazy-loaded. They stay null
        /// unless set, included in the query or attached.
        /// </summary>
        [IgnoreDataMember]
		public HolidayFloorGroupTimeZone TimeZone { get; set; }

		[DataMember]
		[Required]
		[ForeignKey("TimeZone")]
		public int TimeZoneId { get; set; }

		[IgnoreDataMember]
		public HolidayFloorGroup FloorGroup { get; set; }

		[DataMember]
		[Required]
		[ForeignKey("FloorGroup")]
		public int FloorGroupId { get; set; }

		[IgnoreDataMember]
		public Holiday Holiday { get; set; }

		[DataMember]
		[Required]
		[ForeignKey("Holiday")]
		public int HolidayId { get; set; }
		#endregion

		public HolidayFloorGroupAssignment() { }

		/// <summary>
		/// Only the navigation objects are set here. TimeZoneId, FloorGroupId and HolidayId remain 0
		/// on this object.
		/// </summary>
		public HolidayFloorGroupAssignment(Holiday holiday, HolidayFloorGroupTimeZone tz, HolidayFloorGroup group) {
			Holiday = holiday;
			TimeZone = tz;
			FloorGroup = group;
		}

		#region IBelongToAPartitionIndirectly Members

		/// <summary>
		/// The partition comes from the floor group. This returns 0 when FloorGroupId matches no
		/// group, including while it is still 0.
		/// </summary>
		public int GetPartitionId(MainDatabaseContext dbContext) {
			return (from a in dbContext.HolidayFloorGroups
				where a.Id == FloorGroupId
				select a.PartitionId).FirstOrDefault();
		}

		#endregion
	}
}
