/*
 * Sends the user Hg table to one panel through the shared table-command base. ToServerCommand uses
 * this class's packet type and its user Hg Ack/Nack pair to build a ServerCommand, attaches the
 * given packets and sets their command link. The panel id is copied from the session at
 * construction.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateUserHgTableCommand : UpdateTableCommandBase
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
            get { return PanelPacketType.UpdateFlashUserHgTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashUserHgTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashUserHgTable; }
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

        public UpdateUserHgTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer,associatedPanel, data)
        {
            // Until this assignment PanelId reads 0; a null session throws here.
            this.panelId = associatedPanel.PanelId;
        }
    }
}
