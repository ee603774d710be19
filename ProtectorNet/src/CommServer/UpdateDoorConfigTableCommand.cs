/*
 * Sends the door configuration table to one panel as a table update. UpdateTableCommandBase keeps
 * the customer and the packets. Its ToServerCommand builds one ServerCommand from the overrides
 * here and points every packet back at that command. A door config Ack counts as success and a
 * Nack as failure.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateDoorConfigTableCommand : UpdateTableCommandBase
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
            get { return PanelPacketType.UpdateFlashDoorCfgTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashDoorCfgTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashDoorCfgTable; }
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

        public UpdateDoorConfigTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer,associatedPanel, data)
        {
            // Until this line runs, PanelId reads 0, even while the base constructor is running. A
            // null session throws here.
            this.panelId = associatedPanel.PanelId;
        }
    }
}
