/*
 * Holds one panel's network, server, display, tamper, motion, Wi-Fi, card-format and security
 * settings as a data contract. Data-annotation attributes check ranges and enum values, and
 * Validate adds a cross-field check on the panel IP address. IO64PanelConfigTableFormatter reads a
 * validated instance and packs its values into the panel's byte table. Properties without
 * DataMember, such as AesKey, MotionTotalSampling and the CardFormat properties, do not travel
 * through data contract serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Common;
using System.ComponentModel;
using ProtectorNet.Data;


namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class IO64PanelConfigTable : IValidatableObject
    {
        /// <summary>
        /// Required has no effect on a non-nullable int, so only the Range rule stops a value of 0.
        /// </summary>
        [Required]
        [Range(1, Int32.MaxValue)]
        [DataMember]
        public int CustomerId { get; set; }

        [DataMember]
        [StringLength(32)]
        public string AreaName { get; set; }

        [DataMember]
        [StringLength(32)]
        [Required]
        public string PanelName { get; set; }

        [DataMember]
        [Required]
        [Range(1, Int32.MaxValue)]
        public int PanelId { get; set; }

        [DataMember]
        public string PanelIpAddress { get; set; }

        [DataMember]
        public string PanelSubnetMask { get; set; }

        [DataMember]
        public string GatewayIpAddress { get; set; }

        [DataMember]
        public string DnsIpAddress { get; set; }

        /// <summary>
        /// Stored as a raw byte that EnumDataType checks against TCPConnectionMode. The value 0
        /// makes Validate require a parseable PanelIpAddress, and the formatter swaps in constant
        /// addresses when it is 1.
        /// </summary>
        [Required]
        [DataMember]
        [EnumDataType(typeof(TCPConnectionMode))]
        public byte PanelConnectionMode { get; set; }

        [DataMember]
        [StringLength(64)]
        public string ServerAddress { get; set; }

        /// <summary>
        /// The formatter writes this as a 16-bit value, which the range 1 to 65535 fits.
        /// </summary>
        [DataMember]
        [Range(1, 65535)]
        public int ServerPort { get; set; }

        [Required]
        [EnumDataType(typeof(PanelAllowedCardFormats))]
        [DataMember]
        public byte AllowedCardFormatFlag { get; set; }

        [EnumDataType(typeof(AESMode))]
        [DataMember]
        public AESMode AesFlag { get; set;}

        /// <summary>
        /// Like MotionTotalSampling it has no DataMember, so a data contract round trip leaves it
        /// at the constructor's empty string. With AES on and an empty key, the formatter writes a
        /// random 32-character key.
        /// </summary>
        [StringLength(16)]
        public string AesKey { get; set; }

        /// <summary>
        /// Written as a 16-bit value, so 0 to 9999 always fits.
        /// </summary>
        [Required]
        [Range(0, 9999)]
        [DataMember]
        public int PanelPassword { get; set; }

        [Required]
        [DataMember]
        [EnumDataType(typeof(PanelRunMode))]
        public byte RunMode { get; set; }

        [Required]
        [EnumDataType(typeof(LcdBackLightMode))]
        [DataMember]
        public byte LCDBackLightMode { get; set; }

        [Required]
        [Range(0,100)]
        [DataMember]
        public int LCDBackLightOnTime { get; set; }

        [Required]
        [Range(0,100)]
        [DataMember]
        public int LCDBackLightDuty { get; set; }

        /// <summary>
        /// Holds a Windows standard time zone name, which the formatter looks up to derive the UTC
        /// offset and daylight-saving rule.
        /// </summary>
        [Required]
        [DataMember]
        public string TimeZone { get; set; }

        [DataMember]
        public bool TamperSensorEnabled { get; set; }

        /// <summary>
        /// Written as a single byte, which is why the range stops at 255.
        /// </summary>
        [Required]
        [Range(0, 255)]
        [DataMember]
        public int TamperSensorThreshhold { get; set; }

        // Omit DST -As a Cloud Server I'll be calculating the time
        [DataMember]
        public bool IntegratedMotionEnabled { get; set; }

        /// <summary>
        /// DefaultValue does not assign the property. The constructor and deserialization set it to
        /// 0x0008. It also has no DataMember, so it is not serialized.
        /// </summary>
        [Required]
        [Range(1, 16)]
        [DefaultValue((short)0x0008)]
        public Int16 MotionTotalSampling { get; set; }

        [Required]
        [Range(1, 16)]
        [DataMember]
        public Int16 MotionOnDetections { get; set; }

        [Required]
        [Range(0, 15)]
        [DataMember]
        public Int16 MotionOffDetections { get; set; }

        [Required]
        [Range(0, 255)]
        [DataMember]
        public Int16 MotionMinimumHoldTime { get; set; }

        [Required]
        [Range(0, 255)]
        [DataMember]
        public Int16 ForcedOpenBuzzerAdditionalTime { get; set; }

        [Required]
        [Range(0, 10)]
        [DataMember]
        public Int16 ForcedOpenBlockingTimeAfterDoorClosed { get; set; }

        [DataMember]
        public bool TripleSwipeEnabled { get; set; }

        [DataMember]
        public bool KeypadEnabled { get; set; }

        [DataMember]
        public bool BackToBackFilterEnabled { get; set; }

        [Required]
        [DataMember]
        [EnumDataType(typeof(HTTPServerRunMode))]
        public byte HTTPServerMode { get; set; }

        [DataMember]
        public string WifiSSID { get; set; }

        [DataMember]
        public string WifiPassphrase { get; set; }

        [Required]
        [DataMember]
        public bool WifiDisablePowerSaving { get; set; }

        [Required]
        [DataMember]
        public bool WifiHiddenSSID { get; set; }

        [Required]
        [DataMember]
        [EnumDataType(typeof(WifiNetworkType))]
        public byte WifiNetworkType { get; set; }

        [Required]
        [DataMember]
        [EnumDataType(typeof(WifiSecurityType))]
        public byte WifiSecurityType { get; set; }

        /// <summary>
        /// These card-format properties have no DataMember. The formatter reads only
        /// CardFormat34Bit, to set a flag bit.
        /// </summary>
        public CardFormat26Bit CardFormat26Bit { get; set; }
        public CardFormat32Bit CardFormat32Bit { get; set; }
        public CardFormat33Bit CardFormat33Bit { get; set; }
        public CardFormat34Bit CardFormat34Bit { get; set; }
        public CardFormat35Bit CardFormat35Bit { get; set; }
        public CardFormat36Bit CardFormat36Bit { get; set; }
        public CardFormat37Bit CardFormat37Bit { get; set; }


        /// <summary>
        /// Sets non-null defaults so StringLength checks and the formatter see strings, not null.
        /// Required still rejects the empty PanelName, because it treats empty strings as missing
        /// unless told otherwise.
        /// </summary>
        public IO64PanelConfigTable()
        {
            this.ServerAddress = "0.0.0.0";
            this.PanelIpAddress = "0.0.0.0";
            this.AesKey = string.Empty;

            this.PanelName = string.Empty;
            this.AreaName = string.Empty;
            this.MotionTotalSampling = 0x0008;
        }

        /// <summary>
        /// Data contract deserialization does not run the constructor, so this callback restores
        /// the default before any member is read.
        /// </summary>
        [OnDeserializing]
        private void SetMotionTotalSamplingDefault(StreamingContext context)
        {
            this.MotionTotalSampling = 0x0008;
        }

        /// <summary>
        /// Adds rules that span fields on top of the attribute checks. Only connection mode 0 needs
        /// a panel IP: a null, empty or unparseable address yields one error tied to
        /// PanelIpAddress. For any other mode, or a valid address, the list is empty.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errorReport = new List<ValidationResult>();

            if (PanelConnectionMode == 0)
            {

                System.Net.IPAddress panelIPAddress;

                // The address is parsed only after MacAndIPFormatter.RemoveLeadingZerosOnIP has
                // rewritten it; the parsed value itself is discarded.
                if ((string.IsNullOrEmpty(this.PanelIpAddress)) || (!System.Net.IPAddress.TryParse(MacAndIPFormatter.RemoveLeadingZerosOnIP(PanelIpAddress), out panelIPAddress)))
                {
                    errorReport.Add(new ValidationResult("Invalid Panel IP Address", new List<string> { "PanelIpAddress" }));
                }
            }
            return errorReport;
        }
    }
}
