/*
 * Holds the Announcer's settings, serialized as a data contract and stored as an entity complex
 * type, with attributes that drive validation, labels, descriptions and defaults for each
 * property. The Announcer reads SendingPort and AnnouncerAddress on every timer tick, but reads
 * Enabled and MinimumTransmitFrequency only when Start is called.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;

namespace ProtectorNet.Announcer
{
    /// <summary>
    /// Configuration settings for the Announcer that sends UDP Announcement packets to mobile clients
    /// </summary>
    [DataContract]
    [ComplexType]
    public class AnnouncerConfiguration : ISupportDefaultValues
    {
        /// <summary>
        /// UDP Port used to send and receive UDP Packets
        /// </summary>
        [Display(Name = "CommunicationServer_AnnouncerConfig_SendingPort_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("CommunicationServer_AnnouncerConfig_SendingPort_Description")]
        [Required]
        [DefaultValue(9879)]
        [Range(1, 65535)]
        [DataMember]
        public int SendingPort { get; set; }

        /// <summary>
        /// Checked only in Start: clearing it while the Announcer runs does not stop announcements
        /// until Stop is called.
        /// </summary>
        [Display(Name = "CommunicationServer_AnnouncerConfig_Enabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("CommunicationServer_AnnouncerConfig_Enabled_Description")]
        [DefaultValue(true)]
        [Required]
        [DataMember]
        public bool Enabled { get; set; }

        /// <summary>
        /// Frequency of transmisison of the UDP announce packet in ms
        /// </summary>
        [Display(Name = "CommunicationServer_AnnouncerConfig_MinimumTransmitFrequency_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("CommunicationServer_AnnouncerConfig_MinimumTransmitFrequency_Description")]
        [UnitType(UnitTypes.MilliSeconds, 1, 1, Step = 1000, Base = 1)]
        [DefaultValue(60000)]
        [Required]
        [Range(20000, 6000000)]
        [DataMember]
        public int MinimumTransmitFrequency { get; set; }

        /// <summary>
        /// When this parses as an IP address the Announcer uses it; a non-empty value that fails to
        /// parse is logged and ignored in favour of autodetection. Length 15 fits the longest
        /// dotted IPv4 form, 255.255.255.255.
        /// </summary>
        [DataMember]
        [DefaultValue(null)]
        [IPAddress(Required = false)]
        [StringLength(15)]
        [FieldDescription("CommunicationServer_AnnouncerAddress_Description")]
        [PlaceHolder("CommunicationServer_AnnouncerAddress_PlaceHolder")]
        [Display(Name = "CommunicationServer_AnnouncerAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string AnnouncerAddress { get; set; } 

        /// <summary>
        /// A new instance has SendingPort and MinimumTransmitFrequency at 0, outside their Range
        /// limits, until defaults are applied.
        /// </summary>
        public void SetDefaults()
        {
            Data.DefaultsModelManager.SetToDefaults(this);
        }
    }
}
