using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace ProtectorNet.Data
{
    /// <summary>
    /// This class contains static methods for mapping Mac and IP 
    /// information from databases with ints to human readable strings
    /// </summary>
    public static class MacAndIPFormatter
    {
        /// <summary>
        /// Converts a MAC Address as an integer to a string
        /// </summary>
        /// <param name="macAddress">The 64 bit MAC Address</param>
        /// <returns>A string representation of the mac address as 12 upper case hex digits</returns>
        public static string MacIntToString(UInt64 macAddress)
        {
            // "X" gives upper case hex with no leading zeros, so 0x00A0C9 formats as "A0C9" and
            // the loop below pads it to "00000000A0C9". Values wider than 48 bits are returned
            // unpadded and longer than 12 digits.
            var tmp = new System.Text.StringBuilder(macAddress.ToString("X"));
            while (tmp.Length < 12) tmp.Insert(0, "0");  // Pad it if it has leading zeros
            return tmp.ToString();
        }

        /// <summary>
        /// Converts a MAC Address as a string to an int
        /// </summary>
        /// <param name="macAddress">A hex string representation of the mac address</param>
        /// <returns>A 64 bit MAC Address</returns>
        public static UInt64 MacStringToInt(string macAddress)
        {
            // HexNumber accepts no "0x" prefix and no separators such as ':' or '-', so
            // "00-A0-C9-14-C8-29" throws FormatException. An empty string also throws.
            return UInt64.Parse(macAddress, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Converts an IP Address as an integer to a string
        /// </summary>
        /// <param name="ip">an int representation of the IP</param>
        /// <returns>a string formatted ip, X.X.X.X</returns>
        public static string IPIntToString(int ip)
        {
            return new System.Net.IPAddress(BitConverter.GetBytes(ip)).ToString();
        }

        /// <summary>
        /// Converts an IP address as a string to an int
        /// </summary>
        /// <param name="ip">A properly formatted ip address, X.X.X.X</param>
        /// <returns>A 32bit int representing an ipaddress</returns>
        public static Int64 IPStringToLong(string ip)
        {
            // Null and empty are both reported as ArgumentNullException.
            if (string.IsNullOrEmpty(ip)) throw new ArgumentNullException("ip");

            // Leading zeros are stripped first so that IPAddress.Parse reads each octet as plain
            // decimal. The four address bytes are read back in machine order, the inverse of
            // IPIntToString, and the Int32 is widened to Int64, so addresses with a first octet of
            // 128 or more come back negative on little-endian hardware.
            return BitConverter.ToInt32(System.Net.IPAddress.Parse(RemoveLeadingZerosOnIP(ip)).GetAddressBytes(), 0); 
        }

        /// <summary>
        /// Removes the leading zeros from an IP V4 Address string such that the
        /// format IPAddress.Parse() expects comes to be pass
        /// <para>ex '010.268.000.07' to '10.268.0.7'</para>
        /// </summary>
        /// <param name="ip">a string representation of an IPV4 Address</param>
        /// <returns>A string with a propperly formatted IP Address string - 
        /// ex '010.268.000.07' to '10.268.0.7'</returns>
        public static string RemoveLeadingZerosOnIP(string ip)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var s in ip.Split('.'))
            {
                var tmp = s;
                while (tmp.StartsWith("0") && tmp.Length > 1) tmp = tmp.Substring(1);

                sb.Append(tmp);
                sb.Append(".");
            }
            // Drops the trailing dot appended after the last segment. Split always yields at least
            // one segment, so the builder is never empty here.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }


    }
}
