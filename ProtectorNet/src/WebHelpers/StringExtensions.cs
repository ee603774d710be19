using ProtectorNet.Dao;
using System;

namespace ProtectorNet.WebHelpers
{
    /// <summary>
    /// String extension methods used across the web
    /// project. Methods here should be self explanatory
    /// </summary>
    public static class StringExtensions
    {

        /// <summary>
        /// Returns the string that occurs after the last occurence of the argument.
        /// </summary>
        /// <param name="value">String being worked on</param>
        /// <param name="a">Delimited string</param>
        /// <returns>The string after the last instance of 'a' or "" if such a token is not found</returns>
        public static string After(this string value, string a)
        {
            int lastPosA;
            // The last occurrence is used, so "a.b.c".After(".") gives "c"; a null a throws.
            if((lastPosA = value.LastIndexOf(a)) == -1)
            {
                return "";
            }
            var posAt = lastPosA + a.Length;
            // A delimiter at the very end yields "" rather than an empty Substring call.
            if (posAt >= value.Length)
            {
                return "";
            }
            return value.Substring(posAt);
        }
        
    }
}
