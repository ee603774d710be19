/*
 * The open-door reply decodes nothing, so PopulateFieldsFromData returns a fresh instance.
 */
namespace ProtectorNet.CommServer
{
	public class OpenDoorPanelCommand
	{
		private OpenDoorPanelCommand()
		{
		}

		public static OpenDoorPanelCommand PopulateFieldsFromData(byte[] data)
		{
			OpenDoorPanelCommand result = new OpenDoorPanelCommand();

			return result;
		}
	}

}
