/*
 * Fetches a camera's masking settings over HTTP and reports the outcome through the static
 * RequestMaskingCompleted event. RequestCameraMaskingSettings starts the GET, and
 * OnReplyGetCameraMasking parses the reply into GetCameraMaskingResponseData and builds the event
 * args. The event is then raised through a dispatcher synchronization context.
 */
using System;
using System.Net;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;

namespace Valnebex.Web.Silverlight.Core.Services.Settings
{
    public static class SettingsService
    {
        public static event EventHandler<RequestCameraMaskingAsyncEventArgs> RequestMaskingCompleted;

        public static void RequestCameraMaskingSettings(string uri, object device)
        {
            string url = string.Format("{0}camera/{1}/masking", SourceHost.BasicUrl, uri);

            // The device travels as the request state and comes back in the event args, which lets
            // a handler tell replies apart.
            HttpUtil.RequestGetWebResponse(url, null, OnReplyGetCameraMasking, device);
        }

        private static void OnReplyGetCameraMasking(WebResponse response, object state)
        {
            var wrappedResult = ResponseHelper.GetResponseFromWebResponse(response, typeof(GetCameraMaskingResponseData)) as GetCameraMaskingResponseData;

            RequestCameraMaskingAsyncEventArgs args;
            // An unreadable reply and a nonzero Result both end as args with null masking and an
            // Exception set.
            if (wrappedResult == null || wrappedResult.Header.Result != 0)
            {
                args = new RequestCameraMaskingAsyncEventArgs(state, null) { Exception = new Exception() };
            }
            else
            {
                args = new RequestCameraMaskingAsyncEventArgs(state, wrappedResult.Data.Masking);
            }

            // Send waits until the handlers have run on the dispatcher's thread.
            _synchronizationContext.Send(delegate
            {
                RaiseRequestCameraMaskingCompleted(args);
            }, null);
        }

        private static void RaiseRequestCameraMaskingCompleted(RequestCameraMaskingAsyncEventArgs e)
        {
            // With no subscribers nothing is raised. The sender is null because the class is
            // static.
            if (RequestMaskingCompleted != null)
                RequestMaskingCompleted(null, e);
        }

        private static readonly DispatcherSynchronizationContext
            _synchronizationContext = new DispatcherSynchronizationContext();
    } 
}
