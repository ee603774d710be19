/*
 * Signals that no handler exists for a packet type from a given panel; the message carries both
 * values so the failure can be traced to one panel.
 */
using System;

namespace ProtectorNet.CommServer
{

    /// <summary>
    /// An Exception that is thrown when the System attempts to find a handler for a packet and none can be found
    /// This class is used by PanelCommandHandler to not send a response to a panel if no handler is available
    /// </summary>
    public class NoHandlerForCommandException : Exception
    {
        public NoHandlerForCommandException()
        {

        }

        /// <summary>
        /// Formats the enum by name, so the text reads like "No Handler for Command of Type X for
        /// panel Y".
        /// </summary>
        public NoHandlerForCommandException(PanelPacketType packetType, string panelId)
            : base(string.Format("No Handler for Command of Type {0} for panel {1}", packetType, panelId))
        {

        }
    }
}
