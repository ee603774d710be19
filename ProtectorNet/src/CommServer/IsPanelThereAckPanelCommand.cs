/*
 * The acknowledgement that a panel is present carries no fields, so the factory just instantiates
 * it.
 */
namespace ProtectorNet.CommServer
{
	public class IsPanelThereAckPanelCommand
	{
		private IsPanelThereAckPanelCommand()
		{
		}

		public static IsPanelThereAckPanelCommand PopulateFieldsFromData(byte[] data)
		{
			IsPanelThereAckPanelCommand result = new IsPanelThereAckPanelCommand();

			return result;
		}
	}
}
