/*
 * Holds the TCP communication server's tunable settings along with fixed packet-layout constants.
 * Each setting is a data-contract property over a backing field, and its range, default and
 * display text live in attributes. The setters store values without checking them. As a complex
 * type, the object is stored inside an owning entity, and its NotMapped members are serialized but
 * kept out of the database. SetDefaults hands the whole object to DefaultsModelManager.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Resources;

namespace ProtectorNet.CommServer
{
    [DataContract]
    [ComplexType]
    public class TCPServerConfiguration : ISupportDefaultValues
    {
        public const int PacketHeaderTypeBytes = 1;
        public const int PacketTypeBytes = 1;
        public const int PanelIdBytes = 4;
        public const int DataBytesLength = 2;
        /// <summary>
        /// The header size is the sum of the four field widths above: 1 + 1 + 4 + 2 = 8.
        /// </summary>
        public const int NumberOfHeaderBytes = 8;
        public const int MaxPayLoad = 272;
        public const int PayLoadPaddingBytes = 4;
        public const int TimeToFinishWriteBeforeKillingSocket = 3;
        public const ushort MaxBufferSize = 288;
        public const ushort MaxPacketSize = 288;
        public const byte ServerPacketHeaderByte = 90;
        public const byte PanelPacketHeaderByte = 165;

        private int portToListenOn;
        private int maxTCPClients;
        private int maxWaitingTCPClients;
        private int timeToLiveInterval;
        private int timeBeforeAutoDisconnect;

        //Header
        private int maxSEABufferSize = 24 + (MaxPayLoad + PayLoadPaddingBytes) * 2; //each request consists of a send and recieve


        /// <summary>
        /// Read-only and excluded from both serialization and mapping. The backing field is fixed
        /// when the object is created: 24 + (272 + 4) * 2 = 576, counting the padded payload twice
        /// for the send and receive halves of a request.
        /// </summary>
        [IgnoreDataMember]
        [NotMapped]
        public int MaxSEABufferSize
        {
            get { return maxSEABufferSize; }
        }

        #region Settings
        /// <summary>
        /// Milliseconds. The Range check applies only when data-annotation validation runs, so code
        /// that assigns the property directly can store values outside 5000 to 60000.
        /// </summary>
        [DataMember]
        [Required]
        [DefaultValue(30000)]
        [Range(5000, 60000)]
        [UnitType(UnitTypes.MilliSeconds, 1, 1, Base = 1, Step = 1000)]
        [FieldDescription(descriptionKey: "CommunicationServer_TCPConfig_TimeBeforeAutoDisconnect_Description")]
        [Display(Name = "CommunicationServer_TCPConfig_TimeBeforeAutoDisconnect_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public int TimeBeforeAutoDisconnect
        {
            get { return this.timeBeforeAutoDisconnect; }
            set { this.timeBeforeAutoDisconnect = value; }
        }

        /// <summary>
        /// Also milliseconds. Its default (5000) is below the auto-disconnect default (30000), but
        /// nothing here ties the two values together.
        /// </summary>
        [DataMember]
        [Required]
        [DefaultValue(5000)]
        [Range(1000, 60000)]
        [UnitType(UnitTypes.MilliSeconds, 1, 1, Base = 1, Step = 1000)]
        [FieldDescription(descriptionKey: "CommunicationServer_TCPConfig_TimeToLiveInterval_Description")]
        [Display(Name = "CommunicationServer_TCPConfig_TimeToLiveInterval_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public int TimeToLiveInterval
        {
            get { return timeToLiveInterval; }
            set { this.timeToLiveInterval = value; }
        }

        [DataMember]
        [Required]
        [DefaultValue(5)]
        [Range(2, 50)]
        [FieldDescription(descriptionKey: "CommunicationServer_TCPConfig_MaxWaitingTCPClients_Description")]
        [Display(Name = "CommunicationServer_TCPConfig_MaxWaitingTCPClients_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public int MaxWaitingTCPClients
        {
            get { return maxWaitingTCPClients; }
            set { this.maxWaitingTCPClients = value; }
        }

        [DataMember]
        [Required]
        [DefaultValue(2000)]
        [Range(2, 5000)]
        [FieldDescription(descriptionKey: "CommunicationServer_TCPConfig_MaxTCPClients_Description")]
        [Display(Name = "CommunicationServer_TCPConfig_MaxTCPClients_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public int MaxTCPClients
        {
            get { return maxTCPClients; }
            set { this.maxTCPClients = value; }
        }

        /// <summary>
        /// Serialized but not mapped, so the port travels with the configuration object but is not
        /// stored among the owning entity's columns.
        /// </summary>
        [DataMember]
        [NotMapped]
        [DefaultValue(9876)]
        public int PortToListenOn
        {
            get { return portToListenOn; }
            set { this.portToListenOn = value; }
        }

        [DataMember]
        [DefaultValue("http://localhost:10068/")]
        [NotMapped]
        public string APIRootURL { get; set; }

        /// <summary>
        /// Until this or a direct assignment runs, the ranged int settings hold zero, which is
        /// below each of their declared minimums, and APIRootURL holds null.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
        #endregion
    }
}
