/*
 * Holds no fields for a busy-now reply, so PopulateFieldsFromData returns a bare instance and
 * leaves data unread.
 */
namespace ProtectorNet.CommServer
{
	public class BusyNowPanelCommand
	{
		private BusyNowPanelCommand()
		{
		}

		public static BusyNowPanelCommand PopulateFieldsFromData(byte[] data)
		{
			BusyNowPanelCommand result = new BusyNowPanelCommand();

			return result;
		}
	}
}
