/*
 * Sends the door Tz table to one panel as a table update. The packets and customer passed in go to
 * UpdateTableCommandBase. Its ToServerCommand turns these overrides into one ServerCommand whose
 * success is the Tz Ack and whose failure is the Tz Nack. Every packet is pointed back at that
 * command.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateDoorTzTableCommand : UpdateTableCommandBase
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
            get { return PanelPacketType.UpdateFlashDoorTzTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashDoorTzTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashDoorTzTable; }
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

        public UpdateDoorTzTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer,associatedPanel, data)
        {
            // PanelId stays 0 until this assignment; a null session throws before it completes.
            this.panelId = associatedPanel.PanelId;
        }
    }
}
