/*
 * Fetches the Live Tree's sites, and the devices of one site, from the server over HTTP GET and
 * reports each outcome through static events. A request method builds its URL from
 * SourceHost.BasicUrl and hands it to HttpUtil with a reply callback. The callback deserializes
 * the body into a typed response, checks its header, and queues either a completion event or
 * RequestFailed onto the UI thread with Execute.Instance.SendToUiThread. The only shared state is
 * the three static events, so callers must subscribe before making a request, and a reply carries
 * no link back to the call that made it.
 */
using System;
using System.IO;
using System.Net;
using System.Resources;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
using System.Windows.Threading;

namespace Valnebex.Web.Silverlight.Core.Services.LiveTree
{
    /// <summary>
    /// Provides service that gives all content of Live Tree structure
    /// </summary>
    public static class LiveTreeService
    {
        #region Public Members

        /// <summary>
        /// raised when all sites has been requested by <see cref="RequestSitesAsynchronous"/> routine
        /// </summary>
        public static event EventHandler<RequestLiveSitesAsyncEventArgs> RequestSitesCompleted;

        /// <summary>
        /// raised when all devices of site has been requested by <see cref="RequestSiteDevicesAsynchronous"/> routine
        /// </summary>
        public static event EventHandler<RequestLiveSiteDevicesAsyncEventArgs> RequestDevicesCompleted;

        /// <summary>
        /// raised when error has been occurred during Live Tree service work
        /// </summary>
        public static event EventHandler<RequestFailedEventArgs> RequestFailed;

        /// <summary>
        /// Request all sites in system that is connected to this server asynchronously
        /// </summary>
        public static void RequestSitesAsynchronous(string valnebex_id)
        {
            // BasicUrl is followed directly by "sites", so it must already end with the path
            // separator.
            string url = string.Format(@"{0}sites", SourceHost.BasicUrl);
            // The id is appended as given, and only when it is non-empty; for example id "abc"
            // yields <BasicUrl>sites?valnebex_id=abc, while null or "" leaves the bare sites URL.
            if (!string.IsNullOrEmpty(valnebex_id))
            {
                url += "?valnebex_id=" + valnebex_id;
            }

            // Both the second argument and the state are null; the reply is handled in
            // OnReplyGetListOfSites.
            HttpUtil.RequestGetWebResponse(
                url,
                null,
                OnReplyGetListOfSites,
                null);
        }

        /// <summary>
        /// Request all devices of defined site in system that is connected to this server asynchronously
        /// </summary>
        /// <param name="name">site name</param>
        /// <param name="id">site context</param>
        public static void RequestSiteDevicesAsynchronous(string name, ulong id)
        {
            // Name and context are placed in the path and query as given; for example name "north"
            // and id 7 give <BasicUrl>sites/north/devices?context=7.
            string url = string.Format(@"{0}sites/{1}/devices?context={2}", 
                SourceHost.BasicUrl, 
                name,
                id);

            // OnReplyGetListOfDevices reads the site context back from the response header, not
            // from the arguments of this call.
            HttpUtil.RequestGetWebResponse(
                url, 
                null, 
                OnReplyGetListOfDevices,
                null);
        }
        #endregion

        #region Private members

        /// <summary>
        /// Runs the sites reply path on a raw string instead of a WebResponse, using the string
        /// overload of ResponseHelper.GetResponseFromString.
        /// </summary>
        private static void GetListOfSitesTestReply(string sReply)
        {
            // it's test routine

            // serialize response
            GetListOfSitesResponse response = ResponseHelper.GetResponseFromString(sReply, typeof(GetListOfSitesResponse)) as GetListOfSitesResponse;
            // A null result covers both a failed parse and an object of another type, which the as
            // cast turns into null; in either case a synthetic Failed header takes its place, so
            // the failure branch always has a header to report.
            if (response == null || response.Header == null)
            {
                response = new GetListOfSitesResponse() { Header = new Header() { Result = (int) ReportResults.Failed, Description = "Failed to retrieve list of sites" } };
            }

            // report results
            if (response.Header.Result != (int) ReportResults.Success)
            {
                // The lambda ignores its parameter; raising the event on the UI thread lets
                // handlers touch UI objects directly.
                Execute.Instance.SendToUiThread(param => RaiseRequestFailed(RequestFailedEventArgs.Create(response.Header)), null);
            }
            else
            {
                Execute.Instance.SendToUiThread(param => RaiseRequestSitesCompleted(new RequestLiveSitesAsyncEventArgs(response.Data.Sites)), null);
            }
        }

