/*
 * Logs a user in by POSTing credentials to the session resource under SourceHost.BasicUrl, and
 * reports the outcome through the static LoginFailed and LoginSucceed events. TryLogin chooses how
 * the credentials travel and hands OnReplyLogin to HttpUtil as the callback. OnReplyLogin parses
 * the reply into GetLoginResponseData and raises one of the two events on the UI thread. Success
 * handlers get the ValnebexId from the reply data, and failure handlers get the header's result
 * code. LoginTestReply makes the same decision on a reply given as a string, but raises the events
 * without any data.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
namespace Valnebex.Web.Silverlight.Core.Services.Login
{
    /// <summary>
    /// ErrorCode holds the Result code of a rejected reply's header; it is 0 when the args are
    /// created without it, as LoginTestReply does.
    /// </summary>
    public class LoginFailedEventArgs : EventArgs
    {
        public int ErrorCode { set; get; }
    }

    public static class LoginService
    {
        public static event EventHandler<LoginFailedEventArgs> LoginFailed;
        public static event EventHandler<LoginSucceedEventArgs> LoginSucceed;

        /// <summary>
        /// Safari gets the credentials in the form body, every other browser gets a Basic
        /// Authorization header; both post to the same session resource.
        /// </summary>
        internal static void TryLogin(string user, string password)
        {
            //SAFARI login workaround
            string URI = string.Empty;
            string body = null;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // The comparison is exact and case-sensitive, so any other product name, including
            // null, takes the Authorization-header branch.
            if (System.Windows.Browser.HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                // Null credentials become empty strings and both values are escaped, so characters
                // such as '&' or '=' cannot split the body.
                URI = string.Format("{0}session?type=webclient", SourceHost.BasicUrl);
                body = string.Format("username={0}&password={1}", Uri.EscapeDataString(user ?? string.Empty), Uri.EscapeDataString(password ?? string.Empty));
            }
            else
            {
                //active encoding
                byte[] b = System.Text.Encoding.UTF8.GetBytes(user + ":" + password);
                // Example: user a and password b become the UTF-8 bytes of a:b, which encode to
                // YTpi, giving the header Basic YTpi; a null user or password is concatenated as
                // empty.
                string _64encoding = Convert.ToBase64String(b);


                URI = string.Format("{0}session?type=webclient", SourceHost.BasicUrl);
                headers["Authorization"] = "Basic " + _64encoding;
            }

            // Both branches post to the same URI; in the header branch the body stays null and the
            // credentials travel only in the header.
            HttpUtil.RequestGetWebResponse(URI, HttpUtil.POST, body, headers, OnReplyLogin, null);
        }

        private static void LoginTestReply(string sReply)
        {
            Response response;
            // Uses the overload that returns a plain Response, since only the header is checked
            // here.
            response = ResponseHelper.GetResponseFromString(sReply);
            if (response == null || response.Header == null || response.Header.Result != 0)
            {
                Execute.Instance.SendToUiThread(
                    delegate
                    {
                        RaiseLoginFailedEvent(new LoginFailedEventArgs());
                    },
                    null);
                return;
            }

            Execute.Instance.SendToUiThread(
                delegate
                {
                    RaiseLoginSuccessedEvent(new LoginSucceedEventArgs());
                },
                null);
        }



        /// <summary>
        /// Invoked by HttpUtil when the POST completes; the event is raised through SendToUiThread
        /// so that handlers run on the UI thread.
        /// </summary>
        private static void OnReplyLogin(WebResponse webResponse, object state)
        {
            GetLoginResponseData response;
            response = ResponseHelper.GetResponseFromWebResponse(webResponse, typeof(GetLoginResponseData)) as GetLoginResponseData;
            if (!ResponseHelper.IsResponseOk(response))
            {
                // The failure event carries the server's Result code from the reply header.
                Execute.Instance.SendToUiThread(delegate { RaiseLoginFailedEvent(new LoginFailedEventArgs() { ErrorCode = response.Header.Result }); }, null);
                return;
            }

            Execute.Instance.SendToUiThread(
                delegate
                {
                    // The id taken from the reply data becomes SessionValnebexId for the success
                    // handlers.
                    RaiseLoginSuccessedEvent(new LoginSucceedEventArgs() { SessionValnebexId = response.Data.ValnebexId });
                },
                null);
        }

        private static void RaiseLoginFailedEvent(LoginFailedEventArgs e)
        {
            if (LoginFailed != null)
            {
                LoginFailed(null, e);
            }
        }

        private static void RaiseLoginSuccessedEvent(LoginSucceedEventArgs e)
        {
            if (LoginSucceed != null)
            {
                LoginSucceed(null, e);
            }
        }

    }
    /// <summary>
    /// SessionValnebexId is filled only by OnReplyLogin; LoginTestReply leaves it null.
    /// </summary>
    public sealed class LoginSucceedEventArgs : EventArgs
    {
        public string SessionValnebexId { get; set; }
    }
}
