/*
 * Sends the user table to one panel through the shared table-command base. It works like the other
 * table updates: packets and customer go to the base, and ToServerCommand builds a ServerCommand
 * expecting the user table Ack or Nack. This command also records the customer's id as a plain
 * number alongside the Customer object that the base keeps.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateDoorUserTableCommand : UpdateTableCommandBase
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
            get { return PanelPacketType.UpdateFlashUserTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashUserTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashUserTable; }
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

        /// <summary>
        /// Set only in the constructor or by subclasses, because the setter is protected.
        /// </summary>
        public uint CustomerId { get; protected set; }

        public UpdateDoorUserTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer,associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
            // A null customer gives CustomerId 0 instead of throwing. The line above still needs a
            // non-null session.
            this.CustomerId = (uint)(customer?.Id ?? 0);
        }


    }
}
