/*
 * Database and data-contract model of a camera integrator in a partition, with its cameras and the
 * doors and elevators that use it. Soft deletion works through DeletedOn. The three collections
 * start empty, so a new integrator can be filled before saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.CameraIntegration;
using ProtectorNet.Db.ModelBinder;

namespace ProtectorNet.Db
{
	/// <summary>
	/// A video system the cameras are synchronised from, reached at Address with Username and
	/// Password.
	/// </summary>
	[DataContract]
	public class CameraIntegrator : ISoftDeletable, IActor, IBelongToAPartition
	{
		[Key]
		[DataMember]
		public int Id { get; set; }

		[Required]
		[StringLength(60)]
		[DataMember]
		[SupportsModelBinding]
		public string Name { get; set; }

		[DataMember]
		public CameraIntegratorType IntegratorType { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public string Address { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public string AddressAdditional { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public string Username { get; set; }

		/// <summary>
		/// Password can be model-bound from a form but is left out of the data contract, so
		/// data-contract serialisation does not include it.
		/// </summary>
		[IgnoreDataMember]
		[SupportsModelBinding]
		public string Password { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public bool HTTPSProxy { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public string TimeZone { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public bool EnableGpuAcceleration { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public int PlaybackSync { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public int IntegratorFlags { get; set; }

		/// <summary>
		/// The ValnebexV1 renderer uses this as a camera count per page: 0 means 16, a negative
		/// value means all cameras, and anything above 16 is capped at 16.
		/// </summary>
		[DataMember]
		[SupportsModelBinding]
		public VideoMatrix PreferedVideoMatrix { get; set; }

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
		public virtual ICollection<Camera> Cameras { get; set; }

		[IgnoreDataMember]
		public virtual ICollection<DoorBase> Doors { get; set; }

		[IgnoreDataMember]
		public virtual ICollection<Elevator> Elevators { get; set; }

		public CameraIntegrator()
		{
			Cameras = new List<Camera>();
			Doors = new List<DoorBase>();
			Elevators = new List<Elevator>();
		}
	}
}
