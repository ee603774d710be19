/*
 * Sends an Event_Ack packet for a panel known only by its numeric id. It carries an ID byte and
 * the default payload from CommandBase, and no reply is expected.
 */
using ProtectorNet.Db;
namespace ProtectorNet.CommServer
{
    public class EventAcknowledgeCommand : CommandBase
    {
        /// <summary>
        /// Backing store for PanelId. The base constructor sets it through the overridden setter
        /// before the body sets it again.
        /// </summary>
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }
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
            get { return null; }//none
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }//non
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.Event_Ack; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        /// <summary>
        /// Needs no session; the id alone is enough to address the packet.
        /// </summary>
        public EventAcknowledgeCommand(uint panelId)
            : base(panelId)
        {
            this.panelId = panelId;
        }
    }
}
