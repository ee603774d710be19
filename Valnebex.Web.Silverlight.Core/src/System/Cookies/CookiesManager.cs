using System;
using System.Globalization;
using System.Windows.Browser;

namespace Valnebex.Web.Silverlight.Core
{
    /// <summary>
    /// Reads and writes the page's cookies (the login and video settings remembered between visits).
    /// Names and values are URL-encoded in the cookie string.
    /// </summary>
    public static class CookiesManager
    {
        // How long a cookie set here is kept.
        private const int CookieLifetimeDays = 365;

        public static string GetCookie(string name)
        {
            string encodedName = HttpUtility.UrlEncode(name);
            foreach (string cookie in HtmlPage.Document.Cookies.Split(';'))
            {
                string[] keyValue = cookie.Split(new[] { '=' }, 2);
                if (keyValue.Length == 2 && keyValue[0].Trim() == encodedName)
                {
                    return HttpUtility.UrlDecode(keyValue[1]);
                }
            }
            return null;
        }

        public static void SetCookie(string name, string value)
        {
            SetCookie(name, value, DateTime.UtcNow.AddDays(CookieLifetimeDays));
        }

        public static void DeleteCookie(string name)
        {
            SetCookie(name, string.Empty, DateTime.UtcNow.AddDays(-1));
        }

        private static void SetCookie(string name, string value, DateTime expires)
        {
            string cookie = string.Format("{0}={1};expires={2}", HttpUtility.UrlEncode(name), HttpUtility.UrlEncode(value), expires.ToString("R", CultureInfo.InvariantCulture));
            HtmlPage.Document.SetProperty("cookie", cookie);
        }
    }
}
