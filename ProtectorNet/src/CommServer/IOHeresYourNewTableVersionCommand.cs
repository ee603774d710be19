/*
 * Builds one table packet that sends an IO panel a new version number. It ignores both
 * AffectedTables and the session format. It always sends a fixed four-byte flag mask, then Version
 * as four little-endian bytes repeated a fixed 13 times, 56 bytes in all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Db;

using ProtectorNet.ByteTable;
namespace ProtectorNet.CommServer
{
    public class IOHeresYourNewTableVersionCommand : HeresYourNewTableVersionsCommand
    {
        public IOPanelTables AffectedTables { get; set; }
        /// <summary>
        /// Generate the TablePackets that will be Sent to the FGPs
        /// </summary>
        /// <returns>a IEnumerable of TablePackets</returns>
        public override System.Collections.Generic.IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket tp = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);
            List<byte> payloadData = new List<byte>();

            int fieldsToSetToVersion = 13; // Hardcode 13 since that's what's expected

            int affectedTablesFlag = (int)0xFFFF; // Hardcode all io fields

            // The mask always goes out as four bytes, low byte first, whatever session.IsNewFormat
            // says.
            payloadData.Add((byte)affectedTablesFlag);
            payloadData.Add((byte)((uint)affectedTablesFlag >> 8));
            payloadData.Add((byte)((uint)affectedTablesFlag >> 16));
            payloadData.Add((byte)((uint)affectedTablesFlag >> 24));

            // Each repetition writes Version low byte first; for a Version of 0x01020304 the bytes
            // are 04 03 02 01.
            for (int i = 0; i < fieldsToSetToVersion; i++)
            {
                payloadData.Add((byte)Version);
                payloadData.Add((byte)(Version >> 8));
                payloadData.Add((byte)(Version >> 16));
                payloadData.Add((byte)(Version >> 24));
            }

            // Sizes the buffer to exactly 4 + 13 × 4 = 56 bytes.
            tp.InitPayloadBuffer(0, payloadData.Count);
            tp.SetPayload(payloadData.ToArray());
            return new System.Collections.Generic.List<TablePacket>() { tp }; ;
        }

        /// <summary>
        /// Counts the IOPanelTables values that HasFlag reports as set in AffectedTables.
        /// GetPayloadData uses its fixed count of 13 instead.
        /// </summary>
        protected override int CaulcateNumberOfVersionFields()
        {
            return Enum.GetValues(AffectedTables.GetType()).Cast<Enum>().Where(value => AffectedTables.HasFlag(value)).Count();
        }

        /// <summary>
        /// AffectedTables is stored, and customer is forwarded to the base constructor.
        /// </summary>
        public IOHeresYourNewTableVersionCommand(Customer customer, IPanelSession associatedPanel, IOPanelTables affectedTables, uint version)
            : base(customer, associatedPanel, version)
        {
            AffectedTables = affectedTables;
        }
    }
}
