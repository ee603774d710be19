/*
 * The time/date reply decodes nothing here, and its factory returns a bare instance.
 */
namespace ProtectorNet.CommServer
{
	public class TimeDatePanelCommand
	{
		private TimeDatePanelCommand()
		{
		}

		public static TimeDatePanelCommand PopulateFieldsFromData(byte[] data)
		{
			TimeDatePanelCommand result = new TimeDatePanelCommand();

			return result;
		}

	}
}
