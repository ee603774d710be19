/*
 * Sends the user Tz table to one panel through the shared table-command base. The given packets go
 * unchanged into the ServerCommand that ToServerCommand builds, and each packet is linked back to
 * it. The panel replies with the user Tz Ack or Nack listed here.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateUserTzTableCommand : UpdateTableCommandBase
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
            get { return PanelPacketType.UpdateFlashUserTzTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashUserTzTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashUserTzTable; }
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

        public UpdateUserTzTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer,associatedPanel, data)
        {
            // PanelId reads 0 before this line runs; a null session throws here.
            this.panelId = associatedPanel.PanelId;
        }
    }
}
