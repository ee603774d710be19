/*
 * Describes the server's acknowledgement of a panel's null packet: an acknowledgement that expects
 * no reply, with no response types and no payload override of its own.
 */
namespace ProtectorNet.CommServer
{
    public class NullAcknowledgeCommand : CommandBase
    {
        private uint panelId;

        public override bool HasIDByte { get { return false; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return true; } }
        public override bool RequiresReponse { get { return false; } }
        public override PanelPacketType? SuccessResponse { get { return null; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.Null_Ack; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }

        /// <summary>
        /// Copies the session's PanelId at construction, so later changes to the session's ID do
        /// not reach this command.
        /// </summary>
        public NullAcknowledgeCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }
    }
}
