/*
 * The new-time reply keeps no decoded values, so the factory returns an instance without reading
 * data.
 */
namespace ProtectorNet.CommServer
{
	public class HeresYourNewTimePanelCommand
	{
		private HeresYourNewTimePanelCommand()
		{
		}

		public static HeresYourNewTimePanelCommand PopulateFieldsFromData(byte[] data)
		{
			HeresYourNewTimePanelCommand result = new HeresYourNewTimePanelCommand();

			return result;
		}
	}

}
