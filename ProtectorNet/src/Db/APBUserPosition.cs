using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
	/// <summary>
	/// The anti-passback area a user was last seen in, and on which site; one row per user.
	/// </summary>
	[DataContract]
	public class APBUserPosition
	{
		[Key]
		[ForeignKey("User")]
		[DataMember]
		public int UserId { get; set; }

		[IgnoreDataMember]
		public virtual User User { get; set; }

		[ForeignKey("Site")]
		[DataMember]
		public int SiteId { get; set; }

		[IgnoreDataMember]
		public virtual Site Site { get; set; }

		[ForeignKey("Area")]
		[DataMember]
		public int? AreaId { get; set; }

		[IgnoreDataMember]
		public virtual Area Area { get; set; }

		[DataMember]
		public int? AreaNumber { get; set; }

		[DataMember]
		public int CustomerId { get; set; }

		[DataMember]
		public DateTime UpdatedOn { get; set; }

		[DataMember]
		public DateTime? ExpiresOn { get; set; }

		/// <summary>
		/// Site code and card number of the user's cards, for the panels.
		/// </summary>
		[NotMapped]
		public List<Tuple<int, int>> Cards { get; set; }

		[NotMapped]
		public int OriginatingPanelId { get; set; }

		[NotMapped]
		public ITenantConfig Tenant { get; set; }
	}
}
