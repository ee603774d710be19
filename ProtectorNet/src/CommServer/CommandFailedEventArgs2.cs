/*
 * Event data for a failed command: it holds the reason passed to MarkCommandAsFailed, fixed at
 * construction.
 */
using System;

namespace ProtectorNet.CommServer
{
    public class CommandFailedEventArgs2 : EventArgs
    {
        public string FailReason
        {
            get;
            private set;
        }

        public CommandFailedEventArgs2(string reason)
        {
            FailReason = reason;
        }
    }
}
