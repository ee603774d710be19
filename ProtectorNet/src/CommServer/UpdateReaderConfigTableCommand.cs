/*
 * Sends the reader configuration table to one panel as a table update. The constructor hands the
 * customer, session and packets to UpdateTableCommandBase. Its ToServerCommand later builds one
 * ServerCommand from the overrides here and links each packet to it. Success is the reader config
 * Ack and failure is the Nack.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    public class UpdateReaderConfigTableCommand : UpdateTableCommandBase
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
            get { return PanelPacketType.UpdateFlashReaderCfgTable_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return PanelPacketType.UpdateFlashReaderCfgTable_Nack; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashReaderCfgTable; }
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

        public UpdateReaderConfigTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer,associatedPanel, data)
        {
            // Copies the session's panel id after the base constructor has run; a null session
            // throws a NullReferenceException.
            this.panelId = associatedPanel.PanelId;
        }
    }
}
