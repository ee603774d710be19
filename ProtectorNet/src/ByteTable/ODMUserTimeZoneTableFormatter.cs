/*
 * Lays out user time-zone entries, grouped by Index and day, as a flash image and splits it into
 * per-sector packets for one panel. PopulateDataArray must run first. It writes the entries into a
 * 64 KiB buffer covering banks 106 and 107, then works out how many 16-bit words of each 256-byte
 * sector and how many sectors of each bank to send. GetTablePackets then walks those counts
 * through GetTheNextBankSector, in bank and sector order, and builds one packet for each sector
 * that has words.
 */
namespace ProtectorNet.ByteTable
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using ProtectorNet.CommServer;
    using ProtectorNet.Db;
    using ProtectorNet.CommServer.Framework.Json.Tables;

    public class ODMUserTimeZoneTableFormatter : MultiBankTableFormatter<ODMUserTimeZoneTable, ODMUserTimeZoneTableCollection>
    {
        /// <summary>
        /// Absolute bank number. The count arrays use absolute banks, while the byte buffer is
        /// indexed from this bank, hence the bank - START_BANK offsets.
        /// </summary>
        public const int START_BANK = 106;
        public const int BANK_COUNT = 2;

        byte lastBankNumber;
        byte lastSectorNumberOfTheLastBank;

        /// <summary>
        /// Two banks of 128 sectors of 256 bytes each; offset is ((bank - START_BANK) &lt;&lt; 15)
        /// + (sector &lt;&lt; 8) + byte, and 0xFF marks an unwritten byte.
        /// </summary>
        private byte[] tableRawByte = new byte[65536];
        private byte[] numOfValidSectorsInBank = new byte[128];
        /// <summary>
        /// Indexed by (bank &lt;&lt; 7) + sector with the absolute bank, so bank 107 sector 3 is
        /// slot 13699; values are 16-bit word counts, at most 128.
        /// </summary>
        private byte[] numOfValidWordsInSector = new byte[128 * 128];

        public ODMUserTimeZoneTableFormatter(uint panelId)
            : base(panelId)
        {
            // The highest offset filled is (1 << 15) + (127 << 8) + 255 = 65535, so the whole
            // buffer starts as 0xFF, which the sector scan reads as empty.
            for (int b = 0; b < BANK_COUNT; b++)
            {
                for (int s = 0; s < 128; s++)
                {
                    for (int w = 0; w < 256; w++)
                    {
                        tableRawByte[(b << 15) + (s << 8) + w] = 0xFF;
                    }
                }
            }

            for (int b = 0; b < 128; b++)
            {
                numOfValidSectorsInBank[b] = 0;

                for (int s = 0; s < 128; s++)
                {
                    numOfValidWordsInSector[(b << 7) + s] = 0;
                }
            }
        }


        public override IEnumerable<TablePacket> GetTablePackets()
        {
            Byte bank = START_BANK;
            Byte sector = 0;
            List<TablePacket> ret = new List<TablePacket>();
            Tuple<byte, byte> bankAndSector = null;
            // The sequence number rises on every visited position, so if sector 0 of bank 106 is
            // empty the first packet gets 2.
            uint sequenceNum = 1;
            do
            {
                if (bankAndSector != null) {
                    bank = bankAndSector.Item1;
                    sector = bankAndSector.Item2;
                }


                if (numOfValidWordsInSector[(bank << 7) + sector] != 0)
                {
                    TablePacket tp = new TablePacket(PanelId, ServerPacketType.UpdateFlashUserTzTable, PanelPacketType.UpdateFlashUserTzTable_Ack, PanelPacketType.UpdateFlashUserTzTable_Nack, sequenceNum);
                    // Header is bank, sector, the bank's padded sector count and this sector's
                    // word count; the payload is word count times two bytes.
                    byte[] header = new byte[] { bank, sector, numOfValidSectorsInBank[bank], numOfValidWordsInSector[(bank << 7) + sector] };

                    tp.InitPayloadBuffer(header.Length, (int)numOfValidWordsInSector[(bank << 7) + sector] * 2);
                    tp.SetPayloadHeader(header);

                    // Subtraction binds tighter than the shift, so bank 107 sector 2 with 3 words
                    // copies bytes 33280 to 33285.
                    tp.SetPayload(tableRawByte.Skip((bank - START_BANK << 15) + (sector << 8)).Take(numOfValidWordsInSector[(bank << 7) + sector] * 2).ToArray());

                    tp.SetPacketIdentifiers(sequenceNum, bank, sector);

                    ret.Add(tp);
                }

                Tuple<byte, byte> nextBankAndSector = GetTheNextBankSector(bank, sector);
                // Throws rather than looping forever if the walk yields the position it just
                // visited.
                if (nextBankAndSector != null && bankAndSector != null && nextBankAndSector.Item1 == bankAndSector.Item1 && nextBankAndSector.Item2 == bankAndSector.Item2)
                {
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                }
                bankAndSector = nextBankAndSector;
                sequenceNum++;
            } while (bankAndSector != null);


            return ret;
        }

        /// <summary>
        /// Stays in the bank while sector + 1 is below its sector count and that sector has words,
        /// else returns sector 0 of the next bank with any sectors, or null past bank 107. With 4
        /// sectors in bank 106 and none in 107 it yields 106/1, 106/2, 106/3, then null.
        /// </summary>
        public Tuple<Byte, Byte> GetTheNextBankSector(Byte bank, Byte sector)
        {
            if (bank >= START_BANK + BANK_COUNT) return null;

            if (numOfValidSectorsInBank[bank] > sector + 1)
            {
                sector++;
                if (numOfValidWordsInSector[(bank << 7) + sector] != 0)
                {
                    return new Tuple<byte, byte>(bank, sector);
                }
            }

            bank++;
            sector = 0;

            while (bank < START_BANK + BANK_COUNT)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                {
                    return new Tuple<byte, byte>(bank, sector);
                }
                bank++;
            }

            return null;
        }

        /// <summary>
        /// Reads element 0 of the ordered array, so at least one entry is required. Each Index owns
        /// 224 bytes, 32 per day, and each entry takes three, so ten entries use 30 of a day's 32.
        /// </summary>
        public override void PopulateDataArray(Customer customer, ODMUserTimeZoneTableCollection data)
        {
            int count = data.Count();
            UInt32 tableDataIndex = 0;


            ODMUserTimeZoneTable[] orderedByIndexArray = data.AsOrdered().ToArray();
            tableDataIndex = (uint)(orderedByIndexArray[0].Index * 32 * 7);

            UInt32 currentDayOfWeek = 0;
            var currentIndex = orderedByIndexArray[0].Index;
            for (int i = 0; i < count; i++)
            {
                // The name is parsed as System.DayOfWeek, so the day slot follows that enum,
                // Sunday 0 to Saturday 6.
                UInt32 dayOfWeek = Convert.ToUInt32(Enum.Parse(typeof(DayOfWeek), orderedByIndexArray[i].DayOfWeek.ToString()));
                // The write position moves only when the day or the Index changes, so entries must
                // arrive grouped by Index and then by day. Sunday (0) for the first Index relies on the
                // start set above.
                if (dayOfWeek != currentDayOfWeek || orderedByIndexArray[i].Index != currentIndex)
                {
                    currentDayOfWeek = dayOfWeek;
                    currentIndex = orderedByIndexArray[i].Index;
                    // Index 2, Tuesday gives 448 + 64 = 512, byte 0 of sector 2 in bank 106.
                    tableDataIndex = (uint)(orderedByIndexArray[i].Index * 32 * 7) + (currentDayOfWeek * 32);
                }
                tableRawByte[tableDataIndex++] = (byte)orderedByIndexArray[i].Hour;
                tableRawByte[tableDataIndex++] = (byte)orderedByIndexArray[i].Min;
                tableRawByte[tableDataIndex++] = (byte)orderedByIndexArray[i].Mode;
            }


            for (int bank = START_BANK; bank < START_BANK + BANK_COUNT; bank++)
            {
                Byte validSector = 0;

                // Finds the last non-0xFF byte from offset 255 down to 1; offset 0 is never
                // checked, so data only there leaves the sector empty.
                for (int sector = 0; sector < 128; sector++)
                {
                    int word = 255;
                        for (; word > 0; word--)
                        {
                            if (tableRawByte[(bank - START_BANK << 15) + (sector << 8) + word] != 0xFF) break;                              
                        }
                    // Rounds the last byte offset up to whole words: offset 5 gives 3 words (6
                    // bytes), offset 255 gives 128.
                    if (word !=0)
                         numOfValidWordsInSector[(bank << 7) + sector] = (Byte)((word / 2) + 1);

                    if (numOfValidWordsInSector[(bank << 7) + sector] != 0) validSector++;
                }

                numOfValidSectorsInBank[bank] = validSector;
            }

            // Every empty sector before a bank's last filled one gets one word of 0xFF filler and
            // joins the count. With sectors 0 and 3 filled the count becomes 4, so all sectors
            // from 0 to 3 are sent. Empty sectors after the last filled one stay at 0.
            for (int bank = START_BANK; bank < START_BANK + BANK_COUNT; bank++)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                {
                    Byte added = 0;
                    Byte zeroOut = 0;
                    for (int sector = 0; sector < 128; sector++)
                    {
                        if (numOfValidWordsInSector[(bank << 7) + sector] != 0)
                        {
                            added++;
                            if (added == numOfValidSectorsInBank[bank])
                                break;
                        }
                        else
                        {
                            numOfValidWordsInSector[(bank << 7) + sector] = 1;
                            zeroOut++;
                        }
                    }
                    numOfValidSectorsInBank[bank] += zeroOut;
                }
            }


            lastBankNumber = 0;
            lastSectorNumberOfTheLastBank = 0;
            // Scanning downward makes the first hit the highest bank with sectors; both fields
            // stay 0 when no bank has any.
            for (int bank = START_BANK + BANK_COUNT - 1; bank >= START_BANK; bank--)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                {
                    lastBankNumber = (Byte)bank;
                    lastSectorNumberOfTheLastBank = (Byte)(numOfValidSectorsInBank[bank] - 1);
                    break;
                }
            }
        }
    }
}
