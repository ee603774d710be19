/*
 * Builds the command that opens one door on a panel, or all doors when no door is given. It sends
 * a one-byte payload in a single TablePacket that expects Open_Door_Ack back.
 */
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    public class OpenDoorCommand : CommandBase
    {
        private uint panelId;

        public override bool HasIDByte { get { return true; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.Open_Door; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }
        public override PanelPacketType? SuccessResponse { get { return PanelPacketType.Open_Door_Ack; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return false; } }
        public override bool RequiresReponse { get { return true; } }
        /// <summary>
        /// Null means all doors. The setter is protected, so only the constructor or a subclass can
        /// change it.
        /// </summary>
        public int? DoorIndex { get; protected set; }

        public OpenDoorCommand(uint panelId, int? doorIndex = null) : base(panelId)
        {
            DoorIndex = doorIndex;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var payloadBytes = new byte[1];
            byte all = 0xFE; // open all doors

            if (!DoorIndex.HasValue)
            {
                payloadBytes[0] = all;
            }
            else
            {
                // The index is cast straight to one byte, so only its low eight bits are sent:
                // door 3 gives 0x03, and 259 would also give 0x03.
                payloadBytes[0] = (byte)DoorIndex.Value;
            }

            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

            packet.InitPayloadBuffer(0, payloadBytes.Length);
            packet.SetPayload(payloadBytes);

            return new List<TablePacket> { packet };
        }
    }
}
