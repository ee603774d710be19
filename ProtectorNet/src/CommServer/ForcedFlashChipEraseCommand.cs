/*
 * Sends a ForcedFlashChipErase packet with an ID byte and the default payload from CommandBase. It
 * expects a reply of panel packet type 0xB5 and defines no failure reply type.
 */
using ProtectorNet.Db;
namespace ProtectorNet.CommServer
{
    public class ForcedFlashChipEraseCommand : CommandBase
    {
        /// <summary>
        /// Backing store for PanelId. The base constructor writes it through the overridden setter
        /// before the body writes it again.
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
            get { return true; }
        }

        /// <summary>
        /// The reply type is cast from a raw byte value rather than named in PanelPacketType.
        /// </summary>
        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0xB5; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }//non
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.ForcedFlashChipErase; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }



        /// <summary>
        /// The session must not be null, because the body reads associatedPanel.PanelId without
        /// checking.
        /// </summary>
        public ForcedFlashChipEraseCommand(PanelSession associatedPanel)
            : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }
    }
}
