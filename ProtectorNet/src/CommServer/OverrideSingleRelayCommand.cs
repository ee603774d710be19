/*
 * Builds a two-byte packet that sets one relay's override mode. The mode byte comes first, then
 * the relay index, matching the InputParameter ordinals 1 and 2. The command always expects a
 * reply, with OverrideOneRelay_Ack as success. The session constructor leaves the mode and index
 * at 0 until the properties are set. The panel-id constructor fills both values at once. Both
 * values are held as raw bytes, and GetPayloadData copies them into the payload unchanged.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Overrides a relay's state
    /// </summary>
    public class OverrideSingleRelayCommand : CommandBase
    {
        private uint panelId;
        public override bool HasIDByte { get { return false; } }
        public override byte CommandIdentifier
        {
            get { return (byte)this.PacketType; }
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
            get { return (PanelPacketType?)PanelPacketType.OverrideOneRelay_Ack; }
        }
        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        /// <summary>
        /// The mode is stored as a byte and cast back to RelayOverrideType on read, so the setter
        /// keeps only the low byte of the enum value.
        /// </summary>
        private byte relayMode = 0;
        [InputParameter(typeof(byte), 1)]
        public RelayOverrideType RelayMode
        {
            get { return (RelayOverrideType)this.relayMode; }
            set { this.relayMode = (byte)value; }
        }

        private byte relayIndex = 0;
        [InputParameter(typeof(byte), 2)]
        public byte RelayIndex
        {
            get { return this.relayIndex; }
            set { this.relayIndex = value; }
        }

        public override ServerPacketType PacketType { get { return ServerPacketType.OverrideOneRelay; } }
        public override uint PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        /// <summary>
        /// Overrides a relay's state
        /// </summary>
        /// <param name="associatedPanel">Panel containing the relay</param>
        public OverrideSingleRelayCommand(PanelSession associatedPanel)
            : base(associatedPanel)
        {
            // The mode and index stay 0 here; set RelayMode and RelayIndex before GetPayloadData,
            // or zeros are sent.
            this.panelId = associatedPanel.PanelId;
        }

        /// <summary>
        /// Overrides the state of a relay
        /// </summary>
        /// <param name="panelId">ID of the panel the relay is on</param>
        /// <param name="relayMode">Mode to set the relay to</param>
        /// <param name="relayIndex">Index of the relay to override</param>
        public OverrideSingleRelayCommand(uint panelId, RelayOverrideType relayMode, byte relayIndex)
            : base(panelId)
        {
            // PanelId reads this field, so it must be set here as well as being passed to the base
            // constructor.
            this.panelId = panelId;
            this.RelayIndex = relayIndex;
            this.RelayMode = relayMode;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var rtn = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1u);
            // For example, mode value 1 and relay index 3 give the payload { 0x01, 0x03 }.
            var payload = new byte[]
                              {
                                  this.relayMode, this.relayIndex
                              };

            rtn.InitPayloadBuffer(0, payload.Length);
            rtn.SetPayload(payload);
            return new List<TablePacket>() { rtn };
        }
    }
}
