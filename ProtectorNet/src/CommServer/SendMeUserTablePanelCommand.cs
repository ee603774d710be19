/*
 * Keeps a user table reply as raw bytes. UserTableData is the same array the caller passed in.
 */
namespace ProtectorNet.CommServer
{
	public class SendMeUserTablePanelCommand
	{
		public byte[] UserTableData { get; private set; }

		private SendMeUserTablePanelCommand()
		{
		}

		public static SendMeUserTablePanelCommand PopulateFieldsFromData(byte[] data)
		{
			SendMeUserTablePanelCommand result = new SendMeUserTablePanelCommand() {UserTableData = data};

			return result;
		}
	}

}
