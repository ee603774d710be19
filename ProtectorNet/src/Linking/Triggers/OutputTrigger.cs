using ProtectorNet.CommServer;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers
{
	///<summary>
	/// Additional trigger criteria specific to Outputs
	///</summary>
	public class OutputTrigger : DeviceTriggerBase
	{
		///<summary>
		/// Actual event state type
		///</summary>
		public OutputTriggers TriggerType { get; set; }


		/// <summary>
		/// Output triggers carry only the event state on top of the base device criteria.
		/// </summary>
		public OutputTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, OutputTriggers triggerType)
            : base(panelSession, deviceId, deviceIndex, deviceName)
		{
			DeviceType = ProtectorNet.Db.TriggerType.Output;
			TriggerType = triggerType;
		}
	}
}
