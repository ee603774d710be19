using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// An output of an IO panel, driven by its output time zone, or the holiday group's zone on a
    /// holiday.
    /// </summary>
    [Serializable]
    [DataContract]
    public class IORelayConfiguration : PanelRelayConfiguration
    {
        [NotMapped]
        [DataMember]
        public IORelayUsage RelayUsage
        {
            get { return (IORelayUsage)relayUsage; }
            set { relayUsage = (byte)value; }
        }

        [DataMember]
        public Boolean? Protected { get; set; }

        [DataMember]
        public Boolean? ResetValue { get; set; }

        [DataMember]
        public Int32? Target { get; set; }

        [IgnoreDataMember]
        public virtual OutputTimeZone TimeZone { get; set; }

        [DataMember]
        [ForeignKey("TimeZone")]
        public Int32? TimeZoneId { get; set; }

        [IgnoreDataMember]
        public virtual HolidayIOGroup HolidayGroup { get; set; }

        [DataMember]
        [ForeignKey("HolidayGroup")]
        public Int32? HolidayGroupId { get; set; }
    }
}
