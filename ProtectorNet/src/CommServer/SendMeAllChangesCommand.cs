using System;
using System.Linq;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Send all pending messages
    /// </summary>
    public class SendMeAllChangesCommand : CommandBase, ICommand, IDisposable
    {
        /// <summary>
        /// Device mode
        /// </summary>
        public enum RealtimeChangeModes : byte
        { 
            /// <summary>
            /// Dont send anything
            /// </summary>
            None= 0,
            /// <summary>
            /// Send input statuses
            /// </summary>
            Input_All = 1,
            /// <summary>
            /// Send relay statuses
            /// </summary>
            Relay_All= 2,
            /// <summary>
            /// Send input status for doors
            /// </summary>
            Input_Door = 4,
            /// <summary>
            /// Send relay status for doors
            /// </summary>
            Relay_Door = 8,
            /// <summary>
            /// send doors modes
            /// </summary>
            Door_Mode = 16,
            /// <summary>
            /// send ingress/egress modes
            /// </summary>
            Floor_Mode = 32,
            /// <summary>
            /// Send input modes. Each member is a separate bit up to 64, so any combination still
            /// fits the one mode byte sent.
            /// </summary>
            Input_Mode = 64
        }

        public override bool HasIDByte { get { return true; } }
        /// <summary>
        /// Table command number from command sheet
        /// </summary>
        public override byte CommandIdentifier
        {
            get { return (byte)this.PacketType; }
        }
        /// <summary>
        /// Is this response packet
        /// </summary>
        public override bool IsAcknowledgement { get { return false; } }
        /// <summary>
        /// No response expected
        /// </summary>
        public override bool RequiresReponse { get { return false; } }

        /// <summary>
        /// No answers
        /// </summary>
        public override PanelPacketType? SuccessResponse { get { return null; } }

        /// <summary>
        /// No answers
        /// </summary>
        public override PanelPacketType? FailedResponse { get { return null; } }

        /// <summary>
        /// Get packet type
        /// </summary>
        public override ServerPacketType PacketType { get { return ServerPacketType.SendMeAllChanges; } }

        private uint panelId = 0;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        /// <summary>
        /// Type to request
        /// </summary>
        public RealtimeChangeModes DeviceType { get; set; }
        /// <summary>
        /// Parameter set being send to panel while the data is send.
        /// </summary>
        public Int32 TimoutInMinutes { get; set; }

        /// <summary>
        /// Create send all changes request
        /// </summary>
        /// <param name="panelId">Panel id</param>
        /// <param name="deviceType">Changes to request</param>
        public SendMeAllChangesCommand(uint panelId, RealtimeChangeModes deviceType, Int32 timeoutInMin = 255) : base(panelId)
        {
            // PanelId reads this field, so it is assigned here as well as being passed to the
            // base.
            this.panelId = panelId;
            this.DeviceType = deviceType;
            this.TimoutInMinutes = timeoutInMin;
        }

        /// <summary>
        /// Get payload
        /// </summary>
        /// <returns>List of table packet</returns>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // Only the exact None value stops here; it yields an empty list, so no packet is sent
            // at all. Any combination of modes is nonzero and passes.
            if (this.DeviceType == RealtimeChangeModes.None)//should never occur but serves as a guard.
                return new List<TablePacket>();

            // Payload layout: byte 0 holds the mode bits, byte 1 the timeout in minutes.
            byte[] data = new byte[2];
            data[0] = (byte)DeviceType;
            // Only the low byte is sent: 255, the default, is the largest value that survives; 300
            // goes out as 44 and -1 as 255.
            data[1] = (byte)TimoutInMinutes;

            // Built after the guard, so a None request creates no packet.
            TablePacket packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, packetNumber: 1);
            packet.InitPayloadBuffer(payloadHeaderSize: 0, payloadSize: data.Length);
            packet.SetPayload(data);
            return new List<TablePacket>() { packet };
        }
    }
}
