/*
 * Sends a ForcedLogout packet whose only payload byte is ReconnectTime, with no reply expected.
 * The single-argument constructor leaves ReconnectTime at 0, so the payload is then one zero byte.
 */
using System.Collections.Generic;
using ProtectorNet.Db;
namespace ProtectorNet.CommServer
{
    public class ForcedLogoutCommand : CommandBase
    {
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
            get { return ServerPacketType.ForcedLogout; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        /// <summary>
        /// Sent unchanged as the only payload byte, so its range is 0 to 255.
        /// </summary>
        public byte ReconnectTime { get; set; }

        /// <summary>
        /// ReconnectTime keeps its default of 0 with this constructor.
        /// </summary>
        public ForcedLogoutCommand(uint panelId)
            : base(panelId)
        {
            this.panelId = panelId;
        }

        public ForcedLogoutCommand(uint panelId, byte reconnectTime)
            : base(panelId)
        {
            this.panelId = panelId;
            ReconnectTime = reconnectTime;
        }
        #region Overrides of CommandBase

        /// <summary>
        /// Replaces the base's empty packet with one carrying the ReconnectTime byte. The buffer is
        /// sized to exactly one byte before the payload is set.
        /// </summary>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket tp = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);
            var payLoadData = new byte[] {ReconnectTime};
            tp.InitPayloadBuffer(0, payLoadData.Length);
            tp.SetPayload(payLoadData);
            return new List<TablePacket>() { tp };
        }

        #endregion
    }
}
