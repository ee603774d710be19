/*
 * Holds one row of the door configuration report: a door with its panel, partition, site, time
 * zone, holiday group and inside and outside readers. Each named device also exposes a display
 * name that adds its port number, counted from one.
 */
namespace ProtectorNet.WebServices.ReportsService
{
    public class DoorConfigurationEntry
    {
        public string DoorHolidayGroup { get; set; }
        public int DoorHolidayGroupId { get; set; }
        public int DoorId { get; set; }
        public string DoorName { get; set; }
        /// <summary>
        /// Zero-based port index. It is nullable, so a door may have a name but no index.
        /// </summary>
        public int? DoorIndex { get; set; }
        /// <summary>
        /// Returns null when there is no name; otherwise it appends the index plus one, so "Front"
        /// at index 0 becomes "Front [Port 1]". A null index makes DoorIndex + 1 null, which Concat
        /// renders as empty text, giving "Front [Port ]".
        /// </summary>
        public string DoorDisplayName
        {
            get
            {
                if(DoorName == null)
                    return null;
                else
                    return string.Concat(DoorName, " [Port ", (DoorIndex + 1), "]");
            }
        }
        public string DoorTimeZone { get; set; }
        public int DoorTimeZoneId { get; set; }
        public int? InsideReaderId { get; set; }
        public string InsideReaderName { get; set; }
        public int? InsideReaderIndex { get; set; }
        /// <summary>
        /// Follows the same rule as DoorDisplayName, using the inside reader's name and index.
        /// </summary>
        public string InsideReaderDisplayName
        {
            get
            {
                if (InsideReaderName == null)
                    return null;
                else
                    return string.Concat(InsideReaderName, " [Port ", (InsideReaderIndex + 1), "]");
            }
        }
        public int? OutsideReaderId { get; set; }
        public string OutsideReaderName { get; set; }
        public int? OutsideReaderIndex { get; set; }
        /// <summary>
        /// Follows the same rule as DoorDisplayName, using the outside reader's name and index.
        /// </summary>
        public string OutsideReaderDisplayName
        {
            get
            {
                if (OutsideReaderName == null)
                    return null;
                else
                    return string.Concat(OutsideReaderName, " [Port ", (OutsideReaderIndex + 1), "]");
            }
        }
        public int PanelId { get; set; }
        public string PanelName { get; set; }
        public int PartitionId { get; set; }
        public string PartitionName { get; set; }
        public int SiteId { get; set; }
        public string SiteName { get; set; }
    }
}
