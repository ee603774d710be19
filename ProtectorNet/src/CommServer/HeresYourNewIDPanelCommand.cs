/*
 * The class is marked Obsolete, and its factory returns an empty instance with nothing taken from
 * the reply.
 */
using System;

namespace ProtectorNet.CommServer
{
	[Obsolete]
	public class HeresYourNewIDPanelCommand
	{
		private HeresYourNewIDPanelCommand()
		{
		}

		public static HeresYourNewIDPanelCommand PopulateFieldsFromData(byte[] data)
		{
			HeresYourNewIDPanelCommand result = new HeresYourNewIDPanelCommand();

			return result;
		}
	}

}
