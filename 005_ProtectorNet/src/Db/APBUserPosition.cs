using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
	/// <summary>
	/// The anti-passback area a user was last seen in on a site, one row per user and site.
	/// </summary>
	[DataContract]
	public class APBUserPosition
	{
		[Key]
		[Column(Order = 0)]
		[ForeignKey("User")]
		[DataMember]
		public int UserId { get; set; }

		[IgnoreDataMember]
		public virtual User User { get; set; }

		[Key]
		[Column(Order = 1)]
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
