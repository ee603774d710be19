/*
 * Writes values into a stream as little-endian bytes through chainable methods that each return
 * the same writer. A writer is created only through WriteTo, which wraps a stream, runs the
 * caller's action and then disposes the writer. Disposing always flushes and closes the stream
 * only when autoDispose is true. Narrow writes keep the low bytes, strings write one byte per
 * char, and gaps are filled with the padding byte.
 */
using ProtectorNet.Data;
using ProtectorNet.Data.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace ProtectorNet.ByteTools
{
    public class ByteWriter : IDisposable
    {
        /// <summary>
        /// Default fill byte, used whenever a call passes no padding byte of its own.
        /// </summary>
        private byte paddingCharacter = 0xFF;
        private Stream dataStream;
        private bool autoDispose; 

        public byte PaddingCharacter { get { return paddingCharacter; } set { paddingCharacter = value; } }
        public long Position { get { return dataStream.Position; } }

        private ByteWriter(Stream data, bool autoDispose = true)
        {
            this.dataStream = data;
            this.autoDispose = autoDispose;
        }

        /// <summary>
        /// A per-call paddingChar overrides the default; a count of zero or less writes nothing.
        /// </summary>
        public ByteWriter WritePadding(int numOfChars, byte? paddingChar = null)
        {
            for (var i = 0; i < numOfChars; i++)
            {
                dataStream.WriteByte(paddingChar != null ? paddingChar.Value : paddingCharacter);
            }

            return this;
        }

        /// <summary>
        /// These overloads keep only the low 8 bits, so 0x1234 writes 0x34.
        /// </summary>
        public ByteWriter WriteByte(uint val)
        {
            return WriteByte((byte)val);
        }

        public ByteWriter WriteByte(int val)
        {
            return WriteByte((byte)val);
        }

        public ByteWriter WriteByte(ulong val)
        {
            return WriteByte((byte)val);
        }

        public ByteWriter WriteByte(long val)
        {
            return WriteByte((byte)val);
        }

        public ByteWriter WriteByte(short val)
        {
            return WriteByte((byte)val);
        }

        public ByteWriter WriteByte(ushort val)
        {
            return WriteByte((byte)val);
        }

        public ByteWriter WriteByte(byte val)
        {
            dataStream.WriteByte(val);

            return this;
        }

        public ByteWriter WriteShort(int val)
        {
            return WriteShort((short)val);
        }

        /// <summary>
        /// Low byte first: 0x1234 writes 0x34, then 0x12.
        /// </summary>
        public ByteWriter WriteShort(short val)
        {
            dataStream.WriteByte((byte)(val));
            dataStream.WriteByte((byte)(val >> 8));

            return this;
        }

        public ByteWriter WriteInt(int val)
        {
            dataStream.WriteByte((byte)(val));
            dataStream.WriteByte((byte)(val >> 8));
            dataStream.WriteByte((byte)(val >> 16));
            dataStream.WriteByte((byte)(val >> 24));
            return this;
        }

        /// <summary>
        /// Only the low 4 bytes are written; higher bits are dropped.
        /// </summary>
        public ByteWriter WriteInt(long val)
        {
            dataStream.WriteByte((byte)(val));
            dataStream.WriteByte((byte)(val >> 8));
            dataStream.WriteByte((byte)(val >> 16));
            dataStream.WriteByte((byte)(val >> 24));
            return this;
        }

        public ByteWriter WriteUInt(UInt32 val)
        {
            dataStream.WriteByte((byte)(val));
            dataStream.WriteByte((byte)(val >> 8));
            dataStream.WriteByte((byte)(val>>16));
            dataStream.WriteByte((byte)(val>>24));
            return this;
        }

        public ByteWriter WriteIP(string ip)
        {
            long ip_long = MacAndIPFormatter.IPStringToLong(ip);

            for(var i = 0; i < 4; i++)
            {
                // The four low bytes of the converted value go out lowest byte first.
                dataStream.WriteByte((byte)(ip_long >> (8 * i)));
            }

            return this;
        }

        public ByteWriter WriteBytes(params byte[] bytes)
        {
            foreach(var b in bytes)
            {
                WriteByte(b);
            }

            return this;
        }

        public ByteWriter WriteIP(IPAddress ip)
        {
            return WriteIP(ip.ToString());
        }

        /// <summary>
        /// A null with no maxLen writes nothing, and a null with maxLen writes maxLen padding
        /// bytes. Otherwise exactly maxLen bytes are written, cutting or padding: "AB" with maxLen
        /// 4 writes 'A', 'B', 0xFF, 0xFF. Each char contributes its low byte.
        /// </summary>
        public ByteWriter WriteString(string val, int? maxLen = null, byte? paddingChar = null)
        {
            if (val == null && maxLen == null)
            {
                return this;
            }
            if (val == null)
                return WritePadding(maxLen.Value, paddingChar ?? PaddingCharacter);

            if (!maxLen.HasValue) maxLen = val.Length;

            for(var i = 0; i < maxLen; i++)
            {
                if (i < val.Length)
                    WriteByte(val[i]);
                else
                    WriteByte(paddingChar ?? PaddingCharacter);
            }
            return this;
        }

        public ByteWriter WriteBool(bool val)
        {
            // Convert.ToByte gives 1 for true and 0 for false.
            return WriteByte(Convert.ToByte(val));
        }

        public ByteWriter WriteNibble(Nibble val)
        {
            return WriteByte(val.values);
        }

        public ByteWriter WriteNibble(int low, int high)
        {
            return WriteNibble(new Nibble(low, high));
        }

        /// <summary>
        /// Setting Position needs a seekable stream.
        /// </summary>
        public ByteWriter MoveToPos(long pos)
        {
            dataStream.Position = pos;

            return this;
        }

        /// <summary>
        /// Writes items into fixed-size slots from the current position: the item at index k starts
        /// at start + partitionSize * k, with k counting up from currentIndex. Start 0, size 8 and
        /// currentIndex 2 put the first item at 16. The size check runs only on a non-empty stream
        /// and compares count times size with the stream's total length. Position is left wherever
        /// the last action stopped.
        /// </summary>
        public ByteWriter PartitionBy<DT>(IEnumerable<DT> data, int partitionSize, Action<DT, int> action, int currentIndex = 0)
        {
            if (dataStream.Length > 0 && data.Count() * partitionSize > dataStream.Length)
                throw new InvalidOperationException("Partition Data Size Will Exceed Stream Availability");

            var startPos = dataStream.Position;
            var index = currentIndex;
            foreach(var d in data)
            {
                MoveToPos(startPos + (partitionSize * index));
                action(d, index);
                index++;
            }

            return this;
        }

        public static void WriteTo<DT>(DT dataObject, Stream stream, bool autoDispose, Action<ByteWriter> action)
        {
            // The writer is disposed when the action returns or throws.
            using (var writer = new ByteWriter(stream, autoDispose))
            {
                action(writer);
            }
        }

        /// <summary>
        /// Errors from the flush or the dispose are swallowed, so Dispose doesn't throw.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (dataStream != null)
                {
                    dataStream.Flush();

                    if (autoDispose)
                        dataStream.Dispose();
                }
            }
            catch { }
        }

    }
}
