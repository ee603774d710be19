/*
 * Holds a firmware identifier made of a build date, device type, major version and mode, decoded
 * from eight hex digits laid out as YYMMDD followed by one byte. The device type comes from the
 * high part of that byte, and the version and mode come from its low part. Static factories build
 * exact versions or fixed bounds. The comparison operators order versions by date and then by
 * major version, while ToString prints all four parts.
 */
using System;
using System.Globalization;
using ProtectorNet.Data.Utility;

namespace ProtectorNet
{
    public struct FirmwareVersion
    {
        public enum FirmwareMode : byte
        {
            Release = 0,
            Testing = 1,
        }

        public enum FirmwareDeviceType : byte
        {
            ODM = 0,
            TDM = 2,
            APERIO2 = 4, 
            APERIO4 = 5,
            APERIO8 = 6,
            ELEVATOR64 = 7,
            IO64 = 8,
            // Named only by SystemLimitations; no seeded panel model has these types.
            IOHub = 9,
            IO8 = 10,
            Aperio = 11,
        }

        /// <summary>
        /// Low values above this do not raise the major version; the excess is stored as Mode
        /// instead.
        /// </summary>
        public const int MaxMajorVersion = 7;

        public DateTime FirmwareDate;

        public FirmwareDeviceType TypeOfDevice;

        public uint MajorVersion;

        public FirmwareMode Mode;

        #region Utility

        /// <summary>
        /// DateTime.MaxValue acts as a marker: the comparison operators then compare only
        /// MajorVersion.
        /// </summary>
        public static FirmwareVersion GetAsMaxVersion(uint majorVersion, FirmwareDeviceType type, FirmwareMode mode)
        {
            return new FirmwareVersion()
            {
                FirmwareDate = DateTime.MaxValue,
                MajorVersion = majorVersion,
                Mode = mode,
                TypeOfDevice = type
            };
        }

        public static FirmwareVersion GetVersion(DateTime versionDate, uint majorVersion, FirmwareDeviceType type, FirmwareMode mode)
        {
            // A non-UTC date is cut to midnight UTC of the same calendar day, so its time of day
            // is dropped. A UTC date is kept with its time.
            return new FirmwareVersion()
            {
                FirmwareDate = (versionDate.Kind != DateTimeKind.Utc) ? new DateTime(versionDate.Year, versionDate.Month, versionDate.Day, 0, 0, 0, DateTimeKind.Utc) : versionDate,
                MajorVersion = majorVersion,
                Mode = mode,
                TypeOfDevice = type
            };
        }

        /// <summary>
        /// 2000-01-01 is also the earliest date SetValue can produce, from the digits "000101".
        /// </summary>
        public static FirmwareVersion UnknownMin(FirmwareDeviceType type)
        {
            return new FirmwareVersion()
            {
                FirmwareDate = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                MajorVersion = 0,
                Mode = FirmwareVersion.FirmwareMode.Release,
                TypeOfDevice = type
            };
        }

        public static FirmwareVersion UnknownMax(FirmwareDeviceType type)
        {
            return new FirmwareVersion()
            {
                FirmwareDate = new DateTime(2099, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                MajorVersion = 0,
                Mode = FirmwareVersion.FirmwareMode.Release,
                TypeOfDevice = type
            };
        }

        public void SetValue(byte[] data, int startIndex)
        {
            // The bytes are read in machine byte order, then handled as an 8-digit hex string.
            SetValue(BitConverter.ToUInt32(data, startIndex).ToString("X8"));
        }

        public void SetValue(string version)
        {
            // A string of any other length is read as a decimal number and reformatted. For
            // example, "255" becomes "000000FF".
            if (version.Length != 8)
            {
                version = Convert.ToUInt32(version).ToString("X8");
            }
            // The date digits go through Int32.Parse as decimal, so hex letters in the first six
            // characters make it throw. Only years from 2000 to 2099 can result.
            int fy = 2000 + Int32.Parse(version.Substring(0, 2));
            int fm = Int32.Parse(version.Substring(2, 2));
            int fd = Int32.Parse(version.Substring(4, 2));

            FirmwareDate = new DateTime(fy, fm, fd, 0, 0, 0, DateTimeKind.Utc);
#pragma warning disable 618
            Nibble n = new Nibble() { values = Byte.Parse(version.Substring(6, 2), NumberStyles.HexNumber) };
#pragma warning restore 618

            var hi = n.GetHighValue();
            var lo = n.GetLowValue();

            TypeOfDevice = (FirmwareDeviceType)hi;

            // Example: a low value of 8 gives MajorVersion 7 and Mode Testing (8 - 7 = 1).
            // Otherwise Mode is left as it was.
            if (lo > MaxMajorVersion)
            {
                MajorVersion = (uint)MaxMajorVersion;
                Mode = (FirmwareMode)((byte)lo - MaxMajorVersion);
                
            }
            else
            {
                MajorVersion = (uint)lo;
            }
        }

        public void SetValue(int version)
        {
            // The cast to uint lets negative values format as eight hex digits, so the string
            // always skips the decimal branch.
            SetValue(((uint)version).ToString("X8"));
        }
        #endregion

        #region equality
        public override bool Equals(object obj)
        {
            var o = (FirmwareVersion)obj;

            return (this.FirmwareDate == o.FirmwareDate &&
                    this.MajorVersion == o.MajorVersion && 
                    this.Mode == o.Mode &&
                    this.TypeOfDevice == o.TypeOfDevice);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        #region operators

        public static bool operator >(FirmwareVersion left, FirmwareVersion right)
        {
            // When either side comes from GetAsMaxVersion, dates are ignored. For example, a max
            // version with major 3 is not greater than a dated version with major 5. Type and Mode
            // never take part in ordering.
            if (left.FirmwareDate == DateTime.MaxValue || right.FirmwareDate == DateTime.MaxValue)
            {
                return left.MajorVersion > right.MajorVersion;
            }

            if (left.FirmwareDate == right.FirmwareDate)
            {
                return left.MajorVersion > right.MajorVersion;
            }

            return left.FirmwareDate > right.FirmwareDate;
        }

        public static bool operator <(FirmwareVersion left, FirmwareVersion right)
        {
            if (left.FirmwareDate == DateTime.MaxValue || right.FirmwareDate == DateTime.MaxValue)
            {
                return left.MajorVersion < right.MajorVersion;
            }

            if (left.FirmwareDate == right.FirmwareDate)
            {
                return left.MajorVersion < right.MajorVersion;
            }

            return left.FirmwareDate < right.FirmwareDate;
        }
        #endregion

        public override string ToString()
        {
            // Example: TDM, 2013-09-24, major 5, Release prints "2.20130924.5.0".
            return string.Format("{0}.{1:yyyyMMdd}.{2}.{3}", (byte)this.TypeOfDevice, this.FirmwareDate, this.MajorVersion, (byte)this.Mode);
        }
    }
}
