/*
 * Represents a forced flash bank erase reply; the factory builds an instance and reads no bytes
 * from data.
 */
namespace ProtectorNet.CommServer
{
	public class ForcedFlashBankErasePanelCommand
	{
		private ForcedFlashBankErasePanelCommand()
		{
		}

		public static ForcedFlashBankErasePanelCommand PopulateFieldsFromData(byte[] data)
		{
			ForcedFlashBankErasePanelCommand result = new ForcedFlashBankErasePanelCommand();

			return result;
		}
	}
}
