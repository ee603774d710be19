namespace ProtectorNet.CameraIntegration
{
    public static class StringExtensions
    {
        /// <summary>
        /// Removes every occurrence of the given characters, e.g. "&lt;Cam&gt;" without '&lt;' and '&gt;'
        /// gives "Cam".
        /// </summary>
        public static string Sanitize(this string text, char[] invalidChars)
        {
            return string.Join("", text.Split(invalidChars));
        }
    }
}
