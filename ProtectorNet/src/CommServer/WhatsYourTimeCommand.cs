/*
 * Asks one panel for its current time and expects the WhatsYourTime Ack, with no failure packet
 * defined. One constructor passes the panel id to the base and also stores it locally. The other
 * passes null and leaves the id at 0 until PanelId is assigned.
 */
namespace ProtectorNet.CommServer
{
    public class WhatsYourTimeCommand : CommandBase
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
            get { return PanelPacketType.WhatsYourTime_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            // No Nack is defined for this query.
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.WhatsYourTime; }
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

        public WhatsYourTimeCommand(uint panelId)
            : base(panelId)
        {
            this.panelId = panelId;
        }

        /// <summary>
        /// With no argument, panelId stays 0 until the setter runs.
        /// </summary>
        public WhatsYourTimeCommand()
            : base(null)
        {
        }
    }
}
