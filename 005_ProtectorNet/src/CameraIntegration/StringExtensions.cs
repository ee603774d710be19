namespace ProtectorNet.CameraIntegration
{
    public static class StringExtensions
    {
        /// <summary>
        /// Removes every occurrence of the given characters, e.g. "&lt;Cam&gt;" without '&lt;' and '&gt;'
        /// gives "Cam". Null stays null.
        /// </summary>
        public static string Sanitize(this string text, char[] invalidChars)
        {
            if (text == null) return null;
            return string.Join("", text.Split(invalidChars));
        }
    }
}
