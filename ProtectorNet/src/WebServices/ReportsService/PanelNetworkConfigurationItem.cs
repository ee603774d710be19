/*
 * Holds one row of panel network settings, linking a panel's addresses to the ids and names of its
 * site and partition.
 */
using ProtectorNet.WebServices;

namespace ProtectorNet.WebServices.ReportsService
{
	public class PanelNetworkConfigurationItem
	{
		/// <summary>
		/// Both ConnectionMode and ConnectionModeVal read and write this one byte, so setting
		/// either one changes the other; the enum view casts whatever byte is stored.
		/// </summary>
		private byte connectionMode;
		public TCPConnectionMode ConnectionMode { get { return (TCPConnectionMode)connectionMode; } set { connectionMode = (byte)value; } }
		public byte ConnectionModeVal { get { return connectionMode; } set { connectionMode = value; } }
		public string DNSServer { get; set; }
		public string Gateway { get; set; }
		public string IPAddress { get; set; }
		public string MacAddress { get; set; }
		public int PanelId { get; set; }
		public string PanelModel { get; set; }
		public string PanelName { get; set; }
		public int PartitionId { get; set; }
		public string PartitionName { get; set; }
		public int SiteId { get; set; }
		public string SiteName { get; set; }
		public string SubnetMask { get; set; }
	}
}
