/*
 * Wraps a flash-contents reply. FlashContents holds the caller's array itself, not a copy, so
 * later writes to that buffer show through. NackReceived and NackCode describe a refused request.
 */
using System;

namespace ProtectorNet.CommServer
{
	public class SendMeFlashContentsPanelCommand
	{
		public byte[] FlashContents { get; private set; }

		public bool NackReceived { get; protected set; }
		public NackReasonCode? NackCode { get; protected set; }

		private SendMeFlashContentsPanelCommand()
		{
		}

		public static SendMeFlashContentsPanelCommand PopulateFieldsFromData(byte[] data)
		{
			SendMeFlashContentsPanelCommand result = new SendMeFlashContentsPanelCommand();

			if(result.NackReceived)
			{
				result.NackCode = (NackReasonCode)(UInt16)System.Convert.ToInt32(data[2]);
			}
			else
			{
				result.FlashContents = data;
			}
			
			return result;
		}
	}

}
