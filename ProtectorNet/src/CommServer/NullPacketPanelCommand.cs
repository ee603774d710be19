/*
 * The null packet reply has no fields, and the factory returns a new instance whatever data holds.
 */
namespace ProtectorNet.CommServer
{
	public class NullPacketPanelCommand
	{
		private NullPacketPanelCommand()
		{
		}

		public static NullPacketPanelCommand PopulateFieldsFromData(byte[] data)
		{
			NullPacketPanelCommand result = new NullPacketPanelCommand();

			return result;
		}
	}

}
