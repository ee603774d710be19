/*
 * The door override reply has no decoded fields, and the factory just creates an instance without
 * reading data.
 */
namespace ProtectorNet.CommServer
{
	public class OverrideDoorPanelCommand
	{
		private OverrideDoorPanelCommand()
		{
		}

		public static OverrideDoorPanelCommand PopulateFieldsFromData(byte[] data)
		{
			OverrideDoorPanelCommand result = new OverrideDoorPanelCommand();

			return result;
		}
	}

}
