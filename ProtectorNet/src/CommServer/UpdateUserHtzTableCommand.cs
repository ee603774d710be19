/*
 * Sends the user Htz table to one panel as a table update. The packets and customer go to
 * UpdateTableCommandBase. Its ToServerCommand builds a ServerCommand whose success is the user Htz
 * Ack and whose failure is the Nack, and points every packet back at that command.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateUserHtzTableCommand : UpdateTableCommandBase
    {
        public override bool HasIDByte { get { return true; } }

        public override byte CommandIdentifier
        {
            // The identifier is the packet type's enum value cast to a byte, so it changes
            // whenever PacketType changes.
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
            get { return PanelPacketType.UpdateFlashUserHtzTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashUserHtzTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashUserHtzTable; }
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

        public UpdateUserHtzTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer,associatedPanel, data)
        {
            // Fills the local panel id from the session after the base constructor has run; a null
            // session throws.
            this.panelId = associatedPanel.PanelId;
        }
    }
}
