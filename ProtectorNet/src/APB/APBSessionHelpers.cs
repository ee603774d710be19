using ProtectorNet.CommServer;

namespace ProtectorNet.APB
{
    /// <summary>
    /// Extension helpers that decide per panel session whether anti-passback logic applies.
    /// </summary>
    public static class APBSessionHelpers
    {
        /// <summary>
        /// Null-tolerant: a null session or a session without a panel model returns false rather
        /// than throwing. Only ODM (door) and TDM firmware device types count as supporting anti-passback.
        /// </summary>
        public static bool SupportsAPB(this IPanelSession session)
        {
            return (session != null && session.PanelModel != null)
                && (session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ODM
                    || session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM);
        }
    }
}
