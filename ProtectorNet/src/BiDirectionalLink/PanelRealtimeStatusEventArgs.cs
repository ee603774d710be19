/*
 * Pairs a status category and a timeout with the panel target held by the base class; all values
 * are fixed at construction.
 */
namespace ProtectorNet.BiDirectionalLink
{
    public class PanelRealtimeStatusEventArgs : TargetPanelByEventArgs
    {
        public StatusMode StatusMode { get; private set; }

        public int Timeout { get; private set; }

        /// <summary>
        /// Config, customer id and MAC address go to the base class; only the two status values are
        /// stored here.
        /// </summary>
        public PanelRealtimeStatusEventArgs(ITenantConfig config, int customerId, string macAddress, StatusMode statusMode, int timeout)
            : base(config, customerId, macAddress)
        {
            StatusMode = statusMode;
            Timeout = timeout;
        }
    }
}
