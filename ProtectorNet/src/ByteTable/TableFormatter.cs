using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.CommServer;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Packs a table's rows into the panel's flash image and cuts it into packets. Created by
    /// ByteTableManager through the (uint panelId) constructor.
    /// </summary>
    public abstract class TableFormatter<TT, DT>
        where TT : IValidatableObject
        where DT : TableCollection<TT>
    {
        public uint PanelId { get; private set; }

        protected TableFormatter(uint panelId)
        {
            this.PanelId = panelId;
        }

        public abstract void PopulateDataArray(Customer customer, DT data);

        public abstract IEnumerable<TablePacket> GetTablePackets();
    }

    /// <summary>
    /// A table held in one flash bank: 128 sectors of 256 bytes (128 two-byte words). Bytes
    /// that hold no data stay 0xFF.
    /// </summary>
    public abstract class OneBankTableFormatter<TT, DT> : TableFormatter<TT, DT>
        where TT : IValidatableObject
        where DT : TableCollection<TT>
    {
        protected const int SECTOR_COUNT = 128;
        protected const int SECTOR_SIZE = 256;

        public abstract int StartBank { get; }

        protected byte[] TableRawByte { get; private set; }
        protected byte[] NumOfValidWordsInSector { get; private set; }
        protected byte NumOfValidSectorsInBank { get; set; }
        protected byte LastBankNumber { get; set; }
        protected byte LastSectorNumberOfTheLastBank { get; set; }

        protected OneBankTableFormatter(uint panelId)
            : base(panelId)
        {
            TableRawByte = new byte[SECTOR_COUNT * SECTOR_SIZE];
            for (int i = 0; i < TableRawByte.Length; i++)
            {
                TableRawByte[i] = 0xFF;
            }
            NumOfValidWordsInSector = new byte[SECTOR_COUNT];
        }

        /// <summary>
        /// Sets each sector's word count up to its last byte that is not 0xFF, and returns the
        /// number of sectors that hold data.
        /// </summary>
        protected byte CountValidWordsInSector(byte[] tableRawByte, byte[] numOfValidWordsInSector)
        {
            byte validSectors = 0;
            for (int sector = 0; sector < SECTOR_COUNT; sector++)
            {
                int lastByte = SECTOR_SIZE - 1;
                while (lastByte >= 0 && tableRawByte[(sector << 8) + lastByte] == 0xFF)
                {
                    lastByte--;
                }
                numOfValidWordsInSector[sector] = (byte)(lastByte < 0 ? 0 : (lastByte / 2) + 1);
                if (numOfValidWordsInSector[sector] != 0) validSectors++;
            }
            return validSectors;
        }

        /// <summary>
        /// Empty sectors below the last used one get one word, so the sectors run unbroken from 0;
        /// returns the new sector count. Data in sectors 0 and 3 gives 4.
        /// </summary>
        protected byte MakeBridgeBetweenSectors(byte[] tableRawByte, byte[] numOfValidWordsInSector, byte numOfValidSectorsInBank)
        {
            byte added = 0;
            byte bridged = 0;
            for (int sector = 0; sector < SECTOR_COUNT && added < numOfValidSectorsInBank; sector++)
            {
                if (numOfValidWordsInSector[sector] != 0)
                {
                    added++;
                }
                else
                {
                    numOfValidWordsInSector[sector] = 1;
                    bridged++;
                }
            }
            return (byte)(numOfValidSectorsInBank + bridged);
        }

        /// <summary>
        /// The next sector of the bank that holds data, or null after the last one.
        /// </summary>
        protected Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
        {
            if (NumOfValidSectorsInBank > sector + 1 && NumOfValidWordsInSector[sector + 1] != 0)
            {
                return new Tuple<byte, byte>(bank, (byte)(sector + 1));
            }
            return null;
        }
    }

    /// <summary>
    /// A table spread over several flash banks; the subclass keeps its own bank image.
    /// </summary>
    public abstract class MultiBankTableFormatter<TT, DT> : TableFormatter<TT, DT>
        where TT : IValidatableObject
        where DT : TableCollection<TT>
    {
        protected MultiBankTableFormatter(uint panelId)
            : base(panelId)
        {
        }
    }
}
