/*
 * Sends the door Hg table to one panel through the shared table-command base. The base stores the
 * packets and the customer. ToServerCommand then reads this class's packet type, id-byte flag and
 * the Ack/Nack pair into one ServerCommand and links each packet to it. The panel id is taken from
 * the session when the command is built.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateDoorHgTableCommand : UpdateTableCommandBase
    {
        public override bool HasIDByte { get { return true; } }

        public override byte CommandIdentifier
        {
            // The packet type's value is narrowed to a byte. In the default unchecked context, a
            // value above 255 keeps only its low eight bits.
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
            get { return PanelPacketType.UpdateFlashDoorHgTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashDoorHgTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashDoorHgTable; }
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

        public UpdateDoorHgTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            // Copies the session's panel id into the local field; a null session throws a
            // NullReferenceException here.
            this.panelId = associatedPanel.PanelId;
        }
    }
}
