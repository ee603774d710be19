/*
 * Adds After, which returns the text after the last occurrence of a separator. For example,
 * "a/b/c".After("/") gives "c", and it gives "" when the separator is absent or ends the string.
 */
using System;

namespace SystemManagementWeb
{
    public static class StringExtensions
    {
        public static string After(this string value, string a)
        {
            var posA = value.LastIndexOf(a);
            if (posA == -1)
            {
                return "";
            }
            var adjustedPosA = posA + a.Length;
            if (adjustedPosA >= value.Length)
            {
                return "";
            }
            return value.Substring(adjustedPosA);
        }

    }
}
