/*
 * Database and data-contract model of an elevator on an elevator panel, with its floors, an
 * optional reader and an optional camera integrator. The parameterless constructor sets the timing
 * defaults and empty collections. The full constructor chains to it, so both paths start with a
 * 200 ms pulse and a 3000 ms wait. Soft deletion follows DeletedOn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
	/// <summary>
	/// An elevator driven by an elevator panel; each floor button is one relay of the panel.
	/// </summary>
	[DataContract]
	public class Elevator : ISoftDeletable, IActor, IBelongToACustomer, IAffectPanelChanges
	{
		/// <summary>
		/// Returns PanelChangeAffectsMethod.All, whereas an Area reports AllSettings; it is
		/// computed, not stored or serialised.
		/// </summary>
		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges
		{
			get { return PanelChangeAffectsMethod.All; }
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

		/// <summary>
		/// Neither StartingFloorNumber nor NumberOfFloors is checked against the Floors collection
		/// here.
		/// </summary>
		[DataMember]
		public int StartingFloorNumber { get; set; }

		[DataMember]
		public int NumberOfFloors { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public bool ButtonSensing { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public bool BritishFloorNumbering { get; set; }

		/// <summary>
		/// Milliseconds a floor relay is pulsed.
		/// </summary>
		[DataMember]
		[SupportsModelBinding]
		public int RelayPulseTime { get; set; }

		/// <summary>
		/// Milliseconds the panel waits for a floor button after a card is accepted.
		/// </summary>
		[DataMember]
		[SupportsModelBinding]
		public int InputWaitTime { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public bool InputsInverted { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public bool OutputsNormallyClosed { get; set; }

		[IgnoreDataMember]
		[NotMapped]
		public bool Deleted
		{
			get { return DeletedOn != null; }
		}

		[DataMember]
		public DateTime? DeletedOn { get; set; }

		[IgnoreDataMember]
		public virtual Reader Reader { get; set; }

		/// <summary>
		/// Nullable, so an elevator may have no reader; CameraIntegratorId may likewise be null.
		/// </summary>
		[DataMember]
		[ForeignKey("Reader")]
		[SupportsModelBinding]
		public int? ReaderId { get; set; }

		[IgnoreDataMember]
		public virtual CameraIntegrator CameraIntegrator { get; set; }

		[DataMember]
		[ForeignKey("CameraIntegrator")]
		[SupportsModelBinding]
		public int? CameraIntegratorId { get; set; }

		[IgnoreDataMember]
		public virtual ElevatorPanel ParentPanel { get; set; }

		[DataMember]
		[ForeignKey("ParentPanel")]
		public int ParentPanelId { get; set; }

		[IgnoreDataMember]
		public virtual Customer Customer { get; set; }

		[DataMember]
		[ForeignKey("Customer")]
		public int CustomerId { get; set; }

		/// <summary>
		/// Unlike the other navigation properties, Floors is a data member, so serialising an
		/// elevator includes its floors.
		/// </summary>
		[DataMember]
		public virtual ICollection<Floor> Floors { get; set; }

		[IgnoreDataMember]
		public virtual ICollection<CameraAssociation> Associations { get; set; }

		public Elevator()
		{
			Floors = new List<Floor>();
			Associations = new List<CameraAssociation>();
			RelayPulseTime = 200;
			InputWaitTime = 3000;
		}

		public Elevator(Customer customer, ElevatorPanel parentPanel, string name, string description, int startingFloorNumber, int numberOfFloors, bool buttonSensing, bool britishFloorNumbering)
			: this()
		{
			// Only the Customer and ParentPanel navigation properties are set; CustomerId and
			// ParentPanelId stay 0 on the new object.
			Customer = customer;
			ParentPanel = parentPanel;
			Name = name;
			Description = description;
			StartingFloorNumber = startingFloorNumber;
			NumberOfFloors = numberOfFloors;
			ButtonSensing = buttonSensing;
			BritishFloorNumbering = britishFloorNumbering;
		}
	}
}
