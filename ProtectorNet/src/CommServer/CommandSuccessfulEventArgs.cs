/*
 * Carries no data; it only signals that a command succeeded.
 */
using System;

namespace ProtectorNet.CommServer
{
    public class CommandSuccessfulEventArgs:EventArgs
    {
        public CommandSuccessfulEventArgs()
        {

        }
    }
}
