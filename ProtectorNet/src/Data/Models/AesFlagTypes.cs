/*
 * Byte-sized AES setting: off, or on with 128-bit or 256-bit keys.
 */
namespace ProtectorNet.Data.Models
{
    public enum AesFlagTypes : byte
    {
        Diabled = 0,
        Enabled128Bit = 1,
        Enabled256Bit = 2
    }
}
