/*
 * Builds the flash image of one panel's configuration for bank 116 and splits it into write
 * packets. PopulateDataArray takes the first row, fills empty address fields with defaults, picks
 * the card-format level from the customer's license, and checks whether the server address is a
 * dotted IPv4 address. It then writes the fields into TableRawByte in a fixed layout and sets the
 * sector and bank counters from the result. GetTablePackets reads those counters and bytes, so it
 * depends on PopulateDataArray having run first. ODMPanelConfigTable carries the per-field
 * validation rules, and its collection allows only one row.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ProtectorNet.CommServer;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using ProtectorNet.ByteTools;
using System.Linq;
using ProtectorNet.Licensing;
using ProtectorNet.Db;
using ProtectorNet.Data;
using ProtectorNet.Data.Utility;
using ProtectorNet.Common;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Formatter for a single bank: StartBank is both the bank named in every packet header and the
    /// value stored in LastBankNumber.
    /// </summary>
    public class ODMPanelConfigTableFormatter : OneBankTableFormatter<ODMPanelConfigTable, ODMPanelConfigTableCollection>
    {
        /// <summary>
        /// Bits that GetPanelFlags ORs into one byte; RESET_APB_MIDNIGHT and Reserved are never set
        /// in this class.
        /// </summary>
        private enum PanelFlags : byte
        {
            RESET_APB_MIDNIGHT = 0x01,
            Vertex36BitFormat = 0x02,
            Reserved = 0x04,
            Fairway37BitFormat = 0x08,
            Indala37BitFormat = 0x10
        }

        /// <summary>
        /// Bits for the second flag byte; GetPanelFlags2 always sets ENABLE_USER_DISABLE_FEATURE.
        /// </summary>
        private enum PanelFlags2 : byte
        {
            ENABLE_USER_DISABLE_FEATURE = 0x01,
            HID34BITC10001Format = 0x02
        }

        /// <summary>
        /// Bits for the Wi-Fi options byte; both can be set at once, giving 3.
        /// </summary>
        private enum BitFieldValues : byte
        {
            HIDDEN_SSID = 1,
            NO_POWER_SAVING = 2
        }


        public override int StartBank { get { return 116; } }
        /// <summary>
        /// Resolved once when the formatter is constructed, and used only to read the customer's
        /// license status.
        /// </summary>
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>(true);
        public ODMPanelConfigTableFormatter(uint panelId) : base(panelId) { }

        public override void PopulateDataArray(Customer customer, ODMPanelConfigTableCollection data)
        {

            // Only the first row is encoded and any further rows are ignored; an empty collection
            // throws.
            ODMPanelConfigTable panelConfig = data.FirstOrDefault();

            if (panelConfig == null)
            {
                throw new InvalidOperationException("Panel Configuration Contains No Data");
            }

            // These defaults are written back into the caller's row object, so the caller sees
            // them after the call.
            if (String.IsNullOrEmpty(panelConfig.PanelIpAddress))
            {
                panelConfig.PanelIpAddress = "0.0.0.0";
            }

            if (String.IsNullOrEmpty(panelConfig.PanelSubnetMask))
            {
                panelConfig.PanelSubnetMask = "255.255.255.0";
            }

            if (String.IsNullOrEmpty(panelConfig.GatewayIpAddress))
            {
                panelConfig.GatewayIpAddress = "0.0.0.0";
            }

            if (String.IsNullOrEmpty(panelConfig.DnsIpAddress))
            {
                panelConfig.DnsIpAddress = "8.8.8.8";
            }

            if (String.IsNullOrEmpty(panelConfig.ServerAddress))
            {
                panelConfig.ServerAddress = "0.0.0.0";
            }

            // Starts at the most restrictive level; only the license check below can widen it.
            var cardFormat = PanelAllowedCardFormats.CyvonixOnly;

            // Any failure while reading the license leaves the panel limited to Cyvonix. Trial
            // licenses and the MultiCardFormat feature unlock all formats. The reader-type byte
            // comes from this, not from AllowedCardFormatFlag.
            try
            {
                //check customer currently has the multi-format license.
                var info = licenseManager.Status(customer);
                if (info.Status == LicenseStatus.Trial || info.Features.Contains(FeatureSelection.MultiCardFormat))
                {
                    cardFormat = PanelAllowedCardFormats.AllFormats;
                }
            }
            catch { }

            ServerConnectWithMode connectionMode = Regex.Match(panelConfig.ServerAddress, @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b").Success ? ServerConnectWithMode.IPAddress : ServerConnectWithMode.HostName;

            // A MemoryStream built over an existing array writes straight into TableRawByte and
            // cannot grow, so every position written must fit inside that buffer.
            using (MemoryStream writer = new MemoryStream(TableRawByte))
            {
                ByteWriter.WriteTo(panelConfig, writer, true, (w) =>
                        {
                            //timezone
                            TimeZoneInfo tz = SystemTimeZoneHelper.FindTimeZoneByStandardName(panelConfig.TimeZone);
                            TimeZoneInfo.AdjustmentRule[] adjustments = tz.GetAdjustmentRules();
                            // Picks the adjustment rule whose date range covers the current UTC
                            // instant, taking the last match if several do. It is null when the
                            // zone has no DST or no rule covers today, and the else branch below
                            // then writes fixed bytes.
                            TimeZoneInfo.AdjustmentRule currentAdjustment = tz.SupportsDaylightSavingTime ? adjustments.Where(a => a.DateStart <= DateTime.UtcNow && a.DateEnd >= DateTime.UtcNow).LastOrDefault() : null;
                            // wall clock vs gmt time offset in hours * 2(1/2 hour EX.: edmonton = -14)
                            int tzOffSet = (int)(tz.GetUtcOffset(new DateTime(DateTime.UtcNow.Year, 1, 1)).TotalHours * 2);

                            w.WriteInt(panelConfig.PanelId)
                                .WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "1.1.1.1" : panelConfig.PanelIpAddress)
                                .WriteIP(connectionMode == ServerConnectWithMode.IPAddress ? panelConfig.ServerAddress : "0.0.0.0") //server address
                                .WriteShort(panelConfig.ServerPort)
                                .WriteShort(panelConfig.PanelPassword)
                                .WriteByte(panelConfig.PanelConnectionMode)
                                .WriteByte(panelConfig.RunMode)
                                .WriteByte((byte)connectionMode) //server connect mode. ip addres or hostname
                                .WritePadding(1)
                                .WriteByte((byte)cardFormat) //reader type
                                .WriteByte(panelConfig.LCDBackLightMode)
                                .WriteByte(panelConfig.LCDBackLightDuty)
                                .WriteByte(panelConfig.LCDBackLightOnTime)
                                .WriteBool(panelConfig.TamperSensorEnabled)
                                .WriteByte(panelConfig.TamperSensorThreshhold)
                                .WriteShort(tzOffSet)
                                .WriteBool(tz.SupportsDaylightSavingTime);

                            // Both the DST flag and a rule covering today are needed; a zone that
                            // supports DST but has no current rule still gets the fallback bytes.
                            if (tz.SupportsDaylightSavingTime && currentAdjustment != null)
                            {
                                // Each transition becomes three bytes: the month, a Nibble of
                                // day-of-week and week, and the hour; minutes are dropped. Week 5,
                                // meaning the last week of the month, is sent as 0. For example,
                                // the second Sunday of March at 02:00 gives 3, Nibble(0, 2), 2.
                                w.WriteBytes((byte)currentAdjustment.DaylightTransitionStart.Month, //dst start
                                    (new Nibble((int)currentAdjustment.DaylightTransitionStart.DayOfWeek, (currentAdjustment.DaylightTransitionStart.Week > 4) ? 0 : currentAdjustment.DaylightTransitionStart.Week)).values, //nibble weeknum + dow
                                    (byte)(currentAdjustment.DaylightTransitionStart.TimeOfDay.Hour), //dst start

                                    //Note the flip of weeknum and weekofDay. Service expects numbers to be Day of Week then Week of Month. My tz provider returns nibble with values weekofmonth + dayofweek .
                                    (byte)currentAdjustment.DaylightTransitionEnd.Month, //dst end
                                    (new Nibble((int)currentAdjustment.DaylightTransitionEnd.DayOfWeek, (currentAdjustment.DaylightTransitionEnd.Week > 4) ? 0 : currentAdjustment.DaylightTransitionEnd.Week)).values, //week day or week num
                                    (byte)currentAdjustment.DaylightTransitionEnd.TimeOfDay.Hour //dst end
                                    );
                            }
                            else
                            {
                                // Fixed six bytes that take the place of the start and end
                                // transition bytes when no DST rule applies.
                                w.WriteBytes(new byte[] { 1, 1, 1, 1, 1, 12 });
                            }

                            w.WriteByte((byte)panelConfig.AesFlag);
                            w.WriteBool(panelConfig.IntegratedMotionEnabled);
                            w.WriteByte(panelConfig.MotionTotalSampling);
                            w.WriteByte(panelConfig.MotionOnDetections);
                            w.WriteByte(panelConfig.MotionOffDetections);
                            w.WriteByte(panelConfig.MotionMinimumHoldTime);
                            w.WriteByte(panelConfig.ForcedOpenBuzzerAdditionalTime);
                            w.WriteByte(panelConfig.ForcedOpenBlockingTimeAfterDoorClosed);
                            
                            // For example, VerexGProx with Indala gives 0x02 | 0x10 = 0x12.
                            w.WriteByte((byte)GetPanelFlags(panelConfig));

                            // DHCP panels get placeholder mask, gateway and DNS values whatever
                            // the row holds. The chain ends with reserved zero bytes and then
                            // MoveToPos(64), where the key area starts.
                            w.WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "255.255.255.0" : panelConfig.PanelSubnetMask).
                                WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "0.0.0.0" : panelConfig.GatewayIpAddress).
                                WriteIP(panelConfig.PanelConnectionMode == (byte)TCPConnectionMode.DHCP ? "8.8.8.8" : panelConfig.DnsIpAddress).
                                WriteByte(panelConfig.HTTPServerMode).
                                WriteByte((byte)panelConfig.WifiNetworkType).
                                WriteByte((byte)panelConfig.WifiSecurityType).
                                WriteByte((byte)CalculateWifiBitFieldValues(panelConfig)).
                                WriteByte((byte)0).
                                WriteByte((byte)GetPanelFlags2(panelConfig)).
                                WriteByte((byte)0).
                                WriteByte((byte)0).MoveToPos(64);

                            // The key area runs from offset 64 to 96. With AES disabled it is
                            // written from an empty string with 0xFF fill instead of 0.
                            if (panelConfig.AesFlag == AESMode.Disabled)
                            {
                                w.MoveToPos(64);
                                w.WriteString("", 32, 0xFF);
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(panelConfig.AesKey))
                                {
                                    w.MoveToPos(64);
                                    // A GUID in "N" format is 32 hex digits, which exactly fills
                                    // the area. It is not stored back on panelConfig, so each call
                                    // with an empty key writes a different key.
                                    w.WriteString(Guid.NewGuid().ToString("N"), 32, 0);
                                }
                                else
                                {
                                    w.MoveToPos(64);
                                    // The stored key is written with the single-argument overload,
                                    // so no width or fill is given here; AesKey is limited to 16
                                    // characters by its attribute.
                                    w.WriteString(panelConfig.AesKey);
                                }
                            }

                            // Fixed offsets and widths: area name at 96 (32), panel name at 128
                            // (32), server hostname at 160 (64, empty in IP mode), SSID at 224
                            // (31), and passphrase at 256 (63). The passphrase is decrypted with
                            // AsDecrypted before writing, and null is written when it is empty.
                            w.MoveToPos(96).WriteString(panelConfig.AreaName, 32, 0)
                                .MoveToPos(128).WriteString(panelConfig.PanelName, 32, 0)
                                .MoveToPos(160).WriteString(connectionMode == ServerConnectWithMode.IPAddress ? string.Empty : panelConfig.ServerAddress, 64, 0)
                                .MoveToPos(224).WriteString(panelConfig.WifiSSID, 31, 0)
                                .MoveToPos(256).WriteString(string.IsNullOrEmpty(panelConfig.WifiPassphrase) ? null : panelConfig.WifiPassphrase.AsDecrypted(), 63, 0);



                        });

                // The NumOfValidWordsInSector array passed in here is what GetTablePackets later
                // reads to size each sector's packet.
                NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);

                //fix gap. add ones to balance table
                NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

                // Only one bank is used, so the last bank is always the start bank.
                LastBankNumber = (byte)StartBank;
                LastSectorNumberOfTheLastBank = 0;


                // With zero valid sectors, the last sector number stays 0.
                if (NumOfValidSectorsInBank > 0)
                {
                    // Sectors are numbered from 0, so for example two valid sectors give a last
                    // sector of 1.
                    LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
                }
            }
        }

        /// <summary>
        /// VerexGProx sets 0x02. The 37-bit choices are exclusive: Fairways sets 0x08, Indala sets
        /// 0x10, and any other value sets neither.
        /// </summary>
        private PanelFlags GetPanelFlags(ODMPanelConfigTable panelConfig)
        {
            PanelFlags flags = 0;

            if (panelConfig.CardFormat36Bit == CardFormat36Bit.VerexGProx)
            {
                flags |= PanelFlags.Vertex36BitFormat;
            }
            if (panelConfig.CardFormat37Bit == CardFormat37Bit.Fairways)
                flags |= PanelFlags.Fairway37BitFormat;
            else if (panelConfig.CardFormat37Bit == CardFormat37Bit.Indala)
                flags |= PanelFlags.Indala37BitFormat;

            return flags;
        }

        private PanelFlags2 GetPanelFlags2(ODMPanelConfigTable panelConfig)
        {
            PanelFlags2 flags = 0;
            
            // Because this bit is always on, the result is at least 0x01, and 0x03 when HIDC10001
            // is selected.
            flags |= PanelFlags2.ENABLE_USER_DISABLE_FEATURE;

            if (panelConfig.CardFormat34Bit == CardFormat34Bit.HIDC10001)
                flags |= PanelFlags2.HID34BITC10001Format;

            return flags;
        }

        /// <summary>
        /// Walks bank and sector positions and emits one flash-write packet for each sector that
        /// holds data.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank = (byte)StartBank;
            byte sector = 0;

            List<TablePacket> packets = new List<TablePacket>();

            // Null on the first pass, so the walk begins at StartBank, sector 0.
            Tuple<byte, byte> next = null;
            uint packetId = 1;

            while (true)
            {
                if (next != null)
                {
                    bank = next.Item1;
                    sector = next.Item2;
                }

                //only add packets where there's words in the sector.
                if (NumOfValidWordsInSector[sector] > 0)
                {
                    // The packet ID is passed both here and to SetPacketIdentifiers below.
                    var packet = new TablePacket(PanelId, (ServerPacketType)ESERVERPCI_CodeIDs.ESERVERPCI_FLASH_DATA, (PanelPacketType)EPHASCII_CodeIDs.ePHIDLE_LL, (PanelPacketType)EPHASCII_CodeIDs.ePH_WR_FL_ACK_LL, packetId);
                    // Four-byte header: bank, sector, number of valid sectors in the bank, and the
                    // word count of this sector. Both counts are cast to byte.
                    var payloadHeader = new byte[] { bank, sector, (byte)NumOfValidSectorsInBank, (byte)(NumOfValidWordsInSector[sector]) };
                    packet.InitPayloadBuffer(payloadHeader.Length, NumOfValidWordsInSector[sector] * 2);
                    packet.SetPayloadHeader(payloadHeader);
                    // Each sector occupies 256 bytes (sector << 8), and each word is 2 bytes. For
                    // example, sector 2 with 10 words sends bytes 512 to 531.
                    packet.SetPayload(TableRawByte.Skip(sector << 8).Take(NumOfValidWordsInSector[sector] * 2).ToArray());
                    packet.SetPacketIdentifiers(packetId, bank, sector);
                    packets.Add(packet);
                }

                // A null result ends the loop after this pass.
                next = GetTheNextBankSector(bank, sector);
                // Stops the walk if the next position is the same as the current one, which would
                // otherwise repeat forever.
                if (packetId > 1 && (next != null) && next.Item1 == bank && next.Item2 == sector)
                {
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                }
                // The ID also advances for skipped empty sectors, so packet IDs can have gaps.
                packetId++;

                if (next == null) { break; }
            }
            return packets;
        }

        public uint IPAddressToInt(string ipAddress)
        {
            string[] ipBytes = ipAddress.Split('.');
            return (UInt32)(Byte.Parse(ipBytes[3]) << 24) | (UInt32)(Byte.Parse(ipBytes[2]) << 16) | (UInt32)(Byte.Parse(ipBytes[1]) << 8) | (UInt32)(Byte.Parse(ipBytes[0]));
        }

        /// <summary>
        /// For example, power saving disabled together with a hidden SSID gives 2 | 1 = 3.
        /// </summary>
        public byte CalculateWifiBitFieldValues(ODMPanelConfigTable config)
        {
            BitFieldValues values = (BitFieldValues)0;
            if (config.WifiDisablePowerSaving) { values |= BitFieldValues.NO_POWER_SAVING; }
            if (config.WifiHiddenSSID) { values |= BitFieldValues.HIDDEN_SSID; }
            return (byte)values;
        }
    }

    /// <summary>
    /// Only properties marked DataMember are serialized. AesKey, MotionTotalSampling and the
    /// card-format properties are not.
    /// </summary>
    [DataContract]
    public class ODMPanelConfigTable : IValidatableObject
    {
        [Range(1, int.MaxValue)]
        [Required]
        [DataMember]
        public int CustomerId { get; set; }

        [StringLength(32)]
        [DataMember]
        public string AreaName { get; set; }

        [StringLength(32)]
        [DataMember]
        [Required]
        public string PanelName { get; set; }

        [Range(1, int.MaxValue)]
        [Required]
        [DataMember]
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
        /// Stored as a byte and compared against (byte)TCPConnectionMode values throughout the
        /// formatter.
        /// </summary>
        [Required]
        [EnumDataType(typeof(TCPConnectionMode))]
        [DataMember]
        //dont like this but for hack to work wite to table we want integer not string.
        public byte PanelConnectionMode { get; set; }

        [StringLength(64)]
        [DataMember]
        public string ServerAddress { get; set; }

        [Range(1, 65535)]
        [DataMember]
        public int ServerPort { get; set; }

        [Required]
        [EnumDataType(typeof(PanelAllowedCardFormats))]
        [DataMember]
        public byte AllowedCardFormatFlag { get; set; }

        [EnumDataType(typeof(AESMode))]
        [DataMember]
        public AESMode AesFlag { get; set; }

        /// <summary>
        /// Written at offset 64 when AES is enabled. An empty value makes the formatter generate a
        /// random key instead.
        /// </summary>
        [StringLength(16)]
        public string AesKey { get; set; }

        [Required]
        [DataMember]
        [Range(0, 9999)]
        public int PanelPassword { get; set; }

        [Required]
        [EnumDataType(typeof(PanelRunMode))]
        [DataMember]
        public byte RunMode { get; set; }

        [Required]
        [EnumDataType(typeof(LcdBackLightMode))]
        [DataMember]
        public byte LCDBackLightMode { get; set; }

        [Required]
        [Range(0, 100)]
        [DataMember]
        public int LCDBackLightOnTime { get; set; }

        [Required]
        [Range(0, 100)]
        [DataMember]
        public int LCDBackLightDuty { get; set; }

        [Required]
        [DataMember]
        public string TimeZone { get; set; }

        [DataMember]
        public bool TamperSensorEnabled { get; set; }

        [Required]
        [Range(0, 255)]
        [DataMember]
        public int TamperSensorThreshhold { get; set; }

        [DataMember]
        public bool IntegratedMotionEnabled { get; set; }

        /// <summary>
        /// DefaultValue does not assign the property, and the constructor leaves it at 0, which
        /// Range(1, 16) rejects during validation.
        /// </summary>
        [Required]
        [Range(1, 16)]
        [DefaultValue((short)8)]
        public short MotionTotalSampling { get; set; }

        [Required]
        [Range(1, 16)]
        [DataMember]
        public short MotionOnDetections { get; set; }

        [Required]
        [Range(0, 15)]
        [DataMember]
        public short MotionOffDetections { get; set; }

        [Required]
        [Range(0, 255)]
        [DataMember]
        public short MotionMinimumHoldTime { get; set; }

        [Required]
        [Range(0, 255)]
        [DataMember]
        public short ForcedOpenBuzzerAdditionalTime { get; set; }

        [Required]
        [Range(0, 10)]
        [DataMember]
        public short ForcedOpenBlockingTimeAfterDoorClosed { get; set; }

        [DataMember]
        public bool TripleSwipeEnabled { get; set; }

        [DataMember]
        public bool KeypadEnabled { get; set; }

        [DataMember]
        public bool BackToBackFilterEnabled { get; set; }

        [Required]
        [EnumDataType(typeof(HTTPServerRunMode))]
        [DataMember]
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
        [EnumDataType(typeof(ProtectorNet.Common.WifiNetworkType))]
        [DataMember]
        public byte WifiNetworkType { get; set; }

        [Required]
        [EnumDataType(typeof(WifiSecurityType))]
        [DataMember]
        public byte WifiSecurityType { get; set; }

        /// <summary>
        /// Of these, only the 34, 36 and 37-bit choices affect the bytes written, through
        /// GetPanelFlags and GetPanelFlags2.
        /// </summary>
        public CardFormat26Bit CardFormat26Bit { get; set; }
        public CardFormat32Bit CardFormat32Bit { get; set; }
        public CardFormat33Bit CardFormat33Bit { get; set; }
        public CardFormat34Bit CardFormat34Bit { get; set; }
        public CardFormat35Bit CardFormat35Bit { get; set; }
        public CardFormat36Bit CardFormat36Bit { get; set; }
        public CardFormat37Bit CardFormat37Bit { get; set; }
        public CardFormat39Bit CardFormat39Bit { get; set; }

        public ODMPanelConfigTable()
        {
            ServerAddress = "0.0.0.0";
            PanelIpAddress = "0.0.0.0";
            AesKey = string.Empty;
            PanelName = string.Empty;
            AreaName = string.Empty;
        }

        /// <summary>
        /// Only Static mode checks the panel IP, after passing it through
        /// MacAndIPFormatter.RemoveLeadingZerosOnIP. DHCP and other modes add no results here.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validateResult = new List<ValidationResult>();

            if (this.PanelConnectionMode == (byte)TCPConnectionMode.Static)
            {
                IPAddress ipAddress;

                if (String.IsNullOrEmpty(this.PanelIpAddress) || !IPAddress.TryParse(MacAndIPFormatter.RemoveLeadingZerosOnIP(this.PanelIpAddress), out ipAddress))
                {
                    validateResult.Add(new ValidationResult("Invalid Panel IP Address", new List<string>() { "PanelIpAddress" }));
                }
            }

            return validateResult;
        }
    }

    public class ODMPanelConfigTableCollection : TableCollection<ODMPanelConfigTable>
    {
        public ODMPanelConfigTableCollection() { }
        public ODMPanelConfigTableCollection(IEnumerable<ODMPanelConfigTable> data) : base(data) { }
        public ODMPanelConfigTableCollection(uint panelId, IEnumerable<ODMPanelConfigTable> data) : base(data) { }

        /// <summary>
        /// Combines a capacity limit of one row, each row's own validation, and a check that every
        /// PanelId matches the first row's. The expected PanelId is 0 when the collection is empty.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            //panel config should have only one row in it. this is 1 to 1 configuration.
            List<ValidationResult> validation = new List<ValidationResult>() { ValidateMaxCapacity(1) };

            validation.AddRange(ValidateChildObjects());
            validation.Add(ValidateColumnShouldbeConsistent("PanelId", r => r.PanelId, this.Count > 0 ? this[0].PanelId : 0));
            return validation;
        }

        public override IOrderedEnumerable<ODMPanelConfigTable> AsOrdered()
        {
            // Orders rows by PanelId.
            return this.OrderBy(a => a.PanelId);
        }
    }
}
