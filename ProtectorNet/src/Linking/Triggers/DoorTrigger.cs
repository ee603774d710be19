using ProtectorNet.CommServer;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers
{
	///<summary>
	/// Additional trigger criteria specific to Doors
	///</summary>
	public class DoorTrigger : DeviceTriggerBase
	{
		///<summary>
		/// Actual event state type
		///</summary>
		public DoorTriggers TriggerType { get; set; }


		///<summary>
		/// Camera identifier on Surveillance linked to this event
		///</summary>
		public int? CameraDeviceId { get; set; }

		///<summary>
		/// Provider type of the camera(s) linked to this event
		///</summary>
		public string CameraDeviceType { get; set; }

		public string CameraTime { get; set; }

		/// <summary>
		/// Door triggers carry only the event state plus camera fields, which are left unset here
		/// for callers to fill.
		/// </summary>
		public DoorTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, DoorTriggers triggerType)
            : base(panelSession, deviceId, deviceIndex, deviceName)
		{
			DeviceType = ProtectorNet.Db.TriggerType.Door;
			TriggerType = triggerType;
		}
	}
}
