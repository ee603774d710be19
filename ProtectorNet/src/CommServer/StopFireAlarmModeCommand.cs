/*
 * Defines the server command that takes a panel out of fire alarm mode. It overrides CommandBase
 * to mark the command as a request that needs a reply and to expect Stop_Fire_Alarm_Mode_Ack back.
 */
using log4net;

namespace ProtectorNet.CommServer
{
    public class StopFireAlarmModeCommand : CommandBase
    {
        private uint panelId ;

        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            // Derived from PacketType by a byte cast, so changing the packet type also changes the
            // identifier.
            get { return (byte) PacketType; }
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
            get { return PanelPacketType.Stop_Fire_Alarm_Mode_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            // Null means no separate failure reply packet is named.
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.Stop_Fire_Alarm_Mode; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        public StopFireAlarmModeCommand(PanelSession associatedPanel)
            : base(associatedPanel)
        {
            // Copied when the command is built; the test constructor passes a null session and
            // leaves this zero.
            panelId = associatedPanel.PanelId;
        }
        //For unit testing, serialization doesn't require a valid panel session.
        public StopFireAlarmModeCommand()
            : base(null)
        {

        }
    }
}
