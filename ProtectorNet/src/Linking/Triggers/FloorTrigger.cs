using ProtectorNet.CommServer;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers
{
	///<summary>
	/// Additional trigger criteria specific to Floor's
	///</summary>
	public class FloorTrigger : DeviceTriggerBase
	{
		///<summary>
		/// Actual event state type
		///</summary>
		public FloorTriggers TriggerType { get; set; }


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
		/// Floor triggers carry only the event state plus camera fields, which are left unset here
		/// for callers to fill.
		/// </summary>
		public FloorTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, FloorTriggers triggerType)
            : base(panelSession, deviceId, deviceIndex, deviceName)
		{
			DeviceType = ProtectorNet.Db.TriggerType.Floor;
			TriggerType = triggerType;
		}
	}
}
