/*
 * Describes the request that writes the elevator user table to a panel's flash, using packet type
 * UpdateFlashUserTable. The panel answers 0x50 on success or 0x51 on failure, the same codes that
 * UpdateElevatorUserFloorTableCommand uses. The supplied table packets, customer and session go to
 * UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using System;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    public class UpdateElevatorUserTableCommand : UpdateTableCommandBase, ICommand
    {
        #region Member Variables

        private UInt32 panelId;

        #endregion

        #region Properties

        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get
            {
                return (byte)PacketType;
            }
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
            get { return (PanelPacketType)0x50; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return (PanelPacketType)0x51; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashUserTable; }
        }

        public override UInt32 PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// PanelId is taken from associatedPanel at construction, so the session needs its panel id
        /// before this command is built.
        /// </summary>
        public UpdateElevatorUserTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }

        #endregion
    }
}
