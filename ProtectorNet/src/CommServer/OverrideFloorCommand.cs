/*
 * Builds the six-byte payload that overrides a range of floors to a time-zone mode on a panel.
 * GetPayloadData chooses the override kind from LengthOfOverride and AutoResumeOnNextTZ. It then
 * writes the start floor, floor count, mode and a two-byte length into a single TablePacket. That
 * packet's success reply is 0xD4, and it has no failure reply.
 */
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;

namespace ProtectorNet.CommServer
{
    public class OverrideFloorCommand : CommandBase, ICommand
    {
        #region Member Variables

        private UInt32 panelId;

        #endregion

        #region Inner Class
        public struct FloorOverrideDetails
        {
            public int RelayIndex { get; set; }
            public Boolean AutoResumeOnNextTZ { get; set; }
            public FloorTimeZoneMode Mode { get; set; }
            public int LengthOfOverride { get; set; }
        }
        #endregion

        #region Properties

        public override bool HasIDByte
        {
            get { return true; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.OverrideFloorTzMode; }
        }

        public override UInt32 PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }
        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0xD4; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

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
        public int StartIndex { get; set; }
        public int NumberOfFloors { get; set; }
        public Boolean AutoResumeOnNextTZ { get; set; }
        public FloorTimeZoneMode Mode { get; set; }
        public int LengthOfOverride { get; set; }

        #endregion

        #region Ctor

        /// <summary>
        /// With the default arguments, GetPayloadData sends kind 1 and a zero length.
        /// </summary>
        public OverrideFloorCommand(UInt32 panelId, Int32 startIndex, Int32 numberOfFloors, FloorTimeZoneMode mode, Boolean autoResumeOnNextTZ = false, int lengthOfOverride = 0) : base(panelId)
        {
            this.StartIndex = startIndex;
            this.NumberOfFloors = numberOfFloors;
            this.Mode = mode;
            this.AutoResumeOnNextTZ = autoResumeOnNextTZ;
            this.LengthOfOverride = lengthOfOverride;
        }
        #endregion

        #region Methods
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            byte[] txBuf = new byte[6];
            byte[] lenBuf;
            // A LengthOfOverride above zero takes precedence over AutoResumeOnNextTZ, so a timed
            // override with AutoResumeOnNextTZ set is still sent as kind 3.
            if (LengthOfOverride > 0)
                txBuf[0] = 0x03;       //Override the floor for a length of time
            else if(this.AutoResumeOnNextTZ == true)
                txBuf[0] = 0x02;   //Override the floor until the next TimeZone change
            else
                txBuf[0] = 0x01;       //Override the floor until next AA Command

            // StartIndex, NumberOfFloors and Mode are each truncated to a single byte.
            txBuf[1] = (byte)StartIndex;
            txBuf[2] = (byte)NumberOfFloors;
            txBuf[3] = (byte)Mode;
            // Only the first two bytes from BitConverter go into bytes 4 and 5. On a little-endian
            // machine these are the low 16 bits, so 300 (0x012C) is sent as 0x2C, 0x01, and values
            // above 65535 lose their upper bits. For example, StartIndex 3, NumberOfFloors 2 and
            // length 300 give [0x03, 0x03, 0x02, mode, 0x2C, 0x01].
            lenBuf = BitConverter.GetBytes((uint)LengthOfOverride);
            for (int aIdx = 0; ((aIdx < (lenBuf.Length > 2 ? 2 : lenBuf.Length))); aIdx++)
            {
                txBuf[aIdx + 4] = lenBuf[aIdx];
            }

            TablePacket tx1 = new TablePacket(PanelId, PacketType, this.SuccessResponse, FailedResponse, 1);// Session
            tx1.InitPayloadBuffer(0, txBuf.Length);
            tx1.SetPayload(txBuf);

            return new List<TablePacket>() { tx1 };
        }
        #endregion
    }
}
