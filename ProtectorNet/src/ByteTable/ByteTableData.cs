/*
 * Holds one table read back from a .prt file: its header values and its packets in file order.
 */
using ProtectorNet.CommServer;
using System.Collections.Generic;

namespace ProtectorNet.ByteTable
{
    public class ByteTableData
    {
        public uint Verison { get; set; }
        public uint PanelId { get; set; }
        public ushort TableType { get; set; }
        public List<TablePacket> Packets { get; set; }
    }
}
