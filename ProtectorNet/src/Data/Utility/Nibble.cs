/*
 * Packs two 4-bit values into one byte, the low value in bits 0–3 and the high value in bits 4–7,
 * and reads each back by masking and shifting.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace ProtectorNet.Data.Utility
{
    /// <summary>
    /// Nibble 
    /// </summary>
    public struct Nibble
    {
        public byte values;

        public byte GetHighValue()
        {
            return (byte) ((values & 0xF0) >> 4);
        }

        public byte GetLowValue()
        {
            return (byte) (values & 0x0F);
        }

        public void SetValue(int low, int hi)
        {
          values =  (byte)(low + (hi << 4));
        }

        public Nibble(int low, int hi)
        {
            // For example, low 3 and hi 10 give 3 + (10 << 4) = 163, which is 0xA3.
            values = (byte)(low + (hi << 4));
        }
    }
}
