using System;

namespace ProtectorNet.Linking.PanelCommunicator
{
    /// <summary>
    /// Thrown when a panel cannot be found
    /// </summary>
    public class PanelNotFoundException : Exception
    {
        /// <summary>
        /// The message format for the exception
        /// </summary>
        private static readonly String messageFormat = "Panel {0} Not Found";

        /// <summary>
        /// The mac address whose panel was not found
        /// </summary>
        /// <param name="macAddress"></param>
        public PanelNotFoundException(string macAddress) : base(string.Format(messageFormat, macAddress))
        {

        }
    }
}
