/*
 * Sends an Error_Ack packet with an ID byte and the default payload from CommandBase. No reply is
 * expected, so both SuccessResponse and FailedResponse are null.
 */
using ProtectorNet.Db;
namespace ProtectorNet.CommServer
{
    public class ErrorAcknowledgeCommand : CommandBase
    {
        /// <summary>
        /// Backing store for PanelId. The base constructor writes it through the overridden setter,
        /// then the constructor body writes it again.
        /// </summary>
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }
        public override byte CommandIdentifier
        {
            // The identifier byte is the numeric value of the packet type.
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
            get { return ServerPacketType.Error_Ack; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }



        /// <summary>
        /// The session must not be null. The body reads associatedPanel.PanelId directly, while the
        /// base constructor checks for null.
        /// </summary>
        public ErrorAcknowledgeCommand(PanelSession associatedPanel): base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }
    }
}
