/*
 * Sends the door Htz table to one panel as a table update. The data packets given to the
 * constructor go unchanged into the ServerCommand that the base's ToServerCommand builds, and each
 * packet is linked back to that command. The panel answers with either the Htz Ack or the Htz Nack
 * listed here.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateDoorHtzTableCommand : UpdateTableCommandBase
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
            get { return PanelPacketType.UpdateFlashDoorHtzTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashDoorHtzTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashDoorHtzTable; }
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
                // ToServerCommand reads PanelId when it is called, not when the command is built.
                // A later set here therefore changes the panel id written into the ServerCommand.
                this.panelId = value;
            }
        }

        public UpdateDoorHtzTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }
    }
}
