/*
 * Builds the command that overrides one relay on a panel. It sends a two-byte payload, relay mode
 * then relay index, in one TablePacket that expects OverrideOneRelay_Ack. Mode and index are
 * stored as raw bytes, and the RelayMode property converts between RelayOverrideType and byte.
 */
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    public class OverrideODMRelayCommand : CommandBase
    {
        private uint panelId;
        /// <summary>
        /// Holds the byte that goes on the wire. RelayMode casts it to and from RelayOverrideType,
        /// so an enum value above 255 keeps only its low eight bits.
        /// </summary>
        private byte relayMode;
        private byte relayIndex;

        public override bool HasIDByte { get { return false; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return false; } }
        public override bool RequiresReponse { get { return true; } }
        public override PanelPacketType? SuccessResponse { get { return PanelPacketType.OverrideOneRelay_Ack; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.OverrideOneRelay; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }

        [InputParameter(typeof(byte), 1)]
        public RelayOverrideType RelayMode {
            get
            {
                return (RelayOverrideType)relayMode;
            }
            set
            {
                relayMode = (byte)value;
            }
        }

        [InputParameter(typeof(byte), 2)]
        public byte RelayIndex {
            get
            {
                return relayIndex;
            }
            set
            {
                relayIndex = value;
            }
        }

        /// <summary>
        /// Leaves relay mode and index at 0 until the properties are set.
        /// </summary>
        public OverrideODMRelayCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public OverrideODMRelayCommand(uint panelId, RelayOverrideType relayMode, byte relayIndex) : base(panelId)
        {
            this.panelId = panelId;
            RelayIndex = relayIndex;
            RelayMode = relayMode;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

            // Reads the backing fields directly, so the bytes match whatever the properties last
            // stored.
            var payloadBytes = new byte[] { relayMode, relayIndex }; // Note: mode must come before index. Not the other way

            packet.InitPayloadBuffer(0, payloadBytes.Length);
            packet.SetPayload(payloadBytes);

            return new List<TablePacket> { packet };
        }
    }
}
