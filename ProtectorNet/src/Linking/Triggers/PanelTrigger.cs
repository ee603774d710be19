/*
 * Records which panel, site and model raised a panel-level event, taking every value from the live
 * panel session.
 */
namespace ProtectorNet.Linking.Triggers
{
    using System;
    using System.Data.SqlClient;
    using Db;
    using CommServer;

    public class PanelTrigger
    {
        public int PanelId { get; set; }
        public FirmwareVersion.FirmwareDeviceType PanelType { get; set; }
        public string PanelMacAddress { get; set; }
        public int SiteId { get; set; }
        public PanelTriggers TriggerType { get; set; }
        public DateTime StartedOn { get; set; }

        public PanelTrigger(IPanelSession session, PanelTriggers triggerType)
        {
            this.PanelId = (int)session.PanelId;
            this.PanelType = session.PanelModel.FirmwareDeviceType;
            this.PanelMacAddress = session.MacAddress;
            this.TriggerType = triggerType;
            this.SiteId = session.SiteId;
            // Uses the session's time zone rather than the server's, so for a panel two hours
            // ahead of UTC, 12:00 UTC is stamped as 14:00.
            this.StartedOn = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, session.TimeZoneInfo);
        }

       
    }
}
