/*
 * Asks one panel for its id and expects only the WhatsYourID Ack back, with no failure packet. The
 * class is marked obsolete. It can be built from a session, which supplies the panel id, or with
 * no arguments, which leaves the id at 0 until PanelId is set.
 */
using System;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// The attribute has no message and no error flag, so each use compiles with a warning only.
    /// </summary>
    [Obsolete]
    public class WhatsYourIDCommand : CommandBase
    {
        public override bool HasIDByte { get { return true; } }

        public override byte CommandIdentifier
        {
            get { return (byte)this.PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return PanelPacketType.WhatsYourID_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.WhatsYourID; }
        }

        private uint panelId;
        public override uint PanelId
        {
            get
            {
                return panelId;
            }
            set
            {
                this.panelId = value;
            }
        }

        public WhatsYourIDCommand(PanelSession associatedPanel)
            : base(associatedPanel)
        {
            // Reads the id from the given session; a null session throws a NullReferenceException
            // here.
            this.panelId = associatedPanel.PanelId;
        }

        public WhatsYourIDCommand()
            : base(null)
        {
        }
    }
}
