/*
 * Ends the session by sending an HTTP DELETE to the session resource under SourceHost.BasicUrl,
 * and raises LogoutCompleted when the callback fires. The reply is never parsed, so handlers learn
 * only that a reply arrived, not whether the server accepted it. Unlike the other services here,
 * the event is raised on the callback's thread, without SendToUiThread.
 */
using System;
using System.Net;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
using System.Windows.Threading;

namespace Valnebex.Web.Silverlight.Core.Services.Logout
{
    public class LogoutCompletedEventArgs : EventArgs
    {
    }

    public class LogoutService
    {
        public static event EventHandler<LogoutCompletedEventArgs> LogoutCompleted;

        internal static void TryLogout()
        {
            string URI = string.Format("{0}session", SourceHost.BasicUrl);
            HttpUtil.RequestGetWebResponse(URI, HttpUtil.DELETE, null/*headers*/, OnReplyLogout, null/*state*/);
        }

        private static void OnReplyLogout(WebResponse response, object state)
        {
            // wether receive the reply do notification. 
            RaiseLogoutCompleted();
        }

        private static void RaiseLogoutCompleted()
        {
            if (LogoutCompleted != null)
            {
                LogoutCompleted(null, new LogoutCompletedEventArgs());
            }
        }
    }
}
