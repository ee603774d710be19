/*
 * Stopping the fire alarm yields a reply with no fields, so the factory returns a new instance.
 */
namespace ProtectorNet.CommServer
{
	public class StopFireAlarmPanelCommand
	{
		private StopFireAlarmPanelCommand()
		{
		}

		public static StopFireAlarmPanelCommand PopulateFieldsFromData(byte[] data)
		{
			StopFireAlarmPanelCommand result = new StopFireAlarmPanelCommand();

			return result;
		}
	}
}
