/*
 * Describes a reply the server sends to acknowledge a panel's debug packet. Its command byte is
 * the Debug_Ack packet type cast to a byte, it needs no reply, and it names no success or failure
 * response for callers to wait on.
 */
namespace ProtectorNet.CommServer
{
	public class DebugAcknowledgeCommand : CommandBase
	{
        private uint panelId;

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return true; }
        }

        public override bool RequiresReponse
        {
            get { return false; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return null; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.Debug_Ack; }
        }

        public override uint PanelId
        {
            get
            {
                return panelId;
            }
            set
            {
                panelId = value;
            }
        }

        public DebugAcknowledgeCommand(uint panelId)
            : base(panelId)
        {
            // The id goes to the base constructor and is also kept in this class's own field,
            // which is the one the overridden PanelId reads and writes.
            this.panelId = panelId;
		}
	}
}
