/*
 * Builds the single negative reply packet to a panel's pre-login. Its payload depends on which
 * optional value is set: a four-byte new id, or else the session's panel id followed by a one-byte
 * reconnect time, or else the session's panel id alone. If both optional values are set, only
 * NewId is sent.
 */
using System.Linq;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Pre-login not acknowledged
    /// </summary>
    public class PreLoginNotAcknowledgedCommand : CommandBase
    {
        public override bool HasIDByte { get { return false; } }
        /// <summary>
        /// Table command number from command sheet
        /// </summary>
        public override byte CommandIdentifier
        {
            // The identifier is the PacketType value cast to a byte, so the two always agree.
            get { return (byte)this.PacketType; }
        }
        /// <summary>
        /// Is this response packet
        /// </summary>
        public override bool IsAcknowledgement { get { return true; } }
        /// <summary>
        /// We don't expect any answers to our own Ack
        /// </summary>
        public override bool RequiresReponse { get { return false; } }

        /// <summary>
        /// No answers
        /// </summary>
        public override PanelPacketType? SuccessResponse { get { return null; } }

        /// <summary>
        /// No answers
        /// </summary>
        public override PanelPacketType? FailedResponse { get { return null; } }

        public override ServerPacketType PacketType { get { return ServerPacketType.Prelogin_Nack; } }

        private uint panelId = 0;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        /// <summary>
        /// When set, this value takes precedence over TimeToReconnect in GetPayloadData.
        /// </summary>
        public int? NewId { get; set; }

        public int? TimeToReconnect { get; set; }

        public PreLoginNotAcknowledgedCommand(uint panelId, int? newId = null, int? timeToReconnect = null) : base(panelId)
        {
            NewId = newId;
            TimeToReconnect = timeToReconnect;
        }

        /// <summary>
        /// Get payload
        /// </summary>
        /// <returns>List of table packet</returns>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // SuccessResponse and FailedResponse are both null here, so the packet names no reply
            // types, and it is the only packet, numbered 1.
            TablePacket packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, packetNumber: 1);
            if (NewId != null)
            {
                // Writes the id little-endian, low byte first; for example, 0x01020304 becomes
                // bytes 04 03 02 01.
                byte[] data = new byte[4];
                int value = (int)NewId;
                data[0] = (byte)(value);
                data[1] = (byte) (value >> 8);
                data[2] = (byte) (value >> 16);
                data[3] = (byte) (value >> 24);
                // The header size of 0 means the payload is exactly these bytes.
                packet.InitPayloadBuffer(0, payloadSize: data.Length);
                packet.SetPayload(data);
            }
            else if (TimeToReconnect != null)
            {
                byte[] data = new byte[5];
                int value = (int)TimeToReconnect;

                // The panel id comes from the session, not from this command's PanelId, and is
                // written low byte first.
                data[0] = (byte)(session.PanelId);
                data[1] = (byte)(session.PanelId >> 8);
                data[2] = (byte)(session.PanelId >> 16);
                data[3] = (byte)(session.PanelId >> 24);

                // Only the low byte of the reconnect time is kept; for example, 300 (0x12C) is
                // sent as 0x2C, which is 44.
                data[4] = (byte)value;
                packet.InitPayloadBuffer(0, payloadSize: data.Length);
                packet.SetPayload(data);
            }
            else
            {
                byte[] data = new byte[4];

                // With neither optional value set, the payload is just the session's four-byte
                // panel id.
                data[0] = (byte)(session.PanelId);
                data[1] = (byte)(session.PanelId >> 8);
                data[2] = (byte)(session.PanelId >> 16);
                data[3] = (byte)(session.PanelId >> 24);

                packet.InitPayloadBuffer(0, payloadSize: data.Length);
                packet.SetPayload(data);
            }
            return new List<TablePacket>() { packet };
        }
    }
}
