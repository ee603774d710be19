/*
 * The Aperio command reply has no fields, so its factory returns a new instance without reading
 * data.
 */
namespace ProtectorNet.CommServer
{
	public class AperioCommandPanelCommand
	{
		private AperioCommandPanelCommand()
		{
		}

		public static AperioCommandPanelCommand PopulateFieldsFromData(byte[] data)
		{
			AperioCommandPanelCommand result = new AperioCommandPanelCommand();

			return result;
		}
	}
}
