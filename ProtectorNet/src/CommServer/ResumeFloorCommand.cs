/*
 * Builds the request that returns a range of floors to their time-zone schedule. It uses the same
 * packet type and the same success reply (0xD4) as OverrideFloorCommand and also has no failure
 * reply. On the wire the two commands differ only in payload: this one sends kind byte 0 and mode
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ProtectorNet.CommServer
{
    public class ResumeFloorCommand : CommandBase, ICommand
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

        public Int32 StartIndex { get; set; }
        public Int32 NumberOfFloors { get; set; }
        #endregion

        #region Ctor

        /// <summary>
        /// Takes only the floor range, because this request carries no mode or duration.
        /// </summary>
        public ResumeFloorCommand(UInt32 panelId, Int32 startIndex, Int32 numberOfFloors) : base(panelId)
        {
            this.StartIndex = startIndex;
            this.NumberOfFloors = numberOfFloors;
        }


        #endregion

        #region Methods
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // The payload is [0, start floor, floor count, 0, 0, 0]. The last two bytes, where
            // OverrideFloorCommand puts its length, stay zero from array initialisation.
            byte[] txBuf = new byte[6];
            txBuf[0] = 0;
            // StartIndex and NumberOfFloors are truncated to one byte each, so a start of 258 is
            // sent as 2.
            txBuf[1] = (byte)this.StartIndex;
            txBuf[2] = (byte)this.NumberOfFloors;
            txBuf[3] = 0;
            //Skipping length of override 
            TablePacket tx1 = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);// Session
            tx1.InitPayloadBuffer(0, txBuf.Length);
            tx1.SetPayload(txBuf);

            return new List<TablePacket>() { tx1 };
        }
        #endregion
    }
}
