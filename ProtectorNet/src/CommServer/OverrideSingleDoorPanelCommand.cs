/*
 * Represents a single-door override reply with no fields; the factory creates an instance without
 * reading data.
 */
namespace ProtectorNet.CommServer
{
	public class OverrideSingleDoorPanelCommand
	{
		private OverrideSingleDoorPanelCommand()
		{
		}

		public static OverrideSingleDoorPanelCommand PopulateFieldsFromData(byte[] data)
		{
			OverrideSingleDoorPanelCommand result = new OverrideSingleDoorPanelCommand();

			return result;
		}

	}
}
