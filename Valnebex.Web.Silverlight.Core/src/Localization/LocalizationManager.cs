/*
 * Maps text keys to the strings shown to the user, and a server result code is just a key written
 * as its decimal digits. LoadErrorString turns the code into that digit string and passes it to
 * LoadString. LoadString looks the key up, falls back to the key itself when it is missing, and
 * then formats the text with any arguments. The table is filled once, when the single shared
 * instance is built, and nothing changes it afterwards.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Valnebex.Web.Silverlight.Core.Localization
{
    /// <summary>
    /// Texts shown to the user, by key. Server result codes are keys too (their number), so
    /// LoadErrorString(4) and LoadString("4") give the same text. A key with no text of its own is
    /// its own text.
    /// </summary>
    public class LocalizationManager
    {
        /// <summary>
        /// Built when the type initializes, and its constructor fills _strings through the
        /// collection initializer. That initializer calls Add, which throws on a repeated key, so a
        /// duplicate would make the type's initialization fail.
        /// </summary>
        private static readonly LocalizationManager _instance = new LocalizationManager();

        // The server's result codes (the same codes as the server's Valnebex API replies).
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            { "0", "Request was processed successfully by the Nucleus server." },
            { "1", "Request timed out." },
            { "2", "Valnebex server is too busy serving requests." },
            { "3", "Undefined Error." },
            { "4", "User is not authorized to work with dso for this site." },
            { "5", "Failed to connect to the video server." },
            { "100", "General exception executing a request." },
            { "101", "The response from the server is not valid." },
            { "1000", "Application failed to retrieve the site list." },
            { "1001", "No devices found in site." },
            { "1002", "Either the password you have given is incorrect or a user with the given username for this site does not exist." },
            { "1003", "A user with the given username for this site does not exist." },
            { "1004", "Stream context for the source was not found." },
            { "1005", "Requested site is not connected to the nucleus." },
            { "1006", "Requested site is not found in nucleus." },
            { "1007", "Playback device was not found for this kollector/source." },
            { "1008", "Group was not found for this site." },
            { "1009", "Either user is not authorized to view the site list or session is not valid anymore." },
            { "1010", "Video format of the requested player is not supported." },
            { "1011", "Site has no stored macros for site assistant." },
            { "1012", "Site has no groups." },
            { "1013", "Login failed since maximum number of logins per license have been reached." },
            { "1014", "Starting the stream failed since maximum number of streams for all logged in clients combined have already been reached." },
            { "1015", "No data was recorded for given start and end time(s)." },
            { "1016", "View requested extends beyond what is supported on the iPad." },
            { "2000", "Internal connectivity error." },
            { "2001", "Username/password has to be supplied with this request." },
            { "2002", "Client is not logged in." },
            { "2003", "Site has to be supplied in login request." },
            { "2004", "To be deprecated." },
            { "2005", "To be deprecated." },
        };

        public static LocalizationManager Instance
        {
            get { return _instance; }
        }

        public string LoadString(string key, params object[] args)
        {
            string text;
            if (!_strings.TryGetValue(key, out text))
            {
                // A key missing from the table becomes the text itself, so LoadString("9999")
                // returns "9999".
                text = key;
            }
            // With no arguments the text is returned as it is, so braces in it are not read as
            // placeholders. With arguments, string.Format uses the current culture and throws
            // FormatException on a malformed placeholder. Passing null for args throws here,
            // because Length is read.
            return args.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, args);
        }

        public string LoadErrorString(int serverResultCode)
        {
            // Invariant culture keeps the key as plain digits: 1002 becomes "1002". A code absent
            // from the table, such as -1, comes back as its own digits.
            return LoadString(serverResultCode.ToString(CultureInfo.InvariantCulture));
        }
    }
}
