/*
 * Builds the single packet that sets the override state of a panel's relays from two 16-bit masks:
 * the override mask and the relay flags. The command always asks for a reply, and
 * OverrideRelay_Ack counts as success. No failure packet type is named. GetPayloadData turns the
 * two masks into a four-byte payload in one TablePacket.
 */
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Used to override the state of all relays on the panel
    /// </summary>
    public class OverrideRelayCommand : CommandBase
    {
        private uint panelId;
        /// <summary>
        /// Unlike the single-door and single-relay commands in this namespace, this command reports
        /// an ID byte.
        /// </summary>
        public override bool HasIDByte { get { return true; } }
        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }
        public override bool IsAcknowledgement
        {
            get { return false; }
        }
        public override bool RequiresReponse
        {
            get { return true; }
        }
        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType?)PanelPacketType.OverrideRelay_Ack; }
        }
        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }
        public override ServerPacketType PacketType { get { return ServerPacketType.OverrideRelay; } }
        public override uint PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        private ushort relayFlags = 0;
        /// <summary>
        /// The attribute ordinal is 1, yet GetPayloadData writes this mask after the override mask,
        /// in bytes 2 and 3.
        /// </summary>
        [InputParameter(typeof(ushort), 1)]
        public ushort RelayFlags
        {
            get { return this.relayFlags; }
            set { this.relayFlags = value; }
        }

        private ushort relayOverrideFlags = 0;
        [InputParameter(typeof(ushort), 2)]
        public ushort RelayOverrideFlags
        {
            get { return this.relayOverrideFlags; }
            set { this.relayOverrideFlags = value; }
        }

        public OverrideRelayCommand(PanelSession associatedPanel)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
        }

        public OverrideRelayCommand(PanelSession associatedPanel, ushort relayFlags, ushort relayOverrideFlags)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
            this.RelayFlags = relayFlags;
            this.RelayOverrideFlags = relayOverrideFlags;
        }
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var rtn = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1u);

            // Each mask is written low byte first. For example, relayOverrideFlags 0x0102 and
            // relayFlags 0x0304 give { 0x02, 0x01, 0x04, 0x03 }.
            var payload = new byte[]
                 {
                     (byte)this.relayOverrideFlags, (byte)(this.relayOverrideFlags >> 8),
                     (byte)this.relayFlags, (byte)(this.relayFlags >> 8)
                 };

            // InitPayloadBuffer gets the payload length before SetPayload, the same order every
            // command here uses.
            rtn.InitPayloadBuffer(0, payload.Length);
            rtn.SetPayload(payload);
            return new List<TablePacket>() { rtn };
        }
    }
}
