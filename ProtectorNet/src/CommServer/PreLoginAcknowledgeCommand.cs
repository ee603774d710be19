/*
 * Describes the server's acknowledgement of a panel pre-login: marked as an acknowledgement,
 * expecting no reply, with no response types and no GetPayloadData of its own.
 */
namespace ProtectorNet.CommServer
{
    public class PreLoginAcknowledgeCommand : CommandBase
    {
        private uint panelId;

        public override bool HasIDByte { get { return false; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return true; } }
        public override bool RequiresReponse { get { return false; } }
        public override PanelPacketType? SuccessResponse { get { return null; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.Prelogin_Ack; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }
        
        /// <summary>
        /// Stores the given ID so that PanelId returns it; the PanelId setter can still change it
        /// later.
        /// </summary>
        public PreLoginAcknowledgeCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }
    }
}
