using System;
using System.Text;

namespace Valnebex.Web.Silverlight.Core.Streams.Audio
{
    /// <summary>
    /// The WAVEFORMATEX header of a PCM stream; its hex form is the CodecPrivateData of an audio
    /// MediaStreamDescription.
    /// </summary>
    public class WaveFormatEx
    {
        public short FormatTag { get; set; }
        public short Channels { get; set; }
        public int SamplesPerSec { get; set; }
        public int AvgBytesPerSec { get; set; }
        public short BlockAlign { get; set; }
        public short BitsPerSample { get; set; }
        public short Size { get; set; }
        public byte[] ext { get; set; }

        /// <summary>
        /// The fields in WAVEFORMATEX order, little-endian, each byte as two hex digits, then ext.
        /// </summary>
        public string ToHexString()
        {
            StringBuilder sb = new StringBuilder();
            AppendLittleEndian(sb, (ushort)FormatTag, 2);
            AppendLittleEndian(sb, (ushort)Channels, 2);
            AppendLittleEndian(sb, (uint)SamplesPerSec, 4);
            AppendLittleEndian(sb, (uint)AvgBytesPerSec, 4);
            AppendLittleEndian(sb, (ushort)BlockAlign, 2);
            AppendLittleEndian(sb, (ushort)BitsPerSample, 2);
            AppendLittleEndian(sb, (ushort)Size, 2);
            if (ext != null)
            {
                foreach (byte b in ext)
                {
                    sb.Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        private static void AppendLittleEndian(StringBuilder sb, uint value, int nBytes)
        {
            for (int i = 0; i < nBytes; i++)
            {
                sb.Append(((value >> (8 * i)) & 0xFF).ToString("X2"));
            }
        }
    }
}
