/*
 * Reads one panel packet from a receive buffer: it parses the fixed 8-byte header, checks that the
 * whole body has arrived, and then takes content in one of three layouts. Old-format sessions take
 * the body as content; new-format sessions first read a packet id byte; and encrypted new-format
 * packets are decrypted with the session's key, after which the decrypted packet type replaces the
 * one in the header. The caller uses the consumed byte count to advance through the buffer and the
 * return value to learn whether bytes remain.
 */
using System.IO;
using ProtectorNet.ByteTools;
using System.Linq;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// The Panel Header that are the first 8 bytes of any panel packet
    /// </summary>
    public class PanelHeader : IPanelHeader
    {
        public PanelPacketType PacketType { get; set; }
        public uint PanelId { get; set; }
        public byte HeaderByte { get; set; }

        /// <summary>
        /// The REST of the packet bytes
        /// This doesn't Include the Panel ID.
        /// </summary>
        public byte[] Content { get; set; }

        #region New Format Fields

        /// <summary>
        /// Determins whether the panel packet is encrypted or not
        /// NOTE: only valid after the FromBytesNewFormat has been called
        /// </summary>
        public bool IsEncrypted { get; set; }

        /// <summary>
        /// The Packet ID that correlates responses to request.
        /// This may be null with really old panel code or from panels that do not support correlation
        /// </summary>
        public byte? PacketId { get; set; }

        #endregion New Format Fields

        /// <summary>
        /// Prevent people from constructing this object thus allow only static methods to Construct it
        /// </summary>
        private PanelHeader()
        {

        }

        /// <summary>
        /// Converts a byte array of Panel data into a Panel Header.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="bytesRemaining"></param>
        /// <param name="header"></param>
        /// <param name="bytesProcessed"></param>
        /// <returns>False if we don't have enough data for decoding the header.  If true then we can read the header but anything remaining can't process a packet</returns>
        public static bool FromBytes(PanelSession session, byte[] data, int offset, int bytesRemaining, out PanelHeader header, out int bytesProcessed)
        {
            // Too little data for a header is not an error: it returns false with a null header
            // and 0 consumed, so the caller keeps the bytes and waits for more.
            if (bytesRemaining < 8 || data == null)
            {
                bytesProcessed = 0;
                header = null;
                return false;
            }

            var returnValue = new PanelHeader();
            int length = 0;

            // The stream is limited to the unconsumed part of the buffer, so reads start at offset
            // and cannot go past offset plus bytesRemaining.
            using (var ms = new MemoryStream(data, offset, bytesRemaining))
            using (var parser = new ByteParser(ms, true))
            {
                returnValue.HeaderByte = parser.ReadByte();
                // The four reads here make up the 8-byte header: one header byte, the packet type,
                // a 4-byte panel id and a 2-byte body length, which leaves one byte for the type.
                returnValue.PacketType = parser.ReadEnum<PanelPacketType>();

                if (returnValue.PacketType == PanelPacketType.Encryped2)
                {
                    // Set from the raw type alone, so an old-format session can also get
                    // IsEncrypted true while its content is still taken without decryption.
                    returnValue.IsEncrypted = true;
                }

                returnValue.PanelId = parser.ReadUInt32();
                length = parser.ReadInt16();

                bytesProcessed = 8;

                // The body must be complete before anything is consumed; for example, with 20
                // bytes remaining and a length of 15, only 12 body bytes are present, so the
                // method returns false.
                if (bytesRemaining - 8 >= length)
                {
                    if (session.IsNewFormat)
                    {
                        if (returnValue.IsEncrypted)
                        {
                            //Check if we have a correct key
                            if (session.EncryptionKey == null || session.EncryptionKey.Count() == 0)
                            {
                                // The key is checked first, so a session without a key fails with
                                // a clear message instead of producing garbage.
                                throw new DecryptionFailedException(string.Format("Failed to decrypt packet from panel {0}. No decryption key is set", session.MacAddress));
                            }

                            //Decrypt some bytes
                            PanelPacketType type;
                            int messageBytesProcessed;

                            // Always reads exactly length ciphertext bytes; the decrypted type and
                            // the usable byte count come back through the out parameters.
                            var decrypted = EncryptionHelper.DecryptPacket(session, length, parser.ReadBytes(length), out type, out messageBytesProcessed);

                            if (type == PanelPacketType.NullPacket)
                            {
                                // NullPacket from the decryptor is the failure signal, and the
                                // exception leaves the method without producing a header.
                                throw new DecryptionFailedException(string.Format("Failed to decrypt packet from panel {0}", session.MacAddress));
                            }

                            using (var decryptedParser = new ByteParser(decrypted))
                            {
                                // The packet id sits at position 4 of the decrypted buffer, and
                                // the content follows it.
                                decryptedParser.MoveTo(4);
                                returnValue.PacketId = decryptedParser.ReadByte();

                                returnValue.PacketType = type;
                                returnValue.Content = decryptedParser.ReadBytes(messageBytesProcessed - 1);
                                // Advances by the ciphertext length, not the decrypted size, so
                                // the caller moves past exactly the bytes it received.
                                bytesProcessed = bytesProcessed + 1 + (length - 1);
                            }
                        }
                        else //Not encrypted
                        {
                            // New-format bodies begin with the packet id, so the content is one
                            // byte shorter than length.
                            returnValue.PacketId = parser.ReadByte();
                            returnValue.Content = parser.ReadBytes(length - 1); //We read out the bytes here (-1) because PanelId is already part of the header (PanelId is sent once in the header instead of with every packet)
                            // Worked example: a length of 10 gives a packet id plus 9 content
                            // bytes, and 8 plus 1 plus 9 makes 18 bytes processed.
                            bytesProcessed = bytesProcessed + 1 + (length - 1);
                        }
                    }
                    else
                    {
                        // Old-format packets have no id byte, so PacketId stays null and the whole
                        // body becomes content.
                        returnValue.Content = parser.ReadBytes(length); //We do not deduct (-1) packet id because it was not read out
                        bytesProcessed = bytesProcessed + length;
                    }
                }
                else //We don't have enough data to create the packet
                {
                    bytesProcessed = 0;
                    header = null;
                    return false;
                }
            }

            header = returnValue;
            // True means another packet may follow in the buffer; for example, 30 remaining minus
            // 18 processed leaves 12. False with a non-null header means the buffer was consumed
            // exactly, which differs from the early false returns that have a null header.
            return (bytesRemaining - bytesProcessed > 0);
        }
    }
}
