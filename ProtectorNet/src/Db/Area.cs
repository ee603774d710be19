/*
 * Database and data-contract model of an area that belongs to a site and a partition, with a
 * soft-delete flag derived from DeletedOn.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
	/// <summary>
	/// An anti-passback area of a site; the panels know it by AreaNumber.
	/// </summary>
	[DataContract]
	public class Area : ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges
	{
		/// <summary>
		/// Returns PanelChangeAffectsMethod.AllSettings for every area. The Ignore,
		/// IgnoreDataMember and NotMapped attributes keep it out of storage and serialisation.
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

		[Required]
		[StringLength(60)]
		[DataMember]
		[SupportsModelBinding]
		public string Name { get; set; }

		[StringLength(255)]
		[DataMember]
		[SupportsModelBinding]
		public string Description { get; set; }

		[DataMember]
		public int AreaNumber { get; set; }

		[IgnoreDataMember]
		[NotMapped]
		public bool Deleted
		{
			get { return DeletedOn != null; }
		}

		[DataMember]
		public DateTime? DeletedOn { get; set; }

		[IgnoreDataMember]
		public virtual Site Site { get; set; }

		[DataMember]
		[ForeignKey("Site")]
		public int SiteId { get; set; }

		[IgnoreDataMember]
		public virtual Partition Partition { get; set; }

		[DataMember]
		[ForeignKey("Partition")]
		public int PartitionId { get; set; }

		public Area() { }

		/// <summary>
		/// SiteId and PartitionId are left at 0 for the caller to set.
		/// </summary>
		public Area(string name, int areaNumber, string description = null)
		{
			Name = name;
			AreaNumber = areaNumber;
			Description = description;
		}
	}
}
