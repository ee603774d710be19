/*
 * Defines a serializable row describing one output's configuration. It carries partition, site and
 * panel location, schedule references, output and door indexes, usage values and reporting flags.
 * Members appear in serialized output in their Order sequence.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.ReportsService
{
    [DataContract]
    public class OutputConfigurationEntry
    {
        [DataMember(Order = 1)]
        public int PartitionId { get; set; }

        [DataMember(Order = 2)]
        public string PartitionName { get; set; }

        [DataMember(Order = 3)]
        public int SiteId { get; set; }

        [DataMember(Order = 4)]
        public string SiteName { get; set; }

        [DataMember(Order = 5)]
        public int PanelId { get; set; }

        [DataMember(Order = 6)]
        public string PanelName { get; set; }

        [DataMember(Order = 7)]
        public int OutputId { get; set; }

        [DataMember(Order = 8)]
        public string OutputName { get; set; }

        [DataMember(Order = 9)]
        public int? TimeZoneId { get; set; }

        [DataMember(Order = 10)]
        public string TimeZone { get; set; }

        [DataMember(Order = 11)]
        public int? HolidayGroupId { get; set; }

        [DataMember(Order = 12)]
        public string HolidayGroup { get; set; }

        [DataMember(Order = 13)]
        public string PanelType { get; set; }

        [DataMember(Order = 14)]
        public int OutputIndex { get; set; }

        [DataMember(Order = 15)]
        public int DoorIndex { get; set; }

        /// <summary>
        /// The usage values here are bytes, whereas the input entry uses ints for its usage fields.
        /// </summary>
        [DataMember(Order = 16)]
        public byte DefaultOutputUsage { get; set; }

        /// <summary>
        /// This is the raw usage byte; OutputUsage at Order 18 holds its text form.
        /// </summary>
        [DataMember(Order = 17)]
        public byte OutputUsageVal { get; set; }

        [DataMember(Order = 18)]
        public string OutputUsage { get; set; }

        [DataMember(Order = 19)]
        public bool DoNotReportEvents { get; set; }
        
        /// <summary>
        /// ResetValue and Protected are nullable, so a row can leave them unset, while
        /// DoNotReportEvents always holds true or false.
        /// </summary>
        [DataMember(Order = 20)]
        public bool? ResetValue { get; set; }
        
        [DataMember(Order = 21)]
        public bool? Protected { get; set; }
    }
}
