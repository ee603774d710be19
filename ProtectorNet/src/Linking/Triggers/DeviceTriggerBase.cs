/*
 * Abstract base holding the panel and device details that device-originated triggers share,
 * captured once from the panel session when a trigger is built; it also serves as an
 * IActionResult.
 */
namespace ProtectorNet.Linking.Triggers
{
    using System;
    using ProtectorNet.CommServer;
    using ProtectorNet.Db;

    public abstract class DeviceTriggerBase : ProtectorNet.Linking.Actions.IActionResult
    {
        public int PanelId { get; set; }
        public string PanelMacAddress { get; set; }
        public int DeviceId { get; set; }
        public TriggerType DeviceType { get; set; }
        public int DeviceIndex { get; set; }
        public string DeviceName { get; set; }
        public DateTime StartedOn { get; set; }

        /// <summary>
        /// Reads PanelId and MacAddress from panelSession, so it must be non-null. StartedOn takes
        /// the server's local clock, and DeviceType is not set here.
        /// </summary>
        public DeviceTriggerBase(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName)
        {
            this.DeviceId = deviceId;
            this.DeviceIndex = deviceIndex;
            this.DeviceName = deviceName;
            this.PanelId = (int)panelSession.PanelId;
            this.PanelMacAddress = panelSession.MacAddress;
            this.StartedOn = DateTime.Now;
        }
    }

  
}
