/*
 * Replaces only the first occurrence of search, returning the text unchanged when search does not
 * occur.
 */
using System;

namespace ProtectorNet.Linking.ActionVariables
{
    public static class StringExtensionMethods
    {
        public static string ReplaceFirst(this string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }
}
