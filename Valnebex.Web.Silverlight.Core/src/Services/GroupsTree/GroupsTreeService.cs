/*
 * Fetches the group list, and the devices of one group, by HTTP GET from paths under
 * SourceHost.BasicUrl, and turns the replies into events. Each public Request method only starts
 * the call through HttpUtil.RequestGetWebResponse and then returns. The matching OnReply callback
 * parses the WebResponse with ResponseHelper and checks it with IsResponseOk. It then hands the
 * outcome to SendToUiThread, so that handlers run on the UI thread. The event-args types at the
 * end carry the parsed Cluster or LiveDeviceCollection to subscribers.
 */
using System;
using System.Net;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.DomainModel.Groups;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Services.LiveTree;

namespace Valnebex.Web.Silverlight.Core.Services.GroupsTree
{
    /// <summary>
    /// Each request raises either RequestFailed or its own completed event on the UI thread; a
    /// group's devices reply carries the group's URI, the failures carry no state.
    /// </summary>
    public static class GroupsTreeService
    {
        /// <summary>
        /// Shared by both requests, so a handler cannot tell from this event alone which of the two
        /// failed.
        /// </summary>
        public static event EventHandler<RequestFailedEventArgs> RequestFailed;
        public static event EventHandler<RequestGroupsEventArgs> RequestGroupsCompleted;
        public static event EventHandler<RequestGroupDevicesEventArgs> RequestGroupDevicesCompleted;

        

        #region request group list
        public static void RequestGetListOfGroups()
        {
            // The format inserts no separator after the base, so BasicUrl has to end with a slash
            // for the path to come out as base plus groups.
            string URI = string.Format("{0}groups", SourceHost.BasicUrl);
            HttpUtil.RequestGetWebResponse(URI, null, OnReplyGetListOfGroups, null);
        }


        /// <summary>
        /// Runs as the HttpUtil callback; the parsed response is captured by the delegates below
        /// and read later on the UI thread.
        /// </summary>
        private static void OnReplyGetListOfGroups(WebResponse webResponse, object state)
        {
            GetListOfGroupsResponseData response;
            response = ResponseHelper.GetResponseFromWebResponse(webResponse, typeof(GetListOfGroupsResponseData)) as GetListOfGroupsResponseData;
            // When IsResponseOk rejects a null response, the failure delegate passes a failed
            // header in its place.
            if (!ResponseHelper.IsResponseOk(response))
            {
                Execute.Instance.SendToUiThread(
                    delegate
                    {
                        RaiseRequestFailed(RequestFailedEventArgs.Create(response != null && response.Header != null ? response.Header : ResponseHelper.CreateErrorResponse(string.Empty).Header));
                    },
                    null);
                return;
            }

            Execute.Instance.SendToUiThread(
                delegate
                {
                    // Success passes the reply's Data.ClusterCollection, a Cluster, to the
                    // completed event.
                    RaiseRequestGetListOfGroupsCompleted(new RequestGroupsEventArgs(response.Data.ClusterCollection));
                },
                null);
        }

        #endregion request group list



        #region request box list
        public static void RequestGetGroupDevices(string sGroupUri)
        {
            // The group URI is inserted unescaped; for example, group g1 gives the base followed
            // by groups/g1/devices.
            string URI = string.Format("{0}groups/{1}/devices", SourceHost.BasicUrl, sGroupUri);
            // sGroupUri is also passed as the request state, so that the reply callback can report
            // which group it belongs to.
            HttpUtil.RequestGetWebResponse(URI, null, OnReplyGetListOfGroupDevices, sGroupUri);
        }
        private static void OnReplyGetListOfGroupDevices(WebResponse webResponse, object state)
        {
            GetListOfGroupDevicesResponseData response;
            response = ResponseHelper.GetResponseFromWebResponse(webResponse, typeof(GetListOfGroupDevicesResponseData)) as GetListOfGroupDevicesResponseData;
            // Uses the same check and the same fallback header as the group-list reply.
            if (!ResponseHelper.IsResponseOk(response))
            {
                Execute.Instance.SendToUiThread(
                    delegate
                    {
                        RaiseRequestFailed(RequestFailedEventArgs.Create(response != null && response.Header != null ? response.Header : ResponseHelper.CreateErrorResponse(string.Empty).Header));
                    },
                    null);
                return;
            }

            Execute.Instance.SendToUiThread(
                delegate
                {
                    // state is the sGroupUri from RequestGetGroupDevices; the as cast leaves
                    // GroupUri null if the state is not a string.
                    RaiseRequestGetListOfGroupDevicesCompleted(new RequestGroupDevicesEventArgs(response.Data.Devices) { GroupUri = state as string });
                },
                null);
        }
        #endregion request box list




        /// <summary>
        /// Each raise helper does nothing when there are no subscribers, and always passes a null
        /// sender.
        /// </summary>
        private static void RaiseRequestFailed(RequestFailedEventArgs e)
        {
            if (RequestFailed != null)
            {
                RequestFailed(null, e);
            }
        }

        private static void RaiseRequestGetListOfGroupsCompleted(RequestGroupsEventArgs e)
        {
            if (RequestGroupsCompleted != null)
            {
                RequestGroupsCompleted(null, e);
            }
        }
        private static void RaiseRequestGetListOfGroupDevicesCompleted(RequestGroupDevicesEventArgs e)
        {
            if (RequestGroupDevicesCompleted != null)
            {
                RequestGroupDevicesCompleted(null, e);
            }
        }
    }

    public class RequestGroupDevicesEventArgs : EventArgs
    {
        /// <summary>
        /// Starts with an empty device collection; GroupUri stays null until it is set.
        /// </summary>
        public RequestGroupDevicesEventArgs()
            : this(new LiveDeviceCollection())
        {
        }
        public RequestGroupDevicesEventArgs(LiveDeviceCollection devices)
        {
            Devices = devices;
        }
        public LiveDeviceCollection Devices
        {
            get;
            private set;
        }
        /// <summary>
        /// The URI of the group whose devices were requested.
        /// </summary>
        public string GroupUri
        {
            get;
            set;
        }
    }

    public class RequestGroupsEventArgs : EventArgs
    {
        /// <summary>
        /// Supplies a new Cluster, so ClusterCollection is never null when this constructor is
        /// used.
        /// </summary>
        public RequestGroupsEventArgs()
            : this(new Cluster())
        {
        }

        public RequestGroupsEventArgs(Cluster clusterCollection)
        {
            ClusterCollection = clusterCollection;
        }

        public Cluster ClusterCollection
        {
            get;
            private set;
        }
    }

}
