/*
 * Decodes the reply to a user HTZ flash table part. Empty data leaves both numbers at zero.
 */
using System;

namespace ProtectorNet.CommServer
{
	public class UpdateFlashTableUserHTZPanelCommand : SplitMessagePanelCommandBase
	{
		private UpdateFlashTableUserHTZPanelCommand()
		{
		}

		public static UpdateFlashTableUserHTZPanelCommand PopulateFieldsFromData(byte[] data)
		{
			UpdateFlashTableUserHTZPanelCommand result = new UpdateFlashTableUserHTZPanelCommand();

			if(data.Length == 0)
			{
				return result;
			}

			// Otherwise byte 0 is the bank and byte 1 the sector, so two bytes are needed.
			result.LastBankNumber = Convert.ToUInt32(data[0]);
			result.LastSectorNumber = Convert.ToUInt32(data[1]);

			if(result.NackReceived)
			{
				result.NackCode = (NackReasonCode)(UInt16)System.Convert.ToInt32(data[2]);
			}

			return result;
		}

	}

}
