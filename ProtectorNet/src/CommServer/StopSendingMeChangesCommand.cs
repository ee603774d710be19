/*
 * Sends a StopSendingMeAllChanges packet for a panel id, with an ID byte and the default payload
 * from CommandBase. No reply is expected, so both reply types are null.
 */
using ProtectorNet.Db;
namespace ProtectorNet.CommServer
{
    public class StopSendingMeChangesCommand : CommandBase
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
            get { return false; }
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
            get { return ServerPacketType.StopSendingMeAllChanges; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        /// <summary>
        /// Needs no session; the numeric id alone addresses the packet.
        /// </summary>
        public StopSendingMeChangesCommand(uint panelId)
            : base(panelId)
        {
            this.panelId = panelId;
        }
    }
}
