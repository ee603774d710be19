using System;

namespace ProtectorNet.Announcer
{
    /// <summary>
    /// Base class for message protocol that the Announce class sends and the UDP Listener will receive and interpret
    /// </summary>
    public abstract class AnnouncePacket
    {
        /// <summary>
        /// Every packet starts with this marker byte so a listener can reject foreign datagrams.
        /// </summary>
        const byte HeaderByte = 0x5a;
        /// <summary>
        /// Shared by all packets and never incremented in this class, so every packet carries the
        /// same transaction id unless a subclass changes it.
        /// </summary>
        static byte nextTransactionId = 0;

        /// <summary>
        /// Header size: 1 marker, 1 transaction id, 1 flags, 1 sender type, 1 receiver type, 4
        /// sender id, 4 receiver id, 1 command, 1 data length = 15.
        /// </summary>
        int totalPacketLength = 15;// fixed byte count for all the variables except actual transmitted data

        /// <summary>
        /// TransactionId has to be the 2nd byte in the Packet work after the header byte.
        /// In order to receive reply to particular UDP request, there has to be a way to differentiate the 
        /// transaction ID from other incoming stream.
        /// </summary>
        public byte TransactionId
        {
            get { return nextTransactionId; }
        }

        public virtual AnnouncePacketFlags Flags { get; protected set; }
        public virtual AnnouncerType SenderType { get; protected set; }
        public virtual AnnouncerType ReceiverType { get; protected set; }
        public virtual uint SenderId { get; protected set; }
        public virtual uint ReceivedId { get; protected set; }
        public virtual AnnounceCommand CommandType { get; protected set; }
        public virtual byte[] Data { get; protected set; }
        /// <summary>
        /// Length is sent as a single byte, so data longer than 255 bytes would be misreported.
        /// Data must be set or this throws.
        /// </summary>
        public virtual byte DataLength { get { return (byte)Data.Length; } }

        public AnnouncePacket(AnnouncerType senderType, AnnouncerType receiverType, AnnounceCommand commandType, byte[] data)
        {
            SenderType = senderType;
            ReceiverType = receiverType;
            CommandType = commandType;
            Data = data;
        }

        public AnnouncePacket()
        {
        }

        /// <summary>
        /// Outputs the packet to a byte array that can be sent on the network
        /// </summary>
        /// <returns></returns>
        public virtual byte[] GetPacketData()
        {
            // For an IPv4 address (4 data bytes) the packet is 15 + 4 = 19 bytes.
            byte[] packetBytes = new byte[totalPacketLength + Data.Length];

            packetBytes[0] = HeaderByte;
            packetBytes[1] = TransactionId;
            packetBytes[2] = (byte)Flags;
            packetBytes[3] = (byte)SenderType;
            packetBytes[4] = (byte)ReceiverType;
            // Ids are written little-endian, lowest byte first; for 0x01020304 the bytes are 04 03
            // 02 01.
            packetBytes[5] = (byte)SenderId;
            packetBytes[6] = (byte)(SenderId >> 8);
            packetBytes[7] = (byte)(SenderId >> 16);
            packetBytes[8] = (byte)(SenderId >> 24);
            packetBytes[9] = (byte)ReceivedId;
            packetBytes[10] = (byte)(ReceivedId >> 8);
            packetBytes[11] = (byte)(ReceivedId >> 16);
            packetBytes[12] = (byte)(ReceivedId >> 24);
            packetBytes[13] = (byte)CommandType;
            packetBytes[14] = DataLength;
            // Data starts right after the 15-byte header.
            for (int i = 0; i < DataLength; i++)
            {
                packetBytes[15 + i] = Data[i];
            }
            return packetBytes;
        }
    }
}
