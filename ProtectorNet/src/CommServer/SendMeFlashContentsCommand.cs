/*
 * Describes the request that asks a panel for its flash contents. It expects a reply and names
 * both a success response (SendMeFlashContents_Ack) and a failure response
 * (SendMeFlashContents_Nack).
 */
namespace ProtectorNet.CommServer
{
    public class SendMeFlashContentsCommand : CommandBase
    {
        private uint panelId;

        public override bool HasIDByte { get { return true; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return false; } }
        public override bool RequiresReponse { get { return true; } }
        public override PanelPacketType? SuccessResponse { get { return PanelPacketType.SendMeFlashContents_Ack; } }
        public override PanelPacketType? FailedResponse { get { return PanelPacketType.SendMeFlashContents_Nack; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.SendMeFlashContents; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }

        /// <summary>
        /// Copies the session's PanelId at construction, so later changes to the session's ID do
        /// not reach this command; the PanelId setter can still change it.
        /// </summary>
        public SendMeFlashContentsCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }
    }
}
