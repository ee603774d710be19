using System.Linq;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// This is to inform the panel that we tried to send it a fire alarm, but we didn't receive an Ack
    /// so we assume that we are disconnected from the panel, and we'll tell it to leave emergency mode.
    /// </summary>
    public class StopEmergencyAlarmModeCommand : CommandBase
    {
        /// <summary>
        /// The panel only acts on this command if it gets a reply to an alarm it was sent, so this
        /// exists for when that reply never arrives. The command carries an ID byte like every
        /// command here.
        /// </summary>
        public override bool HasIDByte { get { return true; } }

        /// <summary>
        /// The wire identifier is the packet type cast to a byte, so renumbering ServerPacketType
        /// changes what the panel receives.
        /// </summary>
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

        /// <summary>
        /// Success is only seen when the panel answers with AlarmOffIdentifier. No reply counts as
        /// a failure, because FailedResponse is null.
        /// </summary>
        public override PanelPacketType? SuccessResponse
        {
            // Should be receive the AlarmOffIdentifier message if sucessful
            get { return PanelPacketType.Stop_Fire_Alarm_Mode_Ack; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.Stop_Fire_Alarm_Mode; }
        }

        /// <summary>
        /// This class keeps its own panel id field, so the value given to the base constructor is
        /// stored again here.
        /// </summary>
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

        public StopEmergencyAlarmModeCommand(uint panelId)
            : base(panelId)
        {
            this.panelId = panelId;
        }

        /// <summary>
        /// With this constructor the panel id stays 0 until PanelId is set.
        /// </summary>
        public StopEmergencyAlarmModeCommand()
            : base(null)
        {
        }
    }
}
