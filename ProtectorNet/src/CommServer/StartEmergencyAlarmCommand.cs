/*
 * Sends a Go_Fire_Alarm_Mode packet whose only payload byte is ActionCode. It expects reply type
 * 0x21 and defines no failure reply type.
 */
using System.Collections.Generic;
using ProtectorNet.Db;
namespace ProtectorNet.CommServer
{
    public class StartEmergencyAlarmCommand : CommandBase
    {
        /// <summary>
        /// Backing store for PanelId. It stays 0 when the parameterless constructor is used, until
        /// a caller sets PanelId.
        /// </summary>
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }
        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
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
            get { return (PanelPacketType)0x21; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }//non
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.Go_Fire_Alarm_Mode; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        /// <summary>
        /// Becomes the single payload byte in GetPayloadData.
        /// </summary>
        public InputActionCodeOld ActionCode
        {
            get;
            set;
        }

        public StartEmergencyAlarmCommand(uint panelId,InputActionCodeOld actionCode)
            : base(panelId)
        {
            this.panelId = panelId;
            ActionCode = actionCode;
        }

        /// <summary>
        /// Passes a null session, so the base constructor leaves PanelId alone. ActionCode keeps
        /// its default value until a caller sets it.
        /// </summary>
        public StartEmergencyAlarmCommand()
            : base((IPanelSession)null)
        {
            
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket tp = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);
            // The cast keeps only the low byte of ActionCode's numeric value.
            var payLoadData = new byte[] { (byte)ActionCode };
            // The buffer is sized to exactly one byte before the payload is set.
            tp.InitPayloadBuffer(0, payLoadData.Length);
            tp.SetPayload(payLoadData);
            return new List<TablePacket>() { tp };
        }
    }
}
