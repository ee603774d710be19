/*
 * Describes the server's presence check sent to a panel. The command is addressed with an id byte
 * and expects a reply of packet type 0x1F. It has no failure response, so only that reply
 * completes it, and the panel id is taken from the session when the command is built.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace ProtectorNet.CommServer
{
    public class AreYouStillThereCommand : CommandBase, ICommand
    {
        #region Member Variables

        private UInt32 panelId;

        #endregion

        #region Properties

        public override byte CommandIdentifier
        {
            get
            {
                return (byte)this.PacketType;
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
            get { return (PanelPacketType)0x1F; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.IsPanelThere; }
        }

        public override uint PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        public override bool HasIDByte
        {
            get { return true; }
        }

        #endregion

        #region Ctor
        /// <summary>
        /// PanelId is copied once here, so this command does not see a later change to the
        /// session's PanelId unless PanelId is set again.
        /// </summary>
        public AreYouStillThereCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
        }
        #endregion
    }
}
