/*
 * Describes the server's acknowledgement of a panel logout: it is marked as an acknowledgement,
 * expects no reply and has neither a success nor a failure response type.
 */
namespace ProtectorNet.CommServer
{
    public class LogoutAcknowledgeCommand : CommandBase
    {
        private uint panelId;

        public override bool HasIDByte { get { return false; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return true; } }
        public override bool RequiresReponse { get { return false; } }
        public override PanelPacketType? SuccessResponse { get { return null; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.Logout_Ack; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }

        /// <summary>
        /// GetPayloadData is not overridden here, so CommandBase's version applies.
        /// </summary>
        public LogoutAcknowledgeCommand(uint panelId) : base (panelId)
        {
            this.panelId = panelId;
        }
    }
}
