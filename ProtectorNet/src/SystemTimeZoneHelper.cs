/*
 * Looks up a system time zone by its standard name, ignoring case by lowercasing both sides, and
 * throws instead of returning null when nothing matches.
 */
using System;

namespace ProtectorNet
{
    public static class SystemTimeZoneHelper
    {
        public static TimeZoneInfo FindTimeZoneByStandardName(string name)
        {
            // An empty name also raises ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            foreach (TimeZoneInfo ti in TimeZoneInfo.GetSystemTimeZones())
            {
                if (ti.StandardName.ToLower() == name.ToLower())
                {
                    return ti;
                }

            }

            throw new TimeZoneNotFoundException();
        }
    }
}
