/*
 * Sends the door OTRTz table to one panel through the shared table-command base. ToServerCommand
 * builds a ServerCommand from this class's packet type and its Otz Ack/Nack pair, attaches the
 * given packets and sets their command link. The panel id is copied from the session after the
 * base constructor has run.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateDoorOTRTzTableCommand : UpdateTableCommandBase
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
            get { return PanelPacketType.UpdateFlashDoorOtzTable_Ack; }
        }

        /// <summary>
        /// Because a Nack is named here, ToServerCommand passes both outcomes to the ServerCommand
        /// it builds.
        /// </summary>
        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashDoorOtzTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashDoorOtzTable; }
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

        public UpdateDoorOTRTzTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer,associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }
    }
}
