/*
 * Asks one panel to perform a firmware update. A reply is expected, only the UpdateFirmware Ack is
 * named, and no failure packet exists. One constructor takes the panel id directly. The other
 * passes null to the base and leaves the id at 0 until PanelId is set.
 */
namespace ProtectorNet.CommServer
{
    public class UpdateFirmwareCommand : CommandBase
    {
        public override bool HasIDByte { get { return true; } }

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
            get { return PanelPacketType.UpdateFirmware_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            // No Nack is defined, so any failure cannot be matched to a named response type.
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFirmware; }
        }

        private uint panelId;
        public override uint PanelId
        {
            get
            {
                return panelId;
            }
            set
            {
                this.panelId = value;
            }
        }

        public UpdateFirmwareCommand(uint panelId)
            : base(panelId)
        {
            this.panelId = panelId;
        }

        /// <summary>
        /// Leaves the panelId field at 0; the caller must assign PanelId before the command targets
        /// a real panel.
        /// </summary>
        public UpdateFirmwareCommand()
            : base(null)
        {
        }
    }
}
