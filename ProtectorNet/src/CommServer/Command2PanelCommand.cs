/*
 * The Command2 reply has no decoded fields, so the factory returns a new instance whatever data
 * holds.
 */
namespace ProtectorNet.CommServer
{
	public class Command2PanelCommand
	{
		private Command2PanelCommand()
		{
		}

		public static Command2PanelCommand PopulateFieldsFromData(byte[] data)
		{
			Command2PanelCommand result = new Command2PanelCommand();

			return result;
		}
	}
}
