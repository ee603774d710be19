/*
 * Builds the command that gives a panel a new ID. It sends the four bytes of NewPanelId as the
 * payload of a single TablePacket addressed to the current PanelId.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    [Obsolete]
    public class HeresYourNewIDCommand : CommandBase
    {
        private uint panelId;

        public override bool HasIDByte { get { return false; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return false; } }
        public override bool RequiresReponse { get { return true; } }
        public override PanelPacketType? SuccessResponse { get { return PanelPacketType.HeresYourNewID_Ack; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.HeresYourNewID; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }

        [InputParameter(typeof(uint), 1)]
        public uint NewPanelId { get; set; }

        /// <summary>
        /// Leaves NewPanelId at 0 until it is set through the property.
        /// </summary>
        public HeresYourNewIDCommand(uint panelId) : base(panelId) {
            this.panelId = panelId;
        }

        /// <summary>
        /// Keeps the target ID in NewPanelId, while panelId holds the address the packet is sent
        /// to.
        /// </summary>
        public HeresYourNewIDCommand(uint panelId, uint newPanelId) : base(panelId)
        {
            this.NewPanelId = newPanelId;
            this.panelId = panelId;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

            // Sends the least significant byte first, whatever the machine's byte order, so a
            // NewPanelId of 0x12345678 goes out as 78 56 34 12.
            var payloadBytes = new byte[] { (byte)NewPanelId, (byte)(NewPanelId >> 8), (byte)(NewPanelId >> 16), (byte)(NewPanelId >> 24) };

            packet.InitPayloadBuffer(0, payloadBytes.Length);
            packet.SetPayload(payloadBytes);

            return new List<TablePacket> { packet };
        }
    }
}
