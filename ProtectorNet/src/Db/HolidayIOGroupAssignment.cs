/*
 * Maps one row that links a holiday, a holiday IO group and optional input and output holiday time
 * zones. The row stores no partition of its own. GetPartitionId reads it through the linked device
 * group, which is why DeviceGroupId is required.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
	/// <summary>
	/// Links one holiday to one holiday IO group and the input and output holiday time zones that
	/// apply on that holiday; either time zone may be left empty.
	/// </summary>
	[DataContract]
	public class HolidayIOGroupAssignment : IAffectPanelChanges, IBelongToAPartitionIndirectly
	{
		/// <summary>
		/// Any change to an assignment reports AllSettings to panel change tracking.
		/// </summary>
		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges
		{
			get { return PanelChangeAffectsMethod.AllSettings; }
		}

		[Key]
		[DataMember]
		public int Id { get; set; }

		[IgnoreDataMember]
		public HolidayInputGroupTimeZone InputTimeZone { get; set; }

		[DataMember]
		[ForeignKey("InputTimeZone")]
		public int? InputTimeZoneId { get; set; }

		[IgnoreDataMember]
		public HolidayOutputGroupTimeZone OutputTimeZone { get; set; }

		[DataMember]
		[ForeignKey("OutputTimeZone")]
		public int? OutputTimeZoneId { get; set; }

		[IgnoreDataMember]
		public HolidayIOGroup DeviceGroup { get; set; }

		[DataMember]
		[Required]
		[ForeignKey("DeviceGroup")]
		public int DeviceGroupId { get; set; }

		[IgnoreDataMember]
		public Holiday Holiday { get; set; }

		[DataMember]
		[Required]
		[ForeignKey("Holiday")]
		public int HolidayId { get; set; }

		public HolidayIOGroupAssignment() { }

		/// <summary>
		/// Sets only the navigation properties. The id fields keep their defaults (0, or null for
		/// the two time zones) until they are set elsewhere, and passing null for a time zone
		/// leaves that side empty.
		/// </summary>
		public HolidayIOGroupAssignment(Holiday holiday, HolidayInputGroupTimeZone inputTimeZone, HolidayOutputGroupTimeZone outputTimeZone, HolidayIOGroup group)
		{
			Holiday = holiday;
			InputTimeZone = inputTimeZone;
			OutputTimeZone = outputTimeZone;
			DeviceGroup = group;
		}

		/// <summary>
		/// Queries HolidayDeviceGroups on the given context for the row whose Id equals
		/// DeviceGroupId and returns its PartitionId. For example, a DeviceGroupId of 5 pointing at
		/// a group in partition 2 returns 2. If no row matches, FirstOrDefault yields 0.
		/// </summary>
		public int GetPartitionId(MainDatabaseContext dbContext)
		{
			return (from a in dbContext.HolidayDeviceGroups
				where a.Id == DeviceGroupId
				select a.PartitionId).FirstOrDefault();
		}
	}
}
