/*
 * Builds one table packet that sends a door panel a new version number for the tables named in
 * AffectedTables. The payload starts with the AffectedTables flags, low byte first: two bytes for
 * older sessions, four when session.IsNewFormat is true. Version follows as four little-endian
 * bytes, repeated once for each DoorPanelTables value that HasFlag reports as set. A zero-valued
 * member, if the enum has one, always counts as set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Db;

using ProtectorNet.ByteTable;

namespace ProtectorNet.CommServer
{
    public class DoorHeresYourNewTableVersionCommand : HeresYourNewTableVersionsCommand
    {
        public DoorPanelTables AffectedTables { get; set; }
        /// <summary>
        /// Generate the TablePackets that will be Sent to the FGPs
        /// </summary>
        /// <returns>a IEnumerable of TablePackets</returns>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {

            //setup the table packet
            TablePacket tp = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);


            //setup the payload of data to say
            List<byte> payloadData = new List<byte>();
            // Example: with exactly two matching single-bit members and an old-format session, the
            // payload is 2 + 2 × 4 = 10 bytes.
            int fieldsToSetToVersion = CaulcateNumberOfVersionFields();
            payloadData.Add((byte)AffectedTables);
            payloadData.Add((byte)((uint)AffectedTables >> 8));
            // Only new-format sessions get the upper two flag bytes, so older panels receive a
            // 16-bit mask.
            if (session.IsNewFormat)
            {
                payloadData.Add((byte)((uint)AffectedTables >> 16));
                payloadData.Add((byte)((uint)AffectedTables >> 24));
            }


            for (int i = 0; i < fieldsToSetToVersion; i++)
            {
                payloadData.Add((byte)Version);
                payloadData.Add((byte)(Version >> 8));
                payloadData.Add((byte)(Version >> 16));
                payloadData.Add((byte)(Version >> 24));
            }


            // The buffer is sized to the exact payload length before the bytes are copied in.
            tp.InitPayloadBuffer(0, payloadData.Count);
            tp.SetPayload(payloadData.ToArray());

            return new List<TablePacket>( ) { tp };
        }

        /// <summary>
        /// Counts every DoorPanelTables value for which AffectedTables.HasFlag is true, including
        /// combined values whose bits are all set.
        /// </summary>
        protected override int CaulcateNumberOfVersionFields()
        {
            return Enum.GetValues(AffectedTables.GetType()).Cast<Enum>().Where(value => AffectedTables.HasFlag(value)).Count();
        }



        /// <summary>
        /// customer is only forwarded to the base constructor, which does not store it.
        /// </summary>
        public DoorHeresYourNewTableVersionCommand(Customer customer, IPanelSession associatedPanel, DoorPanelTables affectedTables, uint version)
            : base(customer, associatedPanel, version)
        {
            AffectedTables = affectedTables;
        }
    }
}
