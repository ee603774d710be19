/*
 * Turns the first configuration in an IO64PanelConfigTableCollection into a fixed byte layout in
 * TableRawByte, starting at bank StartBank. PopulateDataArray fills in missing network defaults,
 * works out the allowed card formats from the license, and computes the time-zone offset and
 * daylight-saving bytes. It writes a packed header, then fixed-offset strings, and records sector
 * and word counts. GetTablePackets then slices TableRawByte into one UpdateFlashPanelCfgTable
 * packet per sector that has data, so PopulateDataArray must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Data.Utility;
using ProtectorNet.ByteTools;
using ProtectorNet.Db;
using ProtectorNet.ByteTable;
using ProtectorNet.Licensing;
using ProtectorNet.CommServer;

namespace ProtectorNet.ByteTable
{
    public class IO64PanelConfigTableFormatter : OneBankTableFormatter<IO64PanelConfigTable, IO64PanelConfigTableCollection>
    {
        /// <summary>
        /// Resolved from the IOC container when the formatter is built. PopulateDataArray uses it
        /// for the license status.
        /// </summary>
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>(true);

        public override int StartBank
        {
            get
            {
                return 116;
            }
        }

        public IO64PanelConfigTableFormatter(UInt32 panelId)
            : base(panelId)
        {

        }

        /// <summary>
        /// Only the first item is encoded, and an empty collection throws. The default addresses
        /// are assigned to that item itself, so the caller's object keeps them after the call.
        /// </summary>
        public override void PopulateDataArray(Customer customer, IO64PanelConfigTableCollection data)
        {
            var panelConfig = data.FirstOrDefault();

            if (panelConfig == null)
            {
                throw new System.InvalidOperationException("Panel Configuration Contains No Data");
            }

            if (string.IsNullOrEmpty(panelConfig.PanelIpAddress))
            {
                panelConfig.PanelIpAddress = "0.0.0.0";
            }
            if (string.IsNullOrEmpty(panelConfig.PanelSubnetMask))
            {
                panelConfig.PanelSubnetMask = "255.255.255.0";
            }
            if (string.IsNullOrEmpty(panelConfig.GatewayIpAddress))
            {
                panelConfig.GatewayIpAddress = "0.0.0.0";
            }
            if (string.IsNullOrEmpty(panelConfig.DnsIpAddress))
            {
                panelConfig.DnsIpAddress = "8.8.8.8";
            }

            if (string.IsNullOrEmpty(panelConfig.ServerAddress))
            {
                panelConfig.ServerAddress = "0.0.0.0";
            }


            // If the license lookup throws, the panel stays limited to CyvonixOnly; a trial
            // licence or the MultiCardFormat feature unlocks all formats.
            var cardFormat = PanelAllowedCardFormats.CyvonixOnly;

            // Any exception from the license lookup is swallowed, so encoding carries on with the
            // restricted card format.
            try
            {
                var licenseInfo = licenseManager.Status(customer);

                if (licenseInfo.Status == LicenseStatus.Trial || licenseInfo.Features.Contains(FeatureSelection.MultiCardFormat))
                {
                    cardFormat = PanelAllowedCardFormats.AllFormats;
                }
            }
            catch
            {

            }            

            // Matches a dotted IPv4 address with each octet from 0 to 255.
            var regex = new System.Text.RegularExpressions.Regex(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");

            var connectionMode = regex.Match(panelConfig.ServerAddress).Success ? ServerConnectWithMode.IPAddress : ServerConnectWithMode.HostName;

            using (var memStream = new System.IO.MemoryStream(TableRawByte))
            {
                ByteWriter.WriteTo<IO64PanelConfigTable>(panelConfig, memStream, true, writer =>
                    {
                        // Dynamic Time Zone calculation
                        var windowsTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(panelConfig.TimeZone);

                        // Daylight saving is taken from the last adjustment rule whose date range
                        // covers the current UTC time. When none covers it, rule stays null and
                        // the constant bytes below are written instead.
                        var rules = windowsTimeZone.GetAdjustmentRules();

                        TimeZoneInfo.AdjustmentRule rule;

                        if (windowsTimeZone.SupportsDaylightSavingTime)
                        {
                            rule = rules.Where(a => a.DateStart <= DateTime.UtcNow && a.DateEnd >= DateTime.UtcNow).LastOrDefault();
                        }
                        else
                        {
                            rule = null;
                        }

                        

                        // The offset is stored in half hours from the zone's offset on January 1
                        // of the current year. For example, UTC-5 gives -10 and UTC+5:30 gives 11.
                        var timeZone = (int)(windowsTimeZone.GetUtcOffset(new DateTime(DateTime.UtcNow.Year, 1, 1)).TotalHours * 2.0);
                        
                        // The header fields must stay in this exact order, since the panel reads
                        // them by position. When PanelConnectionMode is 1, constant addresses
                        // replace the stored IP, subnet, gateway and DNS here and below.
                        writer
                        .WriteInt(panelConfig.PanelId)
                        .WriteIP(panelConfig.PanelConnectionMode==1?"1.1.1.1":panelConfig.PanelIpAddress)
                        .WriteIP(connectionMode == ServerConnectWithMode.IPAddress ? panelConfig.ServerAddress : "0.0.0.0")
                        .WriteShort(panelConfig.ServerPort)
                        .WriteShort(panelConfig.PanelPassword)
                        .WriteByte(panelConfig.PanelConnectionMode)
                        .WriteByte(panelConfig.RunMode)
                        .WriteByte((byte) connectionMode)
                        .WritePadding(1)
                        .WriteByte((byte)cardFormat)
                        .WriteByte(panelConfig.LCDBackLightMode)
                        .WriteByte(panelConfig.LCDBackLightDuty)
                        .WriteByte(panelConfig.LCDBackLightOnTime)
                        .WriteBool(panelConfig.TamperSensorEnabled)
                        .WriteByte(panelConfig.TamperSensorThreshhold)
                        .WriteShort(timeZone)
                        .WriteBool(windowsTimeZone.SupportsDaylightSavingTime);

                        // Each transition takes three bytes: month, then day of week and week
                        // combined through Nibble, then hour. Minutes are dropped. Week 5, which
                        // .NET uses for the last week of a month, is written as 0.
                        if (windowsTimeZone.SupportsDaylightSavingTime && rule != null)
                        {
                            // Format: Month, Week Number and Day, Time Code
                            writer.WriteBytes(new byte[] 
                        {   
                            (byte)rule.DaylightTransitionStart.Month, new Nibble((int)rule.DaylightTransitionStart.DayOfWeek ,rule.DaylightTransitionStart.Week > 4 ? 0 : rule.DaylightTransitionStart.Week).values, (byte)rule.DaylightTransitionStart.TimeOfDay.Hour, 
                            (byte)rule.DaylightTransitionEnd.Month, new Nibble((int)rule.DaylightTransitionEnd.DayOfWeek, rule.DaylightTransitionEnd.Week  > 4 ? 0 : rule.DaylightTransitionEnd.Week).values, (byte)rule.DaylightTransitionEnd.TimeOfDay.Hour
                        });
                        }
                        else
                        {// sets up for a fake DST Rule
                            writer.WriteBytes(new byte[] { 1, 1, 1, 1, 1, 12 });
                        }

                        // The three-byte daylight-saving block always follows, so the AES flag and
                        // everything after it land at the same position whether or not a rule was
                        // found.
                        writer.WriteByte((byte)panelConfig.AesFlag)
                        .WriteBool(panelConfig.IntegratedMotionEnabled)
                        .WriteByte(panelConfig.MotionTotalSampling)
                        .WriteByte(panelConfig.MotionOnDetections)
                        .WriteByte(panelConfig.MotionOffDetections)
                        .WriteByte(panelConfig.MotionMinimumHoldTime)
                        .WriteByte(panelConfig.ForcedOpenBuzzerAdditionalTime)
                        .WriteByte(panelConfig.ForcedOpenBlockingTimeAfterDoorClosed)
                        .WriteByte(0)
                        .WriteIP(panelConfig.PanelConnectionMode==1?"255.255.255.0":panelConfig.PanelSubnetMask)
                        .WriteIP(panelConfig.PanelConnectionMode == 1 ? "0.0.0.0" : panelConfig.GatewayIpAddress)
                        .WriteIP(panelConfig.PanelConnectionMode == 1 ? "8.8.8.8" : panelConfig.DnsIpAddress)
                        .WriteByte(panelConfig.HTTPServerMode)
                        .WriteByte(panelConfig.WifiNetworkType)
                        .WriteByte(panelConfig.WifiSecurityType)
                        .WriteByte(CalculateWifiBitFieldValues(panelConfig))
                        .WriteByte(0)
                        .WriteByte((byte)GetPanelFlags2(panelConfig))
                        .WriteByte(0).WriteByte(0)
                        .MoveToPos(64);

                        // The AES key occupies bytes 64 to 95. When AES is disabled the field is
                        // filled with 0xff.
                        if (panelConfig.AesFlag == AESMode.Disabled)
                        {
                            writer.WriteString(string.Empty, 32, 0xff);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(panelConfig.AesKey))
                            {
                                // A GUID in N format is exactly 32 hex characters, so it fills the
                                // field. It is not written back to panelConfig.AesKey.
                                writer.WriteString(Guid.NewGuid().ToString("N"), 32, 0x00);
                            }
                            else
                            {
                                writer.WriteString(panelConfig.AesKey); // Validation ensures proper length
                            }
                        }

                        // Fixed slots start at 96 for the area, 128 for the panel name, 160 for
                        // the server host, 224 for the SSID and 256 for the passphrase. Each
                        // string is padded with zeros to its slot length. The stored passphrase is
                        // passed through AsDecrypted before writing.
                        writer.MoveToPos(96)
                        .WriteString(panelConfig.AreaName, 32, 0x00)
                        .MoveToPos(128)
                        .WriteString(panelConfig.PanelName, 32, 0x00)
                        .MoveToPos(160)
                        .WriteString(connectionMode == ServerConnectWithMode.IPAddress ? string.Empty : panelConfig.ServerAddress, 64, 0x00)
                        .MoveToPos(224)
                        .WriteString(panelConfig.WifiSSID, 31, 0x00)
                        .MoveToPos(256)
                        .WriteString(string.IsNullOrEmpty(panelConfig.WifiPassphrase) ? null : panelConfig.WifiPassphrase.AsDecrypted(), 63, 0x00);

                    });

                // These counts feed GetTablePackets, which uses NumOfValidWordsInSector for packet
                // sizes and NumOfValidSectorsInBank in every packet header.
                NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);

                // bridge between sectors.
                NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

                // If no sector holds data, the last sector stays 0.
                LastBankNumber = Convert.ToByte(StartBank);
                LastSectorNumberOfTheLastBank = 0;
                if (NumOfValidSectorsInBank > 0)
                {
                    LastSectorNumberOfTheLastBank = Convert.ToByte(NumOfValidSectorsInBank - 1);
                }
            }
        }

        private enum PanelFlags2:byte
        {
            ENABLE_USER_DISABLE_FEATURE=(1 << 0),
            HID34BITC10001Format = (1 << 1)
        }

        /// <summary>
        /// ENABLE_USER_DISABLE_FEATURE is always set, so the result is 1, or 3 when the 34-bit
        /// format is HIDC10001.
        /// </summary>
        private PanelFlags2 GetPanelFlags2(IO64PanelConfigTable panelConfig)
        {
            PanelFlags2 flags = 0;

            flags |= PanelFlags2.ENABLE_USER_DISABLE_FEATURE;

            if (panelConfig.CardFormat34Bit == CardFormat34Bit.HIDC10001)
            {
                flags |= PanelFlags2.HID34BITC10001Format;
            }
            return flags;
        }

        
        /// <summary>
        /// Walks the bank and sector chain from StartBank, sector 0, through GetTheNextBankSector
        /// until it returns null. A sector with no valid words gets no packet, but still uses up a
        /// sequence number, so numbers can skip.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bankNumber = Convert.ToByte(this.StartBank);
            byte sectorNumber = 0;
            var tablePackets = new List<TablePacket>();
            Tuple<byte, byte> nextSector = null;

            uint sequencNum = 1;
            do
            {
                if (nextSector != null)
                {
                    bankNumber = nextSector.Item1;
                    sectorNumber = nextSector.Item2;
                }


                if (NumOfValidWordsInSector[sectorNumber] != 0)
                {
                    var config = new TablePacket(this.PanelId, ServerPacketType.UpdateFlashPanelCfgTable, PanelPacketType.UpdateFlashPanelCfgTable_Ack, PanelPacketType.UpdateFlashPanelCfgTable_Nack, sequencNum);

                    // The header holds bank, sector, the bank's valid sector count and this
                    // sector's word count.
                    var packetHeader = new byte[] { bankNumber, sectorNumber, NumOfValidSectorsInBank, NumOfValidWordsInSector[sectorNumber] };

                    config.InitPayloadBuffer(packetHeader.Length, NumOfValidWordsInSector[sectorNumber] * 2);

                    config.SetPayloadHeader(packetHeader);


                    // Sectors are 256 bytes apart, and each word is 2 bytes. For example, sector 1
                    // with 10 words sends bytes 256 to 275.
                    config.SetPayload(TableRawByte.Skip(sectorNumber << 8).Take(NumOfValidWordsInSector[sectorNumber] << 1).ToArray());


                    config.SetPacketIdentifiers(sequencNum, bankNumber, sectorNumber);

                    tablePackets.Add(config);
                }

                // 3. Get the next sector
                var theNextSector = GetTheNextBankSector(bankNumber, sectorNumber);

                // Throws if the next sector is the same as the current one, which stops an endless
                // loop.
                if (theNextSector != null && nextSector != null && theNextSector.Item1 == nextSector.Item1 && theNextSector.Item2 == nextSector.Item2)
                {
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                }

                nextSector = theNextSector;

                sequencNum++;

            } while (nextSector != null);

            return tablePackets;

        }

        public uint IPAddressToInt(string ipAddress)
        {
            var octets = ipAddress.Split('.');

            return ((uint)byte.Parse(octets[3]) << 24) | ((uint)byte.Parse(octets[2]) << 16) | ((uint)byte.Parse(octets[1]) << 8) | byte.Parse(octets[0]);
        }

        private enum BitFieldValues : byte
        {
            HIDDEN_SSID=(1<<0),
            NO_POWER_SAVING=(1<<1)
        }

        /// <summary>
        /// Bit 0 marks a hidden SSID and bit 1 turns off power saving, so both settings give 3.
        /// </summary>
        public byte CalculateWifiBitFieldValues(IO64PanelConfigTable config)
        {
            BitFieldValues values = 0;

            if (config.WifiDisablePowerSaving)
            {
                values |= BitFieldValues.NO_POWER_SAVING;
            }
            if (config.WifiHiddenSSID)
            {
                values |= BitFieldValues.HIDDEN_SSID;
            }

            return (byte)values;
        } 
    }
}
