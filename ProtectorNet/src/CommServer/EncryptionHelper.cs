/*
 * Encrypts and decrypts panel packets with AES in ECB mode without library padding, and scrambles
 * session numbers. EncryptPacket puts a four-byte header in front of the payload: the session low
 * byte, the session high byte, the packet type and a padding count. It then rounds up to whole
 * 16-byte blocks and encrypts each block. DecryptPacket reverses this with the session's key,
 * checks the session bytes and the padding count, and reports the payload length without header or
 * padding. Both work in 280-byte buffers.
 */
using System;
using System.Security.Cryptography;
using Base = System.Security.Cryptography;

namespace ProtectorNet.CommServer
{
    public static class EncryptionHelper
    {
        #region encrypton Keys

        internal static string E_CP = "REPLACE_WITH_ENCRYPTION_KEY_32CH";
        #endregion

        #region Session key section

         /// <summary>
         /// Mixes a masked random value with the session number. The high byte moves up 14 bits and
         /// the low byte moves up 5 bits, then all three are ORed together and XORed with a fixed
         /// constant. For sessionNum 0x0102, b becomes 0x400000 and sn becomes 0x40.
         /// </summary>
         internal static uint CipherSessionNumber(ushort sessionNum)
        {
            Int32 a = myRandom.Next() & -1069555681, b = sessionNum & 0xFF00, sn = sessionNum & 0xFF;

            b <<= 14;
            a = a | b;
            sn <<= 5;
            return (uint)(a | sn) ^ 0x37FE59;
        }

        private static Random myRandom = new Random();
        #endregion

        #region Encryption

        /// <summary>
        /// this decrypts a panel packet into a 280 byte buffer. On a session mismatch or an invalid padding byte the packet type is NullPacket.
        /// </summary>
        internal static byte[] DecryptPacket(IPanelSession session, int packetSize, byte[] content, out PanelPacketType packetType, out int dataLength)
        {
            byte[] dataBuf = new byte[280];
            // Only whole 16-byte blocks are decrypted, so any bytes of packetSize beyond a
            // multiple of 16 are ignored.
            int numPackets = packetSize >> 4;
            int targetDataLength;
            targetDataLength = packetSize;
            //start the destination payload
            dataLength = targetDataLength;


            using (AesManaged cipher = new AesManaged())
            {
                cipher.Mode = System.Security.Cryptography.CipherMode.ECB;
                cipher.Key = session.EncryptionKey;
                cipher.Padding = System.Security.Cryptography.PaddingMode.None;
                ICryptoTransform decryptor = cipher.CreateDecryptor();

                for (int i = 0; i < numPackets; i++)
                {
                    decryptor.TransformBlock(content, i * 16, 16, dataBuf, i * 16);
                }

                // Bytes 0 and 1 must match the session id (low byte, then high byte), as
                // EncryptPacket writes them. On a rejection, dataLength is still the full
                // packetSize.
                if (dataBuf[0] != (byte)session.SessionId || dataBuf[1] != (byte)(session.SessionId >> 8))
                {
                    packetType = PanelPacketType.NullPacket;
                    return dataBuf;
                }


                if (dataBuf[3] > 15)
                {
                    packetType = PanelPacketType.NullPacket;
                    return dataBuf;
                }

                // For a 16-byte packet with padding 2, dataLength becomes 16 - (2 + 4) = 10, which
                // is the payload starting at dataBuf[4].
                targetDataLength -= (UInt16)(dataBuf[3] + 4);
                dataLength = targetDataLength;

                packetType = (PanelPacketType)dataBuf[2];

                return dataBuf;
            }
        }


        internal static byte[] EncryptPacket(ServerPacketType packetType, byte[] toEncrypt, UInt16 sessionNum, byte[] key, out int targetDataLength)
        {
            byte[] workingBuffer = new byte[280];
            int numPackets = 0;
            int destLen = 0;
            Array.Clear(workingBuffer, 0, workingBuffer.Length);
            workingBuffer[destLen++] = (byte)sessionNum;
            workingBuffer[destLen++] = (byte)(sessionNum >> 8);
            workingBuffer[destLen++] = (byte)packetType;
            workingBuffer[destLen++] = 0;

            System.Array.Copy(toEncrypt, 0, workingBuffer, destLen, toEncrypt.Length);
            // A 10-byte payload gives destLen 14, one block, padding byte 2 and targetDataLength
            // 16. A 12-byte payload fills its block exactly, so its padding byte is written as 0.
            // A payload longer than 276 bytes does not fit in workingBuffer, and the copy throws.
            destLen = toEncrypt.Length + 4;

            //pad the end
            numPackets = destLen / 16;
            int remainder = destLen % 16;

            if (remainder > 0)
            {
                ++numPackets;
            }

            targetDataLength = (UInt16)(numPackets << 4);

            workingBuffer[3] = (byte)(16 - remainder);

            // If padding is 16, then we must set the actual padding field to 0.
            // That is how the panel understands no padding.
            if (workingBuffer[3] == 16)
                workingBuffer[3] = 0;

            byte[] dataBuf = new byte[targetDataLength];

            using (AesManaged cipher = new AesManaged())
            {
                cipher.Mode = Base.CipherMode.ECB;
                cipher.Key = key;
                cipher.Padding = Base.PaddingMode.None;
                ICryptoTransform encryptor = cipher.CreateEncryptor();

                for (int i = 0; i < numPackets; i++)
                {
                    encryptor.TransformBlock(workingBuffer, i * 16, 16, dataBuf, i * 16);
                }
            }

            return dataBuf;
        }

        #endregion
    }
}
