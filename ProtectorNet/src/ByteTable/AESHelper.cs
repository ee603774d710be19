/*
 * Encrypts a user key into a 32-byte block with AES and appends it to a ByteWriter, returning the
 * same writer for chaining. The key text is cut or zero-filled to 32 bytes, the AES key is varied
 * by keyChange, and the two 16-byte halves are encrypted block by block.
 */
using System.Security.Cryptography;
using ProtectorNet.ByteTools;

namespace ProtectorNet.ByteTable
{
    internal static class AESHelper
    {
        internal static ByteWriter WriteCipheredKey(this ByteWriter writer, string userKey, byte keyChange)
        {
            var cipherSeed = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            var inPlainBytes = new byte[32];
            for (var i = 0; i < inPlainBytes.Length; i++)
            {
                if (userKey.Length >= (i + 1))
                {
                    // Each char keeps only its low 8 bits, and characters past index 31 are
                    // ignored.
                    inPlainBytes[i] = (byte)userKey[i];
                }
                else
                {
                    inPlainBytes[i] = 0x00;
                }
            }

            var cipheredKey = new byte[32];

            using (var aes = new AesManaged() { Mode = CipherMode.ECB })
            {
                // For example, keyChange 6 flips byte 7 by 6 and byte 15 by 3.
                cipherSeed[7] ^= keyChange;
                cipherSeed[15] ^= ((byte)(keyChange >> 1));
                aes.Key = cipherSeed;
                aes.Padding = PaddingMode.None;

                var cE = aes.CreateEncryptor();
                // The bytes are written only if both blocks return 16; otherwise the writer is
                // returned with nothing added.
                if (cE.TransformBlock(inPlainBytes, 0, 16, cipheredKey, 0) == 16 && cE.TransformBlock(inPlainBytes, 16, 16, cipheredKey, 16) == 16)
                {
                    writer.WriteBytes(cipheredKey);
                }
            }

            return writer;
        }
    }
}
