/*
 * Reads the panel ID as an unsigned 32-bit value from the first four bytes, in host byte order.
 */
using System;

namespace ProtectorNet.CommServer
{
	public class WhatsYourIDPanelCommand
	{
		public UInt32 PanelsId { get; private set; }

		private WhatsYourIDPanelCommand()
		{
		}

		public static WhatsYourIDPanelCommand PopulateFieldsFromData(byte[] data)
		{
			return new WhatsYourIDPanelCommand(){PanelsId = BitConverter.ToUInt32(data,0)};
		}
	}
}
