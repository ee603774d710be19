/*
 * Holds the result fields shared by multi-part flash table replies: the last bank and sector
 * numbers, plus a nack flag and code that subclasses set.
 */
using System;

namespace ProtectorNet.CommServer
{
	public abstract class SplitMessagePanelCommandBase
	{
		public UInt32 LastBankNumber { get; protected set; }
		public UInt32 LastSectorNumber { get; protected set; }

		public bool NackReceived{ get; protected set; }
		public NackReasonCode? NackCode { get; protected set; }

		protected SplitMessagePanelCommandBase()
		{
		}
	}

}
