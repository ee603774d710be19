/*
 * Describes the request that asks a panel for its user table. It expects a reply, with
 * SendMeUserTable_Ack as the success response and no failure response type.
 */
namespace ProtectorNet.CommServer
{
    public class SendMeUserTableCommand : CommandBase
    {
        private uint panelId;

        public override bool HasIDByte { get { return true; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return false; } }
        public override bool RequiresReponse { get { return true; } }
        public override PanelPacketType? SuccessResponse { get { return PanelPacketType.SendMeUserTable_Ack; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.SendMeUserTable; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }

        /// <summary>
        /// Copies the session's PanelId at construction, so later changes to the session's ID do
        /// not reach this command; the PanelId setter can still change it.
        /// </summary>
        public SendMeUserTableCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }
    }
}
