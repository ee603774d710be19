/*
 * Sends asynchronous HTTP requests to the web API and hands the WebResponse, or null on failure,
 * to the caller's callback together with the caller's state object. Most URIs get the session id
 * added before sending. PUT and DELETE are sent as POST with an override header. The static
 * WebApiVersion sets the Accept header for every request. A request without a body goes from
 * RequestGetWebResponse to BeginGetResponse and then OnReplyGetHttpResponse. A request with a body
 * first passes through BeginGetRequestStream and OnReplyGetNetworkStream, which writes the body
 * before asking for the response. HttpObjectState carries each request's data across these
 * asynchronous steps.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.Services.Logs;

namespace Valnebex.Web.Silverlight.Core.Utilities.HTTP
{
    public class HttpUtil
    {
        /// <summary>
        /// Shared by every request. When it is not empty it is appended to the vendor media type in
        /// the Accept header, so the default produces application/vnd.valnebex.viconmobile-v2.0.
        /// Null or empty sends no Accept header.
        /// </summary>
        public static string WebApiVersion { get { return _WebApiVersion; } set { _WebApiVersion = value; } }
        private static string _WebApiVersion = "2.0";
        // response
        public delegate void HttpCallback(WebResponse response, object state);

        //Http request Method types.
        public static string GET = "GET", POST = "POST", DELETE = "DELETE", PUT = "PUT";
        /// <summary>
        /// Convenience overload that issues a GET without a body. The method-string overload builds
        /// the URI and headers.
        /// </summary>
        public static bool RequestGetWebResponse(string uri, Dictionary<string, string> headers, HttpCallback callback, object state)
        {
            return RequestGetWebResponse(uri, HttpUtil.GET, headers, callback, state);
        }

        /// <summary>
        /// Returns true once the request has been started. It returns false only when
        /// BeginGetResponse throws straight away, and in that case the callback is never invoked. A
        /// true result says nothing about the HTTP outcome, which arrives later through the
        /// callback.
        /// </summary>
        public static bool RequestGetWebResponse(string uri, string method, Dictionary<string, string> headers, HttpCallback callback, object state)
        {
            // Append ValnebexId to URIs that need authentication.
            if(method != POST || !uri.Contains("session"))
            {
                // Every request except a POST to a URI containing "session" gets the session id,
                // unless the URI already has one or no master view model exists. Example: /sites
                // becomes /sites?valnebex_id=<id>, while /sites?x=1 becomes
                // /sites?x=1&valnebex_id=<id>.
                if (!uri.Contains("valnebex_id")) {
                    var masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                    if (masterViewModel != null) {
                        if(uri.Contains("?"))
                            uri = uri + "&valnebex_id=" + masterViewModel.SessionValnebexId;
                        else
                            uri = uri + "?valnebex_id=" + masterViewModel.SessionValnebexId;
                    }
                }
            }
            
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

            // PUT and DELETE go out as POST, so the server sees the intended verb only through the
            // X-HTTP-Method-Override header.
            if(method == PUT || method == DELETE) {
                request.Headers["X-HTTP-Method-Override"] = method;
                request.Method = "POST";
            }
            else {
                request.Method = method;
            }
            // No body: a POST says so, or the server refuses it (411).
            if(request.Method == POST)
                request.ContentLength = 0;

            if(!string.IsNullOrEmpty(WebApiVersion))
                request.Accept = "application/vnd.valnebex.viconmobile-v" + WebApiVersion;

            // Caller headers are written last, so a caller key with the same name replaces any
            // header set above, including the method override.
            if (headers != null)
            {
                foreach (string key in headers.Keys)
                {
                    request.Headers[key] = headers[key];
                }
            }

            // The static completion handler can reach the request, caller state and callback only
            // through this object passed as AsyncState.
            HttpObjectState objectState = new HttpObjectState { Request = request, State = state, Callback = callback };
            try
            {
                request.BeginGetResponse(new AsyncCallback(OnReplyGetHttpResponse), objectState);
            }
            catch (Exception exception)
            {
                LogService.LogError("RequestGetWebResponse: BeginGetResponse threw - " + exception.Message);
                if (exception.InnerException != null)
                {
                    LogService.LogError("RequestGetWebResponse: Inner exception - " + exception.InnerException);
                }
                return false;
            }

            // Logged only after the request has started, with the session id masked.
            LogService.LogInfo("RequestGetWebResponse - URI sent - " + MaskSessionId(uri));            
            return true;
        }

        /// <summary>
        /// Overload that can carry a body. It always goes through BeginGetRequestStream, even when
        /// body is null, and returns false only if that call throws straight away.
        /// </summary>
        public static bool RequestGetWebResponse(string uri, string method, string body, Dictionary<string, string> headers, HttpCallback callback, object state)
        {
            // Append ValnebexId to URIs that need authentication.
            if(method != POST || !uri.Contains("session"))
            {
                if(!uri.Contains("valnebex_id")) {
                    var masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                    if(masterViewModel != null) {
                        // With a non-empty body, the session id is added to the body as an extra
                        // name=value field instead of to the URI. A null or empty body falls back
                        // to the query string, as in the other overload.
                        if(string.IsNullOrEmpty(body)) {
                            if(uri.Contains("?"))
                                uri = uri + "&valnebex_id=" + masterViewModel.SessionValnebexId;
                            else
                                uri = uri + "?valnebex_id=" + masterViewModel.SessionValnebexId;
                        }
                        else
                            body = body + "&valnebex_id=" + masterViewModel.SessionValnebexId;
                    }
                }
            }
            
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

            if(method == PUT || method == DELETE) {
                request.Headers["X-HTTP-Method-Override"] = method;
                request.Method = "POST";
            }
            else {
                request.Method = method;
            }

            if(!string.IsNullOrEmpty(WebApiVersion))
                request.Accept = "application/vnd.valnebex.viconmobile-v" + WebApiVersion;

            // Only a null body sets ContentLength to 0; an empty string leaves it unset. The
            // writer in OnReplyGetNetworkStream writes nothing for either.
            if(body == null) {
                request.ContentLength = 0;
            }

            if(headers != null) {
                foreach(string key in headers.Keys) {
                    request.Headers[key] = headers[key];
                }
            }

            HttpObjectState objectState = new HttpObjectState { Request = request, State = state, Body = body, Callback = callback };
            try 
            {
                // "Begin get network stream" here is just our mechanism to send the (optional) body payload as well as the request,
                // although conceptually, we don't strictly need a body.
                // So keeping the same sequence of calls here.
                request.BeginGetRequestStream(new AsyncCallback(OnReplyGetNetworkStream), objectState);
            }
            catch(Exception exception)
            {
                LogService.LogError("RequestGetWebResponse: BeginGetRequestStream threw - " + exception.Message);
                if(exception.InnerException != null)
                {
                    LogService.LogError("BeginGetRequestStream: Inner exception - " + exception.InnerException);
                }
                return false;
            }

            LogService.LogInfo("RequestGetWebResponse - URI sent - " + MaskSessionId(uri));            
            return true;
       }

        // Hides the session id value before a URI is written to the log.
        private static string MaskSessionId(string uri) {
            // Example: a?valnebex_id=abc&b=1 becomes a?valnebex_id=***&b=1. With no later '&',
            // everything after the key is replaced. A URI without the key is returned unchanged.
            const string sessionKey = "valnebex_id=";
            int start = uri.IndexOf(sessionKey, StringComparison.Ordinal);
            if(start < 0)
                return uri;
            start += sessionKey.Length;
            int end = uri.IndexOf('&', start);
            return uri.Substring(0, start) + "***" + (end < 0 ? string.Empty : uri.Substring(end));
        }

        // Request Body
        private static void OnReplyGetNetworkStream(IAsyncResult result) {
            Stream stream;
            StreamWriter streamWriter;

            // Each step that can fail (getting the stream, creating the writer, writing the body)
            // invokes the callback with a null response and stops, so no response is requested.
            HttpObjectState objectState = (HttpObjectState)result.AsyncState;
            try {
                stream = objectState.Request.EndGetRequestStream(result);
            }
            catch {
                RaiseErrorCallback(objectState);
                return;
            }

            try {
                streamWriter = new StreamWriter(stream);
            } catch {
                RaiseErrorCallback(objectState);
                return;
            }

            try {
                streamWriter.Write(objectState.Body);
            } catch {
                RaiseErrorCallback(objectState);
                return;
            }

            // Closing the writer also closes the request stream, which completes the body before
            // BeginGetResponse is called.
            streamWriter.Close();

            // Continue response handling here
            objectState.Request.BeginGetResponse(new AsyncCallback(OnReplyGetHttpResponse), objectState);
        }

        // Response
        private static void OnReplyGetHttpResponse(IAsyncResult result)
        {
            WebResponse Response = null;

            // Shared completion for both overloads. If EndGetResponse throws, the error is logged
            // and the callback still runs, with a null response.
            HttpObjectState objectState = (HttpObjectState)result.AsyncState;

            try 
            {
                Response = objectState.Request.EndGetResponse(result);
            }
            catch(Exception exception){
                LogService.LogError("OnReplyGetHttpResponse: EndGetResponse threw - " + exception.Message);
                if(exception.InnerException != null)
                {
                    LogService.LogError("OnReplyGetHttpResponse: Inner exception - " + exception.InnerException);
                }
            }

            // The response is handed over as it is; nothing here closes it.
            if (objectState.Callback != null)
            {
                objectState.Callback.Invoke(Response, objectState.State);
            }
        }

        /// <summary>
        /// Reports a failure the same way a failed EndGetResponse does: a null response plus the
        /// caller's state.
        /// </summary>
        private static void RaiseErrorCallback(HttpObjectState objectState) {
            if(objectState.Callback != null) {
                objectState.Callback.Invoke(null, objectState.State);
            }
         }

        // state
        private class HttpObjectState
        {
            /// <summary>
            /// Per-request bundle passed as AsyncState through each asynchronous step. Only the
            /// body overload sets Body.
            /// </summary>
            public HttpWebRequest Request { get; set; }
            public object State { get; set; }
            public string Body { get; set; }
            public HttpCallback Callback { get; set; }
        }
    }
}
