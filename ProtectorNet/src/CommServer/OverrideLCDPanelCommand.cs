/*
 * Holds no fields for an LCD override reply; the factory returns a new instance and ignores data.
 */
namespace ProtectorNet.CommServer
{
	public class OverrideLCDPanelCommand
	{
		private OverrideLCDPanelCommand()
		{
		}

		public static OverrideLCDPanelCommand PopulateFieldsFromData(byte[] data)
		{
			OverrideLCDPanelCommand result = new OverrideLCDPanelCommand();

			return result;
		}
	}

}
