/*
 * The Error2 reply carries no decoded fields, so its factory returns an empty instance.
 */
namespace ProtectorNet.CommServer
{
	public class Error2PanelCommand
	{
		private Error2PanelCommand()
		{
		}

		public static Error2PanelCommand PopulateFieldsFromData(byte[] data)
		{
			Error2PanelCommand result = new Error2PanelCommand();

			return result;
		}
	}

}
