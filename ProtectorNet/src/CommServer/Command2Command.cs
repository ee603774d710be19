/*
 * Describes a request for the panel's display status that expects a reply of packet type 0xE0 and
 * defines no failure response. Unlike the other commands beside it, it reports HasIDByte as false.
 * The panel id is copied from the session when the command is built.
 */
using System;

namespace ProtectorNet.CommServer
{
    public class Command2Command : CommandBase, ICommand
    {
        #region Member Variables

        private UInt32 panelId;

        #endregion

        #region Properties

        public override bool HasIDByte
        {
            get { return false; }
        }

        public override byte CommandIdentifier
        {
            get
            {
                return (byte)PacketType;
            }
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
            get { return (PanelPacketType)0xE0; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.SendMeDisplayStatus; }
        }

        public override uint PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// The session's PanelId is read only here. Setting PanelId afterwards replaces it for this
        /// command alone.
        /// </summary>
        public Command2Command(PanelSession associatedPanel) : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
        }

        #endregion
    }
}
