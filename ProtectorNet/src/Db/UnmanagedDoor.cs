using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Db.ModelBinder;

namespace ProtectorNet.Db
{
	/// <summary>
	/// A door the panel does not control: only its contact input is watched, to report it open or
	/// closed.
	/// </summary>
	[DataContract]
	public class UnmanagedDoor : DoorBase
	{
		[DataMember]
		[ForeignKey("Input")]
		[SupportsModelBinding]
		public int? InputId { get; set; }

		[IgnoreDataMember]
		public virtual PanelInputConfiguration Input { get; set; }

		public UnmanagedDoor() { }

		public UnmanagedDoor(Customer customer, HardwarePanel parentPanel, PanelInputConfiguration input, string name, string description)
			: base(customer, name, description)
		{
			ParentPanel = parentPanel;
			Input = input;
		}
	}
	/// <summary>
	/// An unmanaged door read with its contact input's index on the panel (PanelIndex); a query
	/// result, not a table.
	/// </summary>
	[NotMapped]
	public class UnmanagedDoorWithPanelConfig : UnmanagedDoor
	{
		public int PanelIndex { get; set; }

		public int AssociatedInputId { get; set; }
	}
}
