/*
 * Describes the server's acknowledgement to a panel's presence check. It carries only its packet
 * type and the panel id and reports itself as an acknowledgement. It expects no reply, so it sets
 * neither a success nor a failure response code, and it defines no payload of its own.
 */
using System;
using System.Linq.Expressions;

namespace ProtectorNet.CommServer
{
    public class AreYouStillThereAcknowledgeCommand : CommandBase, ICommand
    {
        #region Member Variables

        private UInt32 panelId;

        #endregion

        #region Properties

        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get
            {
                return (byte)PacketType;
            }
        }

        /// <summary>
        /// True here, whereas the presence check this command answers reports false and requires a
        /// reply.
        /// </summary>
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
            get { return null; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.IsServerThere_Ack; }
        }

        public override UInt32 PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// The id is stored both in the base and in the local field that PanelId reads.
        /// </summary>
        public AreYouStillThereAcknowledgeCommand(UInt32 panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        #endregion
    }
}
