/*
 * Builds a three-byte packet that either overrides one door's time-zone mode or clears that
 * override. OverrideSingleDoorCommand_Ack counts as success. The four-argument constructor turns
 * the override on with a chosen mode and resume rule. The two-argument constructor turns it off.
 * GetPayloadData reads OverrideEnabled, AutoResumeOnNextTZ, DoorIndex and Mode at send time, so
 * changes made through the setters before sending are included.
 */
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    public class OverrideSingleDoorCommand : CommandBase
    {
        private uint panelId;
        public override bool HasIDByte { get { return false; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.OverrideOneDoorTzMode; } }

        public override uint PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType?)PanelPacketType.OverrideOneDoorTzMode_Ack; }
        }
        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override byte CommandIdentifier
        {
            // This yields the same value as PacketType, but reads the enum directly rather than
            // going through the property.
            get { return (byte)ServerPacketType.OverrideOneDoorTzMode; }
        }
        public override bool IsAcknowledgement
        {
            get { return false; }
        }
        public override bool RequiresReponse
        {
            get { return true; }
        }
        public int DoorIndex { get; set; }
        public DoorTimeZoneMode Mode { get; set; }
        public bool AutoResumeOnNextTZ { get; set; }
        /// <summary>
        /// When this is false, byte 0 is 0 and AutoResumeOnNextTZ is ignored.
        /// </summary>
        public bool OverrideEnabled { get; set; }

        public OverrideSingleDoorCommand(uint panelId, int index, DoorTimeZoneMode doorMode, bool autoResumeNextTZ)
            : base(panelId)
        {
            this.DoorIndex = index;
            this.Mode = doorMode;
            this.AutoResumeOnNextTZ = autoResumeNextTZ;
            this.OverrideEnabled = true;
        }

        public OverrideSingleDoorCommand(uint panelId, int index)
            : base(panelId)
        {
            this.DoorIndex = index;
            // Disabling still writes a mode into byte 2, so Lockdown is what goes out in that
            // byte.
            this.Mode = DoorTimeZoneMode.Lockdown;
            this.AutoResumeOnNextTZ = false;
            this.OverrideEnabled = false;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var payload = new byte[3];
            // Byte 0 encodes three cases: 0 clears the override, 1 holds it, and 2 resumes at the
            // next time zone.
            if (!OverrideEnabled) //Disable Override
                payload[0] = 0x00;
            else
            {
                if (this.AutoResumeOnNextTZ) payload[0] = 0x02;
                else payload[0] = 0x01; //Forever
            }
            // The unchecked cast keeps only the low byte, so DoorIndex 300 is sent as 44.
            payload[1] = (byte)this.DoorIndex;
            // Byte 2 is the raw enum value and keeps only its low byte.
            payload[2] = (byte)this.Mode;

            var rtn = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1u);
            rtn.InitPayloadBuffer(0, payload.Length);
            rtn.SetPayload(payload);
            return new List<TablePacket>() { rtn };
        }

        /// <summary>
        /// Pairs the resume rule with a mode; GetPayloadData does not read it.
        /// </summary>
        public struct DoorOverrideDetails
        {
            public bool AutoResumeOnNextTZ { get; set; }
            public DoorTimeZoneMode Mode { get; set; }
        }
    }
}
