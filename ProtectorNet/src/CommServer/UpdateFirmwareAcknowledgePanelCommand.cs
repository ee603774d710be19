/*
 * Acknowledges a firmware update with no payload fields, so PopulateFieldsFromData creates an
 * instance without reading data.
 */
namespace ProtectorNet.CommServer
{
	public class UpdateFirmwareAcknowledgePanelCommand
	{
		private UpdateFirmwareAcknowledgePanelCommand()
		{
		}

		public static UpdateFirmwareAcknowledgePanelCommand PopulateFieldsFromData(byte[] data)
		{
			UpdateFirmwareAcknowledgePanelCommand result = new UpdateFirmwareAcknowledgePanelCommand();

			return result;
		}

	}

}
