/*
 * Builds hardware identifiers for the local machine: a network MAC address, a processor id and a
 * physical disk serial. The processor and disk values come from WMI and are forced to 12
 * characters by left-padding with '0' or truncation, then passed through Sanitize. Each is cached
 * in a static field after its first non-empty result, while a null result is not cached, so a
 * later call queries WMI again. GetMacKey prefixes an encoded form of today's date to the first
 * MAC and returns it encrypted, handing back the salt through its out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using ProtectorWeb.Helpers;

namespace ProtectorNet.Common.Data.Helpers
{
    public static class NetworkingHelper
    {
        /// <summary>
        /// Pairs a disk's WMI Tag with its SerialNumber so the disks can be ordered by Tag before
        /// one serial is picked.
        /// </summary>
        private class HDInfo
        {
            public object SerialNumber;
            public object Path;
        }

        /// <summary>
        /// Cached results of GetCPUId and GetHDId; a null or empty value counts as not yet cached.
        /// </summary>
        private static string _CpuId = null;
        private static string _HDId = null;

        /// <summary>
        /// Gets the defualt mac of the system.
        /// The Speed is used to pick the right interface. 
        /// Since it will often be the lowest number and/or
        /// The most common name (eth0 vs wlan0)
        /// </summary>
        public static string GetMac()
        {
            // GetMacAddresses lists addresses in enumeration order, so this is the first
            // qualifying interface found, not the fastest one, or null when none qualifies.
            return GetMacAddresses().FirstOrDefault();
        }

        /// <summary>
        /// Gets the processor id of the system, padded or cut to 12 characters.
        /// </summary>
        public static string GetCPUId()
        {
            if (!String.IsNullOrEmpty(_CpuId))
            {
                return _CpuId;
            }
            try
            {
                ManagementObjectSearcher mbs = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                using (ManagementObjectCollection moc = mbs.Get())
                {
                    // Only the first processor reporting a non-null ProcessorID is used, since
                    // every branch below returns.
                    foreach (ManagementObject mo in moc)
                    {
                        //Gets the Processor ID string from the query.
                        object val = mo["ProcessorID"];
                        if (val != null)
                        {
                            var strValue = val.ToString();
                            // Shorter ids are left-padded with '0', so "ABC" becomes
                            // "000000000ABC"; longer ids keep their first 12 characters.
                            if (strValue.Length < 12)
                            {
                                while (strValue.Length < 12)
                                {
                                    strValue = "0" + strValue;
                                }
                                _CpuId = Sanitize(strValue);
                                return _CpuId;
                            }
                            else if (strValue.Length > 12)
                            {
                                _CpuId = Sanitize(strValue.Substring(0, 12));
                                return _CpuId;
                            }
                            else
                            {
                                _CpuId = Sanitize(strValue);
                                return _CpuId;
                            }
                        }
                    }
                }

            }
            catch
            {
                _CpuId = null;
            }
            // Reached after a WMI failure or when no processor reports an id, so the caller gets
            // null rather than an exception.
            _CpuId = null;
            return _CpuId;
        }

        /// <summary>
        /// Gets the serial number of the first physical disk, padded or cut to 12 characters.
        /// </summary>
        public static string GetHDId()
        {
            if (!String.IsNullOrEmpty(_HDId))
            {
                return _HDId;
            }
            try
            {
                ManagementObjectSearcher mbs = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                List<HDInfo> mrs = new List<HDInfo>();
                using (ManagementObjectCollection moc = mbs.Get())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        mrs.Add(new HDInfo { Path = mo["Tag"], SerialNumber = mo["SerialNumber"] });
                    }
                }
                // Picks the disk with the lowest Tag string among those reporting both a Tag and a
                // SerialNumber.
                var hdI = mrs.Where(a => a.Path != null && a.SerialNumber != null).OrderBy(a => a.Path.ToString()).FirstOrDefault();
                if (hdI == null)
                {
                    _HDId = null;
                    return _HDId;
                }

                var val = hdI.SerialNumber.ToString().Trim();
                // Maps punctuation in the serial to fixed characters; several of these ('-', '?',
                // '(', '!' and others) sort below 'F' and would otherwise pass through Sanitize
                // unchanged.
                val = val.Replace('-', 'F').Replace('_', 'C').Replace('?', 'F').Replace('=', 'F').Replace('[', 'A').Replace(']', '1').Replace('(', 'B').Replace(')', 'F');
                val = val.Replace('*', 'D').Replace('&', '0').Replace('^', 'F').Replace('%', 'F').Replace('$', 'C').Replace('#', 'F').Replace('@', 'A').Replace('!', 'B');

                if (val.Length < 12)
                {
                    while (val.Length < 12)
                    {
                        val = "0" + val;
                    }
                    _HDId = Sanitize(val);
                    return _HDId;
                }
                else if (val.Length > 12)
                {
                    _HDId = Sanitize(val.Substring(0, 12));
                    return _HDId;
                }
                else
                {
                    _HDId = Sanitize(val);
                    return _HDId;
                }
            }
            catch
            {
                _HDId = null;
            }
            _HDId = null;
            return _HDId;
        }

        /// <summary>
        /// Replaces every character whose code is above 'F' with 'F', so lowercase letters and G-Z
        /// all collapse to 'F' while digits, 'A'-'F' and lower punctuation stay; "1a2G" gives
        /// "1F2F".
        /// </summary>
        private static string Sanitize(String val)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var c in val)
            {
                if (c > 'F')
                {
                    sb.Append('F');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static List<String> GetMacs()
        {
            return GetMacAddresses();
        }

        public static String GetMacKey(out int salt)
        {
            var val = GetMacWithDate(out salt);
            return val;
        }

        private static String GetMacWithDate(out int salt)
        {
            // DateToInt's value for today's local date, as 8 uppercase hex digits; if GetMac
            // returns null, the plaintext is the date part alone.
            string intVal = DateToInt(DateTime.Now.Date).ToString("X8");
            string mac = GetMac();
            string plainTest = intVal + mac;
            return CyvonixSecurityProvider.Encrypt(Encoding.ASCII.GetBytes(plainTest), out salt);
        }

        /// <summary>
        /// Encodes a date as 99999999 minus an 8-digit number built by interleaving two-digit year
        /// offset, month and day; for 2024-03-07 the digits are "22004703" and the result 77995296.
        /// Only the first two characters of the year offset are read, and the result never exceeds
        /// 99999999, so it fits in 8 hex digits.
        /// </summary>
        private static long DateToInt(DateTime date)
        {
            string year = (date.Year - 2000).ToString();
            string month = date.Month.ToString();
            string day = date.Day.ToString();
            if (year.Length == 1) year = "0" + year;
            if (month.Length == 1) month = "0" + month;
            if (day.Length == 1) day = "0" + day;
            ulong val = 99999999ul - Convert.ToUInt64("2" + year[0] + "0" + month[0] + year[1] + day[1] + day[0] + month[1]);
            return Convert.ToInt64(val);
        }


        /// <summary>
        /// Adds an address each time an interface is faster than every earlier qualifying one, so
        /// the list runs in rising speed order; with speeds 100, 1000 and 10 it holds only the
        /// first two addresses. Addresses shorter than 12 hex characters are skipped.
        /// </summary>
        private static List<String> GetMacAddresses()
        {
            List<String> macAddresses = new List<String>();

            String mac = "";
            long speed = -1;

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                string tempMac = nic.GetPhysicalAddress().ToString();
                if (nic.Speed > speed && !string.IsNullOrEmpty(tempMac) && tempMac.Length >= 12)
                {
                    speed = nic.Speed;
                    mac = tempMac;
                    if (!string.IsNullOrEmpty(mac))
                    {
                        macAddresses.Add(mac);
                    }
                }
            }
            return macAddresses;
        }
    }
}
