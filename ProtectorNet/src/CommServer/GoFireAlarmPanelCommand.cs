/*
 * Starting a fire alarm yields a reply with no fields; the factory just instantiates it.
 */
namespace ProtectorNet.CommServer
{
	public class GoFireAlarmPanelCommand
	{
		private GoFireAlarmPanelCommand()
		{
		}

		public static GoFireAlarmPanelCommand PopulateFieldsFromData(byte[] data)
		{
			GoFireAlarmPanelCommand result = new GoFireAlarmPanelCommand();

			return result;
		}
	}
}
