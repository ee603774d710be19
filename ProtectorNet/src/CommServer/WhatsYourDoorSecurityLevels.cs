/*
 * Asks one panel for its door security levels. A reply is expected, and only the
 * WhatsYourDoorSecurityLevels Ack is named as success, with no failure packet. One constructor
 * reads the panel id from a session. The other passes null to the base and leaves the id at 0
 * until PanelId is set.
 */
namespace ProtectorNet.CommServer
{
    public class WhatsYourDoorSecurityLevels : CommandBase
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
            get { return PanelPacketType.WhatsYourDoorSecurityLevels_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.WhatsYourDoorSecurityLevels; }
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

        /// <summary>
        /// Takes the concrete PanelSession, unlike the table commands, which accept IPanelSession.
        /// A null session throws at the PanelId read.
        /// </summary>
        public WhatsYourDoorSecurityLevels(PanelSession associatedPanel)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
        }

        /// <summary>
        /// Leaves panelId at 0; the caller must assign PanelId before use.
        /// </summary>
        public WhatsYourDoorSecurityLevels()
            : base(null)
        {
        }
    }
}
