/*
 * Reads typed values in sequence from a MemoryStream, and every read advances the shared stream
 * position, so callers must read fields in their wire order. Integers come from BitConverter in
 * the host byte order. MAC addresses are read most significant byte first and firmware versions
 * least significant byte first, while dates come from packed single-byte fields. Skip and MoveTo
 * return the parser for chaining. The static MapTo helpers wrap the data in a parser and hand it
 * to a callback that fills a target object.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using ProtectorNet.Data;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Data.Utility;

namespace ProtectorNet.ByteTools
{
    public class ByteParser : IDisposable
    {
        private MemoryStream dataStream;
        /// <summary>
        /// Only the MemoryStream constructor sets this, so a parser built from a byte array leaves
        /// it false and Dispose leaves its stream alone.
        /// </summary>
        private bool autoDispose;

        public long Length
        {
            get
            {
                return this.dataStream.Length;
            }
        }

        public long Position
        {
            get
            {
                return this.dataStream.Position;
            }
        }

        public ByteParser(byte[] data)
        {
            this.dataStream = new MemoryStream(data);
        }

        public ByteParser(MemoryStream data, bool autoDispose = true)
        {
            this.dataStream = data;
            this.autoDispose = autoDispose;
        }

        public ByteParser Skip()
        {
            return MoveAhead(1);
        }

        public ByteParser Skip(int toSkip)
        {
            return MoveAhead(toSkip);
        }

        public ByteParser MoveTo(int position)
        {
            return SetPosition(position);
        }

        public byte ReadByte()
        {
            // At end of stream the stream's ReadByte returns -1, which this cast turns into 255.
            return (byte)this.dataStream.ReadByte();
        }

        public byte[] ReadBytes(int len)
        {
            if (len <= 0)
            {
                return new byte[0];
            }

            byte[] bytes = new byte[len];

            for (int i = 0; i < len; i++)
            {
                bytes[i] = (byte)this.dataStream.ReadByte();
            }

            return bytes;
        }

        public string ReadMacAddress()
        {
            int numberOfBytes = 6;

            ulong value = 0;
            // Bytes are placed most significant first, so the first byte read lands in bits 40 to
            // 47 of the 48-bit value.
            for (int i = numberOfBytes - 1; i >= 0; i--)
            {
                value |= ((ulong)ReadByte() << (8 * i));
            }

            return MacAndIPFormatter.MacIntToString(value);
        }

        public string ReadString(int stringLength)
        {
            bool ended = false;
            string retVal = "";

            for (int i = 0; i < stringLength; i++)
            {
                int character = this.dataStream.ReadByte();

                // A zero byte or end of stream ends the text, but the loop still consumes all
                // stringLength bytes so the next field starts in the right place.
                if (character <= 0)
                    ended = true;

                if (!ended)
                    retVal += char.ConvertFromUtf32(character).ToString();
            }

            return retVal;
        }

        public short ReadInt16()
        {
            return BitConverter.ToInt16(ReadBuffer(2), 0);
        }

        public int ReadInt32()
        {
            return BitConverter.ToInt32(ReadBuffer(4), 0);
        }

        public long ReadInt64()
        {
            return BitConverter.ToInt64(ReadBuffer(8), 0);
        }

        public UInt16 ReadUInt16()
        {
            return BitConverter.ToUInt16(ReadBuffer(2), 0);
        }

        public UInt32 ReadUInt32()
        {
            return BitConverter.ToUInt32(ReadBuffer(4), 0);
        }

        public UInt64 ReadUInt64()
        {
            return BitConverter.ToUInt64(ReadBuffer(8), 0);
        }

        public FirmwareVersion ReadFirmwareVersion()
        {
            int val = 0;
            for (int i = 0; i < 4; i++)
            {
                // The first byte goes into the lowest 8 bits, so bytes 01 02 03 04 give
                // 0x04030201.
                val |= ReadByte() << 8 * i;
            }

            FirmwareVersion version = new FirmwareVersion();
            version.SetValue(val);
            return version;
        }

        public IPAddress ReadIPAddress()
        {
            return IPAddress.Parse(this.ReadIPAddressAsString());
        }

        public string ReadIPAddressAsString()
        {
            System.Text.StringBuilder ipAddressStr = new StringBuilder();

            for (int i = 0; i < 4; i++)
            {
                ipAddressStr.Append(ReadByte());

                if (i < 3)
                    ipAddressStr.Append(".");
            }

            return ipAddressStr.ToString();
        }

        public bool ReadBool()
        {
            return ReadByte() > 0;
        }

        public DateTime ReadDSTDateTime()
        {
            // The year is not read from the data; the current UTC year is used instead.
            int year = DateTime.UtcNow.Year;
            int month = ReadByte();
            int day = ReadByte();
            int time = ReadByte();

            Nibble nibble = new Nibble();
            nibble.values = (byte)day;

            int dateInterval = nibble.GetHighValue();
            int dayOfWeek = nibble.GetLowValue();

            // When the low value of the day byte is 0 to 6, it names a weekday and the high value
            // picks which occurrence in the month; otherwise the whole byte is used as the day of
            // the month.
            if (Enum.IsDefined(typeof(DayOfWeek), dayOfWeek))
            {
                DateTime dateTime = new DateTime(year, month, 1, time, 0, 0, DateTimeKind.Unspecified);
                return dateTime.FindNextOccurenceOf((DayOfWeek)dayOfWeek, (Data.Helpers.DateInterval)dateInterval);
            }

            return new DateTime(year, month, day, time, 0, 0, DateTimeKind.Unspecified);
        }

        public DateTime ReadLoginDateTime()
        {
            // The year byte is an offset from 2000, giving a range of 2000 to 2255.
            int year = ReadByte() + 2000;
            byte month = ReadByte();
            byte day = ReadByte();
            byte hour = ReadByte();
            byte minute = ReadByte();
            byte second = ReadByte();

            return new DateTime(year, (int)month, (int)day, (int)hour, (int)minute, (int)second, DateTimeKind.Utc);
        }

        public ET ReadEnum<ET>()
        {
            return (ET)Enum.ToObject(typeof(ET), ReadByte());
        }

        public void Dispose()
        {
            try
            {
                if (this.dataStream != null && this.autoDispose)
                    this.dataStream.Dispose();
            }
            catch { }
        }

        private byte[] ReadBuffer(int numOfBytes)
        {
            byte[] buffer = new byte[numOfBytes];
            // A single Read call is made, so if fewer bytes remain, the rest of the buffer stays
            // zero.
            this.dataStream.Read(buffer, 0, numOfBytes);
            return buffer;
        }

        private ByteParser MoveAhead(int toSkip)
        {
            // Moves relative to the current position; Skip() with no argument moves by one byte.
            this.dataStream.Position = dataStream.Position = this.dataStream.Position + toSkip;
            return this;
        }

        private ByteParser SetPosition(int position)
        {
            this.dataStream.Position = position;
            return this;
        }


        public static DT MapTo<DT>(DT dataObject, byte[] byteData, Action<ByteParser, DT> action)
        {
            // Returns the same dataObject the callback filled, so the mapping can be used inline.
            ByteParser bp = new ByteParser(byteData);
            action(bp, dataObject);
            return dataObject;
        }

        /// <summary>
        /// Unlike the byte-array overload, this returns nothing, and the caller keeps its own
        /// reference to dataObject.
        /// </summary>
        public static void MapTo<DT>(DT dataObject, MemoryStream data, Action<ByteParser, DT> action)
        {
            ByteParser bp = new ByteParser(data);
            action(bp, dataObject);
        }
    }
}
