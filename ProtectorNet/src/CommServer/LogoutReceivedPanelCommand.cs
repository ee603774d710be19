/*
 * A logout-received reply has no payload fields, so its factory returns a new instance without
 * reading data.
 */
namespace ProtectorNet.CommServer
{
	public class LogoutReceivedPanelCommand
	{
		private LogoutReceivedPanelCommand()
		{
		}

		public static LogoutReceivedPanelCommand PopulateFieldsFromData(byte[] data)
		{
			LogoutReceivedPanelCommand result = new LogoutReceivedPanelCommand();

			return result;
		}
	}
}
