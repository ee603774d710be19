/*
 * Stands for a debug-request-received reply; the private constructor sends callers through the
 * factory, which reads nothing from data.
 */
namespace ProtectorNet.CommServer
{
	public class DebugRequestReceivedPanelCommand
	{
		private DebugRequestReceivedPanelCommand()
		{
		}

		public static DebugRequestReceivedPanelCommand PopulateFieldsFromData(byte[] data)
		{
			DebugRequestReceivedPanelCommand result = new DebugRequestReceivedPanelCommand();

			return result;
		}
	}
}
