/*
 * Holds a shared regex for a dotted IPv4 address with each octet limited to 0–255. It is bounded
 * by \b but not anchored, so it can match inside longer text.
 */
namespace ProtectorNet.Data
{
    public static class CommonRegexExpressions
    {
        /// <summary>
        /// This regular expression was taken from: http://stackoverflow.com/questions/5284147/validating-ipv4-addresses-with-regexp
        /// </summary>
        public const string IPV4AddressExpression =
            @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

    }
}
