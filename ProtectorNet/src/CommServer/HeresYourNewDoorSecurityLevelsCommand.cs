/*
 * Builds the command that sends a panel one security level per door, for at most eight doors. Both
 * constructors first fill all eight slots with 16 (0x10). The explicit-list constructor then
 * copies in, in order, only those caller values below 16. GetPayloadData turns the eight slots
 * into an eight-byte payload, one byte per slot, wrapped in a single TablePacket addressed to
 * PanelId.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    public class HeresYourNewDoorSecurityLevelsCommand : CommandBase
    {
        /// <summary>
        /// Sets both the size of the level array and how many caller values are read, so changing
        /// it changes the payload length.
        /// </summary>
        private const int MaxSecurityLevelsPerPacket = 8;

        private uint panelId;
        /// <summary>
        /// This array is always exactly MaxSecurityLevelsPerPacket long. The SecurityLevels getter
        /// hands out this same array, so callers can change slots after construction.
        /// </summary>
        private uint[] securityLevels = new uint[MaxSecurityLevelsPerPacket];

        public override bool HasIDByte { get { return true; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return false; } }
        public override bool RequiresReponse { get { return true; } }
        public override PanelPacketType? SuccessResponse { get { return PanelPacketType.HeresYourNewDoorSecurityLevels_Ack; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.HeresYourNewDoorSecurityLevels; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }

        /// <summary>
        /// Security level per door of the panel, up to MaxSecurityLevelsPerPacket
        /// 0x10 = default for dormant module
        /// </summary>
        public uint[] SecurityLevels { get { return securityLevels; } }

        public HeresYourNewDoorSecurityLevelsCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
            for (var i = 0; i < securityLevels.Length; ++i)
            {
                securityLevels[i] = 16;
            }
        }

        public HeresYourNewDoorSecurityLevelsCommand(uint panelId, params uint[] securityLevels) : base(panelId)
        {
            this.panelId = panelId;
            for (var i = 0; i < SecurityLevels.Length; ++i)
            {
                SecurityLevels[i] = 16;
            }
            // Reads at most eight inputs and ignores any extra ones. A value of 16 or more leaves
            // its slot at 16, so (3, 20, 5) gives 3, 16, 5 followed by five more 16s.
            for (var i = 0; i < (securityLevels.Length < MaxSecurityLevelsPerPacket ? securityLevels.Length : MaxSecurityLevelsPerPacket); ++i)
            {
                if (securityLevels[i] < 16)
                {
                    SecurityLevels[i] = securityLevels[i];
                }
            }
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

            //one byte per door: the low byte of each security level
            var payloadBytes = SecurityLevels
                .Take(MaxSecurityLevelsPerPacket)
                .Select(level => BitConverter.GetBytes(level).First())
                .ToArray();

            packet.InitPayloadBuffer(0, payloadBytes.Length);
            packet.SetPayload(payloadBytes);

            return new List<TablePacket> { packet };
        }
    }
}
