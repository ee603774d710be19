/*
 * Extends the panel input configuration with the settings of an IO panel input: usage and action
 * code as enums, timing values, reporting flags, targeted outputs, and the input time zone and
 * holiday IO group it uses. Most settings are nullable, so an unset value stays distinct from zero
 * or false.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// An input of an IO panel, monitored during its input time zone, or the holiday group's zone
    /// on a holiday.
    /// </summary>
    [Serializable]
    [DataContract]
    public class IOInputConfiguration : PanelInputConfiguration
    {
        /// <summary>
        /// Not a column itself. It converts the integer field inputUsage to and from IOInputUsage,
        /// so reads and writes go straight through that field.
        /// </summary>
        [NotMapped]
        [DataMember]
        public IOInputUsage InputUsage
        {
            get { return (IOInputUsage)inputUsage; }
            set { inputUsage = (Int32)value; }
        }

        [NotMapped]
        [DataMember]
        public InputActionCode InputActionCode
        {
            // A null inputActionCode reads as (InputActionCode)0. The setter always stores a
            // number, so once written through this property the field is no longer null.
            get { return (InputActionCode)(inputActionCode ?? 0); }
            set { inputActionCode = (Int32)value; }
        }

        [DataMember]
        public Int32? DetectionTime { get; set; }

        [DataMember]
        public Int32? Delay { get; set; }

        [DataMember]
        public Int32? Duration { get; set; }

        [DataMember]
        public Boolean? ReportStart { get; set; }

        [DataMember]
        public Boolean? ReportEnd { get; set; }

        [DataMember]
        public Boolean? UnconditionalPulse { get; set; }

        /// <summary>
        /// The outputs the input acts on.
        /// </summary>
        [DataMember]
        public String TargetedOutputs { get; set; }

        [IgnoreDataMember]
        public virtual InputTimeZone TimeZone { get; set; }

        /// <summary>
        /// Both ids are nullable, so an input may have no time zone, no holiday group, or neither.
        /// </summary>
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