        /// <summary>
        /// Follows the same string-driven path as GetListOfSitesTestReply, but for a site's device
        /// list.
        /// </summary>
        private static void GetListOfDevicesTestReply(string sReply)
        {
            // it's test routine

            // serialize response
            GetDeviceListResponse response = ResponseHelper.GetResponseFromString(sReply, typeof (GetDeviceListResponse)) as GetDeviceListResponse;

            // When parsing returns null, the failure lambda gets a failed header in its place.
            if (response == null || response.Header == null || response.Header.Result != (int) ReportResults.Success)
            {
                // A header that did arrive is reported unchanged, which keeps the server's Result
                // and Description.
                Header failedHeader = (response != null && response.Header != null) ? response.Header : new Header() { Result = (int) ReportResults.Failed, Description = "Failed to retrieve list of devices" };
                Execute.Instance.SendToUiThread(param => RaiseRequestFailed(RequestFailedEventArgs.Create(failedHeader)), null);
            }
            else
            {
                // report results
                Execute.Instance.SendToUiThread(param => RaiseRequestDevicesCompleted(new RequestLiveSiteDevicesAsyncEventArgs(response.Data.Devices, (ulong)response.Header.Context)), null);
            }
        }

        /// <summary>
        /// This is the HttpUtil callback for the sites request; its state argument is not used.
        /// </summary>
        private static void OnReplyGetListOfSites(WebResponse webResponse, object state)
        {
            // serialize response
            GetListOfSitesResponse response = ResponseHelper.GetResponseFromWebResponse(webResponse, typeof(GetListOfSitesResponse)) as GetListOfSitesResponse;

            // report results
            if (!ResponseHelper.IsResponseOk(response))
            {
                // The header is chosen here, before the lambda is queued, so the UI thread gets a
                // non-null header even when the response object itself is null.
                Header failedHeader = (response != null && response.Header != null) ? response.Header : new Header() { Result = (int) ReportResults.Failed, Description = "Failed to retrieve list of sites" };
                Execute.Instance.SendToUiThread(param => RaiseRequestFailed(RequestFailedEventArgs.Create(failedHeader)), null);
            }
            else
            {
                // This branch runs only when IsResponseOk held, so Header is present and its
                // Result is Success; response.Data.Sites becomes the reported site list.
                Execute.Instance.SendToUiThread(param => RaiseRequestSitesCompleted(new RequestLiveSitesAsyncEventArgs(response.Data.Sites)), null);
            }
        }

        /// <summary>
        /// Mirrors OnReplyGetListOfSites for devices, with the same substitution of a Failed
        /// header.
        /// </summary>
        private static void OnReplyGetListOfDevices(WebResponse webResponse, object state)
        {
            // serialize response
            GetDeviceListResponse response = ResponseHelper.GetResponseFromWebResponse(webResponse, typeof(GetDeviceListResponse)) as GetDeviceListResponse;

            // report results
            if (!ResponseHelper.IsResponseOk(response))
            {
                Header failedHeader = (response != null && response.Header != null) ? response.Header : new Header() { Result = (int) ReportResults.Failed, Description = "Failed to retrieve list of devices" };
                Execute.Instance.SendToUiThread(param => RaiseRequestFailed(RequestFailedEventArgs.Create(failedHeader)), null);
            }
            else
            {
                // The header's Context is cast to ulong and passed along with the devices, so
                // handlers learn which site the list belongs to.
                Execute.Instance.SendToUiThread(param => RaiseRequestDevicesCompleted(new RequestLiveSiteDevicesAsyncEventArgs(response.Data.Devices, (ulong) response.Header.Context)), null);
            }
        }

        /// <summary>
        /// Each Raise method invokes its event with a null sender because the service is static;
        /// when there are no subscribers the result is dropped.
        /// </summary>
        private static void RaiseRequestSitesCompleted(RequestLiveSitesAsyncEventArgs e)
        {
            if (RequestSitesCompleted != null)
            {
                RequestSitesCompleted(null, e);
            }
        }

        private static void RaiseRequestDevicesCompleted(RequestLiveSiteDevicesAsyncEventArgs e)
        {
            if (RequestDevicesCompleted != null)
            {
                RequestDevicesCompleted(null, e);
            }
        }

        private static void RaiseRequestFailed(RequestFailedEventArgs e)
        {
            if (RequestFailed != null)
            {
                RequestFailed(null, e);
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries the site list of a completed sites request; the parameterless constructor supplies
    /// an empty LiveSiteCollection, so Sites starts non-null.
    /// </summary>
    public class RequestLiveSitesAsyncEventArgs : EventArgs
    {
        public RequestLiveSitesAsyncEventArgs()
            : this(new LiveSiteCollection())
        {
        }

        public RequestLiveSitesAsyncEventArgs(LiveSiteCollection sites)
        {
            Sites = sites;
        }

        public LiveSiteCollection Sites { get; private set; }
    }

}
