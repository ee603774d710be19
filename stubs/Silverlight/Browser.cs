// Stands in for Silverlight's System.Windows.Browser (HtmlPage, HtmlWindow, HtmlDocument,
// BrowserInformation, ScriptableMemberAttribute, HttpUtility). There is no hosting browser here:
// page script runs in a script engine of its own, and the document keeps its cookies itself.
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }

    public static class HtmlPage
    {
        private static readonly HtmlWindow _window = new HtmlWindow();
        private static readonly HtmlDocument _document = new HtmlDocument();
        private static readonly BrowserInformation _browserInformation = new BrowserInformation();

        public static BrowserInformation BrowserInformation { get { return _browserInformation; } }

        public static HtmlWindow Window { get { return _window; } }

        public static HtmlDocument Document { get { return _document; } }

        /// <summary>Makes the object's members reachable from page script under the given name.</summary>
        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            if (scriptKey == null) throw new ArgumentNullException("scriptKey");
            if (instance == null) throw new ArgumentNullException("instance");
            _window.Engine.SetValue(scriptKey, instance);
        }
    }

    /// <summary>What the host tells about itself; empty where no browser hosts the application.</summary>
    public sealed class BrowserInformation
    {
        public BrowserInformation()
        {
            this.Name = string.Empty;
            this.ProductName = string.Empty;
        }

        public string Name { get; set; }
        public string ProductName { get; set; }
    }

    public sealed class HtmlWindow
    {
        internal readonly Jint.Engine Engine = new Jint.Engine();

        /// <summary>Runs the code as page script and returns its completion value.</summary>
        public object Eval(string code)
        {
            lock (this.Engine)
            {
                return this.Engine.Execute(code).GetCompletionValue().ToObject();
            }
        }
    }

    /// <summary>The document's cookie jar, with the browser's "document.cookie" rules.</summary>
    public sealed class HtmlDocument
    {
        private readonly Dictionary<string, KeyValuePair<string, DateTime?>> _cookies = new Dictionary<string, KeyValuePair<string, DateTime?>>();

        /// <summary>"name=value" pairs of the live cookies, joined by "; ".</summary>
        public string Cookies
        {
            get
            {
                lock (_cookies)
                {
                    DateTime now = DateTime.UtcNow;
                    return string.Join("; ", _cookies.Where(c => c.Value.Value == null || c.Value.Value > now).Select(c => c.Key + "=" + c.Value.Key));
                }
            }
        }

        public void SetProperty(string name, object value)
        {
            if (!string.Equals(name, "cookie", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only the cookie property of the document can be set here: " + name);
            this.SetCookie(Convert.ToString(value));
        }

        // "name=value[; expires=date][; path=...]": a past expiry date removes the cookie.
        private void SetCookie(string text)
        {
            string[] parts = (text ?? string.Empty).Split(';');
            int eq = parts[0].IndexOf('=');
            if (eq <= 0) return;
            string name = parts[0].Substring(0, eq).Trim();
            string value = parts[0].Substring(eq + 1).Trim();
            DateTime? expires = null;
            foreach (string attribute in parts.Skip(1))
            {
                int aeq = attribute.IndexOf('=');
                DateTime date;
                if (aeq > 0 && attribute.Substring(0, aeq).Trim().Equals("expires", StringComparison.OrdinalIgnoreCase)
                    && DateTime.TryParse(attribute.Substring(aeq + 1).Trim(), Globalization.CultureInfo.InvariantCulture, Globalization.DateTimeStyles.AdjustToUniversal | Globalization.DateTimeStyles.AssumeUniversal, out date))
                {
                    expires = date;
                }
            }
            lock (_cookies)
            {
                if (expires != null && expires <= DateTime.UtcNow)
                    _cookies.Remove(name);
                else
                    _cookies[name] = new KeyValuePair<string, DateTime?>(value, expires);
            }
        }
    }

    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }

        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }
    }
}
