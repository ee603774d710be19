/*
 * Builds the two-byte Aperio command that the server sends to a panel. GetPayloadData packs the
 * command type and the door index into a single TablePacket addressed to PanelId. That packet uses
 * SuccessResponse and FailedResponse, so the command always expects a reply of type 221 and has no
 * failure code.
 */
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    public class AperioCommand : CommandBase, ICommand
    {
        /// <summary>
        /// Each value is cast straight to a byte and sent as the first payload byte, so every
        /// member must stay within 0 to 255.
        /// </summary>
        public enum AperioCommandType : byte
        {
            Reset = 0,
            FirmwareVersion = 1
        }

        private uint panelId;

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
            get { return (PanelPacketType)221; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.AperioCommand; }
        }

        public override uint PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        public AperioCommandType CommandType { get; internal set; }
        public int DoorIndex { get; set; }

        /// <summary>
        /// The id is passed to the base and also kept in the local field that PanelId reads.
        /// </summary>
        public AperioCommand(uint panelId, AperioCommandType commandType, int doorIndex) : base(panelId)
        {
            this.panelId = panelId;
            this.CommandType = commandType;
            this.DoorIndex = doorIndex;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // The payload layout is [command type, door index]. DoorIndex is truncated to its low
            // eight bits, so a door index of 260 is sent as 4.
            byte[] txBuf = new byte[2];
            txBuf[0] = (byte)CommandType;
            txBuf[1] = (byte)DoorIndex;

            TablePacket tx1 = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);// Session
            tx1.InitPayloadBuffer(0, txBuf.Length);
            tx1.SetPayload(txBuf);

            return new List<TablePacket>() { tx1 };
        }
    }
}
