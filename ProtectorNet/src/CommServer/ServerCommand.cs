/*
 * Describes a command the server sends to a panel, carried as table packets whose acknowledgements
 * are tracked one by one. ServerCommand keeps the panel, the packet type, the expected success and
 * failure responses and the packets. A caller sends NextPieceToSend, marks its acknowledgement,
 * and repeats until AllPiecesAcknowledged is true. UpdateDoorUserNameTableCommand fixes those
 * settings for the user-name table update and takes its panel id from the session.
 */
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.CommServer
{
    public class ServerCommand
    {
        public UInt32 PanelId { get; set; }
        public UInt32 LastPieceSent { get; set; }
        public UInt32 TotalPieces { get; set; }
        public UInt32 PiecesRemaining { get; set; }
        public ServerPacketType PacketType { get; set; }
        public PanelPacketType? SuccessfullResponse { get; set; }
        public PanelPacketType? FailedResponse { get; set; }
        public IEnumerable<TablePacket> Packets { get; set; }
        public Byte CommandIdentifier
        { get; set; }
        public Boolean IsAcknowledgement { get; set; }
        public Boolean RequiresReponse { get; set; }
        public Boolean RequiresId { get; set; }
        /// <summary>
        /// Packets must be assigned before this or the acknowledgement members below are read,
        /// because the internal constructor leaves it unset.
        /// </summary>
        public int NumberOfPacketsInCommand { get { return Packets.Count(); } }
        
        protected ServerCommand() { }

        internal ServerCommand(UInt32 panelId, ServerPacketType packetType, Boolean requiresId, PanelPacketType? successfullResponse = null, PanelPacketType? failedResponse= null) //for only a single packet command
        {
            this.PanelId = panelId;
            this.PacketType = packetType;
            this.SuccessfullResponse = successfullResponse;
            this.FailedResponse = failedResponse;
            this.RequiresId = requiresId;
        }

        public Boolean AllPiecesAcknowledged
        {
            // An empty packet list counts as fully acknowledged.
            get { return Packets.Where(a => !a.AcknowledgementReceived).Count() == 0;  }
        }

        public TablePacket NextPieceToSend
        {
            get
            {
                // Picks the lowest-numbered unacknowledged packet, so with packets 1, 2 and 3
                // where only 1 is acknowledged it returns 2; it returns null once every packet is
                // acknowledged.
                return Packets.Where(a => !a.AcknowledgementReceived).OrderBy(a => a.PacketNumber).FirstOrDefault();
            }
        }
    }

    public class UpdateDoorUserNameTableCommand : UpdateTableCommandBase, ICommand
    {
        UInt32 panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            // The identifier byte is the numeric value of the fixed packet type.
            get { return (Byte)this.PacketType; }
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
            get { return PanelPacketType.UpdateFlashUserNameTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashUserNameTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashUserNameTable; }
        }

        public override UInt32 PanelId { get { return panelId; } set { panelId = value; } }

        public UInt32 CustomerId { get; protected set; }

        public UpdateDoorUserNameTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data) : base (customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
            // A null customer gives a customer id of 0.
            this.CustomerId = (UInt32)(customer?.Id ?? 0);
        }
    }
}
