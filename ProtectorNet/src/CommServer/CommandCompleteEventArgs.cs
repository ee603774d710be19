/*
 * Carries no data; it only signals that a command has finished.
 */
using System;

namespace ProtectorNet.CommServer
{
    public class CommandCompleteEventArgs : EventArgs
    {
        public CommandCompleteEventArgs()
        {

        }
    }
}
