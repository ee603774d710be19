/*
 * The relay override reply carries no decoded fields, so the factory returns a bare instance.
 */
namespace ProtectorNet.CommServer
{
	public class OverrideRelayPanelCommand
	{
		private OverrideRelayPanelCommand()
		{
		}

		public static OverrideRelayPanelCommand PopulateFieldsFromData(byte[] data)
		{
			OverrideRelayPanelCommand result = new OverrideRelayPanelCommand();

			return result;
		}
	}
}
