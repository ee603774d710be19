/*
 * Defines a serializable row describing one input's configuration. It carries partition, site and
 * panel location, schedule references, usage and action codes, and wiring and timing settings.
 * Members are written in their explicit Order sequence. The constructor gives every new instance
 * an empty target name list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.ReportsService
{
    [DataContract]
    public class InputConfigurationEntry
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
        public int InputId { get; set; }

        [DataMember(Order = 8)]
        public string InputName { get; set; }


        /// <summary>
        /// The nullable id sits beside the TimeZone string at Order 10, so a row carries both the
        /// reference and its display text.
        /// </summary>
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
        public int InputIndex { get; set; }

        [DataMember(Order = 15)]
        public int DefaultInputUsage { get; set; }

        /// <summary>
        /// This is the raw numeric value; InputActionCode at Order 17 carries the text.
        /// InputUsageVal and InputUsage follow the same pairing.
        /// </summary>
        [DataMember(Order = 16)]
        public int InputActionCodeVal { get; set; }

        [DataMember(Order = 17)]
        public string InputActionCode { get; set; }

        [DataMember(Order = 18)]
        public bool IsSupervised { get; set; }

        [DataMember(Order = 19)]
        public int InputUsageVal { get; set; }

        [DataMember(Order = 20)]
        public string InputUsage { get; set; }


        [DataMember(Order = 21)]
        public bool IsInverted { get; set; }

        /// <summary>
        /// The three timing fields are each nullable, so any one of them can be absent
        /// independently of the others.
        /// </summary>
        [DataMember(Order = 22)]
        public int? DetectionTime { get; set; }

        [DataMember(Order = 23)]
        public int? Delay { get; set; }

        [DataMember(Order = 24)]
        public int? Duration { get; set; }

        [DataMember(Order = 25)]
        public string Targets { get; set; }

        /// <summary>
        /// Targets is a single string and TargetNames is a list. Nothing in this class keeps the
        /// two in step.
        /// </summary>
        [DataMember(Order = 26)]
        public List<string> TargetNames { get; set; }

        public InputConfigurationEntry()
        {
            // Starting with an empty list lets callers add names without a null check. A later
            // assignment or deserialization can still set it to null.
            TargetNames = new List<string>();
        }
    }
}
