using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
	/// <summary>
	/// Gives an access privilege group a reader during a user time zone.
	/// </summary>
	[DataContract]
	public class APGReaderAssignment
	{
		[Key]
		[DataMember]
		public int Id { get; set; }

		[IgnoreDataMember]
		public virtual AccessPrivilegeGroup AccessPrivilegeGroup { get; set; }

		[DataMember]
		[ForeignKey("Reader")]
		public int ReaderId { get; set; }

		[IgnoreDataMember]
		public virtual Reader Reader { get; set; }

		[DataMember]
		[ForeignKey("UserTimeZone")]
		public int UserTimeZoneId { get; set; }

		[IgnoreDataMember]
		public virtual UserTimeZone UserTimeZone { get; set; }
	}

	/// <summary>
	/// Gives an access privilege group a floor during a user time zone.
	/// </summary>
	[DataContract]
	public class APGFloorAssignment
	{
		[Key]
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		[ForeignKey("AccessPrivilegeGroup")]
		public int AccessPrivilegeGroupId { get; set; }

		[IgnoreDataMember]
		public virtual AccessPrivilegeGroup AccessPrivilegeGroup { get; set; }

		[DataMember]
		[ForeignKey("Floor")]
		public int FloorId { get; set; }

		[IgnoreDataMember]
		public virtual Floor Floor { get; set; }

		[DataMember]
		[ForeignKey("UserTimeZone")]
		public int UserTimeZoneId { get; set; }

		[IgnoreDataMember]
		public virtual UserTimeZone UserTimeZone { get; set; }
	}
}
