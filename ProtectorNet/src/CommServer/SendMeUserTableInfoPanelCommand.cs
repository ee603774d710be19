/*
 * Wraps the user table info reply. UserTableData refers to the caller's array itself, so the
 * result changes with that buffer.
 */
namespace ProtectorNet.CommServer
{
	public class SendMeUserTableInfoPanelCommand
	{
		public byte[] UserTableData { get; private set; }

		private SendMeUserTableInfoPanelCommand()
		{
		}

		public static SendMeUserTableInfoPanelCommand PopulateFieldsFromData(byte[] data)
		{
			SendMeUserTableInfoPanelCommand result = new SendMeUserTableInfoPanelCommand(){UserTableData = data};

			return result;
		}	
	}

}
