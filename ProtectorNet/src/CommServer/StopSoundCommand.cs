using System.Collections.Generic;
using System.Linq;
using ProtectorNet.StartupHelpers;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Sends a command to the panel to stop a sound
    /// </summary>
    public class StopSoundCommand : CommandBase
    {
        /// <summary>
        /// Gets the Command identifer.
        /// </summary>
        public override byte CommandIdentifier
        {
            get
            {
                return (byte)this.PacketType;
            }
        }

        /// <summary>
        /// This is a command
        /// </summary>
        public override bool IsAcknowledgement
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true to indicate that this command should not be considered complete until
        /// a response from the panel and having the appropriate success or failure payload
        /// causeSessionResult to return
        /// </summary>
        public override bool RequiresReponse
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Success response is SERIAL_PANEL_PACKET_TYPE_GENERAL_COMMAND_RESPONSE if the command has no errors
        /// </summary>
        public override PanelPacketType? SuccessResponse
        {
            get
            {
                return PanelPacketType.GeneralCommand_Ack;
            }
        }

        /// <summary>
        /// Failed response is null for we can't return one because of lack of CommandType (that vary)
        /// </summary>
        public override PanelPacketType? FailedResponse
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// This is a general command
        /// </summary>
        public override ServerPacketType PacketType
        {
            get
            {
                return ServerPacketType.GeneralCommand;
            }
        }
        /// <summary>
        /// Gets the sound to be stopped on the panel
        /// </summary>
        public PanelSounds SoundToStop
        {
            get;
            set;
        }

        private uint panelId;
        /// <summary>
        /// Panel ID
        /// </summary>
        public override uint PanelId
        {
            get
            {
                return this.panelId;
            }
            set
            {
                this.panelId = value;
            }
        }

        /// <summary>
        /// All commands have ID byte
        /// </summary>
        public override bool HasIDByte
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// This class Constructor. Stops the Doorbell_Sound0 by default
        /// </summary>
        /// <param name="panelId">Panel where processing will occur</param>
        public StopSoundCommand(uint panelId)
            : base(panelId)
        {
            this.SoundToStop = PanelSounds.Doorbell_Sound0;
        }

        /// <summary>
        /// This class Constructor
        /// </summary>
        /// <param name="panelId">Panel where processing will occur</param>
        /// <param name="sound">Sound to be stopped</param>
        public StopSoundCommand(uint panelId, PanelSounds sound)
            : base(panelId)
        {
            this.SoundToStop = sound;
        }

        #region Methods

        /// <summary>
        /// Rerieves the Command Payload
        /// </summary>
        /// <param name="session">Panel session</param>
        /// <returns>Collection of TablePackets</returns>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {

            // The result is exactly one packet. Completion is judged only by the general command
            // response, because FailedResponse is null.
            TablePacket panelRequest = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
            byte[] commandBuffer = new byte[8];

            commandBuffer[0] = 1; //Sound stop type is always 1
            commandBuffer[1] = 0; //UNUSED
            commandBuffer[2] = 0; //UNUSED
            // The sound goes in byte 3 and is truncated to one byte.
            commandBuffer[3] = (byte)this.SoundToStop;
            // The value is cast to byte before the shift, so this byte is always 0.
            commandBuffer[4] = (byte)((byte)this.SoundToStop >> 8);
            commandBuffer[5] = 0; //Stop listed panel if any
            commandBuffer[6] = 0;
            commandBuffer[7] = 0;

            panelRequest.InitPayloadBuffer(0, (ushort)commandBuffer.Length);
            panelRequest.SetPayload(commandBuffer);

            return new TablePacket[] { panelRequest };
        }
        #endregion
    }
}
