/*
 * Sends the IO configuration table to one panel as a table update. UpdateTableCommandBase stores
 * the packets and customer. Its ToServerCommand copies this class's packet type, id-byte flag and
 * IO config Ack/Nack into a new ServerCommand and sets that command on every packet. The panel id
 * comes from the session.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateIOConfigTableCommand : UpdateTableCommandBase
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
            get { return PanelPacketType.UpdateFlashIOCfgTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashIOCfgTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashIOCfgTable; }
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

        public UpdateIOConfigTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer,associatedPanel, data)
        {
            // Runs after the base constructor, so PanelId reads 0 until this line; a null session
            // throws here.
            this.panelId = associatedPanel.PanelId;
        }

    }
}
