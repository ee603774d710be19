/*
 * Holds identifying data for one device, its panel and its partition; it has no behavior.
 */
namespace ProtectorNet.Linking.Server
{
    public class DeviceAssociationInfo
    {
        public int DeviceIndex { get; set; }
        public string DeviceName { get; set; }
        public int DeviceId { get; set; }
        public int PanelId { get; set; }
        public string PanelMacAddress { get; set; }
        public int PartitionId { get; set; }
    }
}
