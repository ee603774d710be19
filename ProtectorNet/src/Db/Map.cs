using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Enums;

namespace ProtectorNet.Db
{
	/// <summary>
	/// A floor plan image (Width x Height pixels) with the devices placed on it.
	/// </summary>
	[DataContract]
	public class Map : ISoftDeletable, IActor, IBelongToAPartition
	{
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
		public int Width { get; set; }

		[DataMember]
		public int Height { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public int? SiteId { get; set; }

		[IgnoreDataMember]
		[NotMapped]
		public bool Deleted
		{
			get { return DeletedOn != null; }
		}

		[DataMember]
		public DateTime? DeletedOn { get; set; }

		[IgnoreDataMember]
		public virtual Partition Partition { get; set; }

		[DataMember]
		[ForeignKey("Partition")]
		public int PartitionId { get; set; }

		[IgnoreDataMember]
		public virtual ICollection<MapObject> Objects { get; set; }

		public Map()
		{
			Objects = new List<MapObject>();
		}
	}

	/// <summary>
	/// A device placed on a map at X, Y (pixels) and layer Z; the Id of the item its Type names
	/// is set.
	/// </summary>
	[DataContract]
	public class MapObject : IActor
	{
		[Key]
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public MapObjectType Type { get; set; }

		[DataMember]
		public int X { get; set; }

		[DataMember]
		public int Y { get; set; }

		[DataMember]
		public int Z { get; set; }

		[DataMember]
		public string Data { get; set; }

		[IgnoreDataMember]
		public virtual Map Map { get; set; }

		[DataMember]
		[ForeignKey("Map")]
		public int MapId { get; set; }

		[DataMember]
		public int? DoorId { get; set; }

		[DataMember]
		public int? FloorId { get; set; }

		[DataMember]
		public int? CameraId { get; set; }

		[DataMember]
		public int? InputId { get; set; }

		[DataMember]
		public int? OutputId { get; set; }

		[DataMember]
		public int? AreaId { get; set; }

		/// <summary>
		/// The Id of the item the object stands for, whatever its type.
		/// </summary>
		[NotMapped]
		[DataMember]
		public int? DeviceId
		{
			get { return DoorId ?? FloorId ?? CameraId ?? InputId ?? OutputId ?? AreaId; }
		}
	}
}
