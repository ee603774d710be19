/*
 * Database and data-contract models for a camera found on an integrator, and for the links that
 * show a camera with a door or an elevator. Navigation properties are left out of serialisation,
 * so serialised objects carry only the foreign-key ids. The ValnebexV1 renderer reads
 * CameraAddress3 and CameraAddress1 of each camera.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.CameraIntegration;

namespace ProtectorNet.Db
{
	/// <summary>
	/// A camera found on an integrator. The meaning of the CameraAddress and CameraInfo values
	/// depends on the integrator type.
	/// </summary>
	[DataContract]
	public class Camera : IActor, IBelongToAPartition
	{
		[Key]
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string CameraType { get; set; }

		[DataMember]
		public string CameraAddress1 { get; set; }

		[DataMember]
		public string CameraAddress2 { get; set; }

		[DataMember]
		public string CameraAddress3 { get; set; }

		[DataMember]
		public string CameraAddress4 { get; set; }

		[DataMember]
		public string CameraInfo1 { get; set; }

		[DataMember]
		public string CameraInfo2 { get; set; }

		[DataMember]
		public string CameraInfo3 { get; set; }

		[DataMember]
		public string CameraInfo4 { get; set; }

		[DataMember]
		public bool Enable { get; set; }

		[DataMember]
		public CameraStates CameraState { get; set; }

		/// <summary>
		/// Id of the last synchronisation that found this camera.
		/// </summary>
		[DataMember]
		public string LastSyncId { get; set; }

		[DataMember]
		public DateTime? LastSynced { get; set; }

		[DataMember]
		public bool SyncFailed { get; set; }

		[DataMember]
		[ForeignKey("Partition")]
		public int PartitionId { get; set; }

		[IgnoreDataMember]
		public virtual Partition Partition { get; set; }

		[IgnoreDataMember]
		public virtual CameraIntegrator CameraIntegrator { get; set; }

		[DataMember]
		[ForeignKey("CameraIntegrator")]
		public int CameraIntegratorId { get; set; }

		[IgnoreDataMember]
		public virtual ICollection<CameraAssociation> Associations { get; set; }

		/// <summary>
		/// Associations starts empty, so a new camera can be linked before saving.
		/// </summary>
		public Camera()
		{
			Associations = new List<CameraAssociation>();
		}
	}

	/// <summary>
	/// Shows a camera (at a preset) with a door or an elevator.
	/// </summary>
	[DataContract]
	public class CameraAssociation
	{
		[Key]
		[DataMember]
		public int Id { get; set; }

		[IgnoreDataMember]
		public virtual Camera Camera { get; set; }

		[DataMember]
		[ForeignKey("Camera")]
		public int CameraId { get; set; }

		[DataMember]
		public string CameraPreset { get; set; }

		[DataMember]
		public bool IsPrimary { get; set; }

		[IgnoreDataMember]
		public virtual DoorBase Door { get; set; }

		/// <summary>
		/// DoorId and ElevatorId are both nullable, and nothing in this class requires either one
		/// to be set.
		/// </summary>
		[DataMember]
		[ForeignKey("Door")]
		public int? DoorId { get; set; }

		[IgnoreDataMember]
		public virtual Elevator Elevator { get; set; }

		[DataMember]
		[ForeignKey("Elevator")]
		public int? ElevatorId { get; set; }
	}
}
