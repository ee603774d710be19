using ProtectorNet.CommServer;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers
{
	///<summary>
	/// Additional trigger criteria specific to Inputs
	///</summary>
	public class InputTrigger : DeviceTriggerBase
	{
		///<summary>
		/// Actual event state type
		///</summary>
		public InputTriggers TriggerType { get; set; }


		/// <summary>
		/// Input triggers carry only the event state on top of the base device criteria.
		/// </summary>
		public InputTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, InputTriggers triggerType)
            : base(panelSession, deviceId, deviceIndex, deviceName)
		{
			DeviceType = ProtectorNet.Db.TriggerType.Input;
			TriggerType = triggerType;
		}
	}
}
