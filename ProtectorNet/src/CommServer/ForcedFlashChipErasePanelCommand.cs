/*
 * Represents a forced flash chip erase reply; the factory builds an instance and reads no bytes
 * from data.
 */
namespace ProtectorNet.CommServer
{
	public class ForcedFlashChipErasePanelCommand
	{
		private ForcedFlashChipErasePanelCommand()
		{
		}

		public static ForcedFlashChipErasePanelCommand PopulateFieldsFromData(byte[] data)
		{
			ForcedFlashChipErasePanelCommand result = new ForcedFlashChipErasePanelCommand();

			return result;
		}
	}
}
