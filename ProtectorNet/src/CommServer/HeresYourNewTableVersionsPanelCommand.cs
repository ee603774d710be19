/*
 * The new-table-versions reply exposes no fields here; PopulateFieldsFromData creates an instance
 * and leaves data untouched.
 */
namespace ProtectorNet.CommServer
{
	public class HeresYourNewTableVersionsPanelCommand
	{
		private HeresYourNewTableVersionsPanelCommand()
		{
		}

		public static HeresYourNewTableVersionsPanelCommand PopulateFieldsFromData(byte[] data)
		{
			HeresYourNewTableVersionsPanelCommand result = new HeresYourNewTableVersionsPanelCommand();

			return result;
		}
	}

}
