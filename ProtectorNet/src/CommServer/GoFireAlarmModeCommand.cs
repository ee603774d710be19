/*
 * Defines the server command that puts a panel into fire alarm mode. It overrides CommandBase to
 * mark the command as a request that needs a reply and to expect Go_Fire_Alarm_Mode_Ack back.
 */
using log4net;

namespace ProtectorNet.CommServer
{
    public class GoFireAlarmModeCommand : CommandBase
    {
        private uint panelId ;

        public override bool HasIDByte
        {
            get{return true;}
        }

        public override byte CommandIdentifier
        {
            // Narrowed from the PacketType enum value, so the identifier and the packet type
            // cannot disagree.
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
            get { return PanelPacketType.Go_Fire_Alarm_Mode_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            // No distinct failure packet is expected.
            get { return null; }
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

        public GoFireAlarmModeCommand(PanelSession associatedPanel)
            : base(associatedPanel)
        {
            // Snapshot of the session's id at construction; the parameterless constructor leaves
            // it zero until PanelId is set.
            panelId = associatedPanel.PanelId;
        }
        //For unit testing, serialization doesn't require a valid panel session.
        public GoFireAlarmModeCommand()
            : base(null)
        {

        }
    }
}
