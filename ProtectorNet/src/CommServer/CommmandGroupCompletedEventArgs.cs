/*
 * Carries no data; it only signals that a command group completed.
 */
using System;

namespace ProtectorNet.CommServer
{
    public class CommmandGroupCompletedEventArgs: EventArgs
    {
        public CommmandGroupCompletedEventArgs()
        {

        }
    }
}
