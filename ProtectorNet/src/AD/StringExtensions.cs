namespace ProtectorNet.AD
{
    public static class StringExtensions
    {
        /// <summary>
        /// The characters a user's first and last name may not contain (User's MayNotContainValidator).
        /// </summary>
        static readonly char[] InvalidNameChars = { '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' };

        /// <summary>
        /// Removes the characters a user name may not contain from a directory value.
        /// </summary>
        public static string Sanitize(this string text)
        {
            return CameraIntegration.StringExtensions.Sanitize(text, InvalidNameChars);
        }
    }
}
