/*
 * Holds two door override commands. OverrideDoorCommandOld sets modes for up to eight doors at
 * once, using a ten-byte payload: a door bitmask, an auto-resume bitmask and one mode byte per
 * door. OverrideODMDoorCommand sets or clears the override on a single door, using three bytes:
 * the override state, the door index and the mode. Each command sends one TablePacket addressed to
 * PanelId.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.CommServer
{
    [Obsolete]
    public class OverrideDoorCommandOld : CommandBase
    {
        /// <summary>
        /// Holds the settings for one door and is keyed by door index in OverrideDetails. It is a
        /// separate type from the struct of the same name in OverrideODMDoorCommand, so values of
        /// one cannot be used as the other.
        /// </summary>
        public struct DoorOverrideDetails
        {
            public bool AutoResumeOnNextTZ { get; set; }
            public DoorTimeZoneMode Mode { get; set; }
        }

        private uint panelId;

        public override bool HasIDByte { get { return true; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.OverrideDoorTzMode; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }
        public override PanelPacketType? SuccessResponse { get { return PanelPacketType.OverrideDoorTzMode_Ack; } }
        public override PanelPacketType? FailedResponse { get { return PanelPacketType.OverrideDoorTzMode_Nack; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return false; } }
        public override bool RequiresReponse { get { return true; } }

        /// <summary>
        /// Keys 0 to 7 select doors; GetPayloadData ignores any other key.
        /// </summary>
        public Dictionary<int, DoorOverrideDetails> OverrideDetails { get; protected set; }

        public OverrideDoorCommandOld(PanelSession panel, Dictionary<int, DoorOverrideDetails> overrideDetails) : base(panel)
        {
            OverrideDetails = overrideDetails;
        }
        
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var payloadBytes = new byte[2 /*bitmasks*/ + 8 /*indexes*/];

            byte doorBitmask = 0;
            byte doorAutoResumeBitmask = 0;

            // Shifts one bit left per door, so door i maps to bit i in both bitmasks.
            byte bitPos = 1;
            // Offset of the first mode byte, just after the two bitmask bytes.
            int unusedIndexStart = 2;

            // Example: entries for doors 0 and 2, with only door 2 auto-resuming, give a door
            // bitmask of 0x05 and an auto-resume mask of 0x04. Their modes go in bytes 2 and 4,
            // and the other six mode bytes get 0x0F.
            for (var i = 0; i < 8; i++)
            {
                if(OverrideDetails.Keys.Contains(i))
                {
                    doorBitmask = (byte)(doorBitmask | bitPos); //update bitmask

                    if (OverrideDetails[i].AutoResumeOnNextTZ)
                    {
                        doorAutoResumeBitmask = (byte)(doorAutoResumeBitmask | bitPos);
                    }

                    payloadBytes[unusedIndexStart + i] = (byte)(int)OverrideDetails[i].Mode;
                }
                else
                {
                    // A door with no entry gets 0x0F in its mode byte, and its bits stay clear in
                    // both masks.
                    payloadBytes[unusedIndexStart + i] = 0xF;
                }

                bitPos <<= 1; //set up next bit position
            }

            payloadBytes[0] = doorBitmask;
            payloadBytes[1] = doorAutoResumeBitmask;

            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

            packet.InitPayloadBuffer(0, payloadBytes.Length);
            packet.SetPayload(payloadBytes);

            return new List<TablePacket> { packet };
        }
    }

    public class OverrideODMDoorCommand : CommandBase
    {
        public struct DoorOverrideDetails
        {
            public bool AutoResumeOnNextTZ { get; set; }
            public DoorTimeZoneMode Mode { get; set; }
        }

        private uint panelId;

        public override bool HasIDByte { get { return false; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.OverrideOneDoorTzMode; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }
        public override PanelPacketType? SuccessResponse { get { return PanelPacketType.OverrideOneDoorTzMode_Ack; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return false; } }
        public override bool RequiresReponse { get { return true; } }

        public int DoorIndex { get; set; }
        public DoorTimeZoneMode Mode { get; set; }
        public bool AutoResumeOnNextTZ { get; set; }
        public bool OverrideEnabled { get; set; }

        public OverrideODMDoorCommand(uint panelId, int index, DoorTimeZoneMode doorMode, bool autoResumeNextTZ) : base(panelId)
        {
            DoorIndex = index;
            Mode = doorMode;
            AutoResumeOnNextTZ = autoResumeNextTZ;
            OverrideEnabled = true;
        }

        /// <summary>
        /// Clears the override on the door, so the first payload byte becomes 0x00, while Lockdown
        /// is still sent as the mode.
        /// </summary>
        public OverrideODMDoorCommand(uint panelId, int index) : base(panelId)
        {
            DoorIndex = index;
            Mode = DoorTimeZoneMode.Lockdown;
            AutoResumeOnNextTZ = false;
            OverrideEnabled = false;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var payloadBytes = new byte[3];

            // Sets the first byte: 0x00 clears the override, 0x01 sets it without auto-resume and
            // 0x02 sets it with auto-resume at the next time zone.
            if(OverrideEnabled)
            {
                if(AutoResumeOnNextTZ)
                {
                    payloadBytes[0] = 0x02;
                }
                else
                {
                    payloadBytes[0] = 0x01;
                }
            }
            else
            {
                payloadBytes[0] = 0x00;
            }

            // Index and mode are each cast to a single byte, so only their low eight bits are
            // sent.
            payloadBytes[1] = (byte)DoorIndex;
            payloadBytes[2] = (byte)Mode;     

            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

            packet.InitPayloadBuffer(0, payloadBytes.Length);
            packet.SetPayload(payloadBytes);

            return new List<TablePacket> { packet };
        }
    }
}
