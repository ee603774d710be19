/*
 * Describes the time-and-date acknowledgement that the server sends back to one panel. It is
 * marked as an acknowledgement itself, so it expects no reply and names no success or failure
 * packet. The identifier byte comes from the packet type. The panel id is kept in a local field
 * that the constructor fills.
 */
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class TimeDateAcknowledgeCommand : CommandBase
    {
        public override bool HasIDByte { get { return true; } }

        public override byte CommandIdentifier
        {
            get { return (byte)this.PacketType; }
        }

        public override bool IsAcknowledgement
        {
            // Only this command in the group returns true here; every request command around it
            // returns false.
            get { return true; }
        }

        public override bool RequiresReponse
        {
            // No reply is expected, so both response types below are null.
            get { return false; }
        }

        public override PanelPacketType? SuccessResponse
        {
            // NO ACKS FROM THis command!
            get { return null; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.TimeDate_Ack; }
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

        public TimeDateAcknowledgeCommand(uint panelId)
            : base(panelId)
        {
            this.panelId = panelId;
        }
    }
}
