/*
 * Loads a playback tree level by level: sites, the databases of a site, the TxSites of a database
 * and the devices of a TxSite. Only the site list is fetched over HTTP, and
 * OnReplyGetPlaybackSites handles that reply. The other three levels build a fixed XML Response in
 * memory, with the requested id in Header/Context, and parse it at once. Each path checks the
 * parsed header, switches to the UI thread through Execute.Instance.SendToUiThread, and then
 * raises either the shared RequestFailed event or the completed event for that level. For the
 * lower levels, the Context value from the header becomes the parent id in the event args, so
 * handlers can tell which node the result belongs to.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using HttpUtil = Valnebex.Web.Silverlight.Core.Utilities.HTTP.HttpUtil;

namespace Valnebex.Web.Silverlight.Core.Services.PlaybackTree
{
    public static class PlaybackTreeService
    {
        #region Events
        /// <summary>
        /// All four requests share this event, so one handler receives failures from every level of
        /// the tree. Its args are built from a response header.
        /// </summary>
        public static event EventHandler<RequestFailedEventArgs> RequestFailed;

        /// <summary>
        /// Raised on the UI thread with the collection deserialized from Data.Sites. The sender is
        /// always null because the class is static.
        /// </summary>
        public static event EventHandler<RequestPlaybackTreeSitesAsyncEventArgs> RequestPlaybackSitesCompleted;
        public static event EventHandler<RequestPlaybackSiteDatabasesAsyncEventArgs> RequestPlaybackDatabasesCompleted;
        public static event EventHandler<RequestPlaybackTreeTxSitesAsyncEventArgs> RequestPlaybackTxSitesCompleted;
        public static event EventHandler<RequestPlaybackTreeDevicesAsyncEventArgs> RequestPlaybackDevicesCompleted;
        #endregion

        #region Static methods
        /// <summary>
        /// Returns as soon as the request is issued, and the result arrives later through
        /// OnReplyGetPlaybackSites. The URL is plain concatenation with no separator added, so
        /// BasicUrl must already end with one for the result to read BasicUrl + "sites/playback".
        /// </summary>
        public static void RequestPlaybackSitesAsynchronous()
        {
            string sUrl = string.Format("{0}sites/playback", SourceHost.BasicUrl);
            // The last argument is the callback state, which is null here because
            // OnReplyGetPlaybackSites never reads its state.
            HttpUtil.RequestGetWebResponse(sUrl, null, OnReplyGetPlaybackSites, null);
        }

        /// <summary>
        /// The parsing runs synchronously inside this call, and only the event raising is deferred
        /// to the UI thread. The siteId goes into Context and comes back as the event's SiteID:
        /// siteId 7 gives &lt;Context&gt;7&lt;/Context&gt;, which gives SiteID 7.
        /// </summary>
        public static void RequestPlaybackDatabasesAsynchronous(ulong siteId)
        {
            string sReply = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
            sReply += "<Response>";
            sReply += "<Header>";
            sReply += "<Result>0</Result>";
            sReply += "<Description>OK</Description>";
            // This Context element is the only link between the reply and the requesting site.
            // GetListOfPlaybackDatabasesTestReply reads it back into SiteID.
            sReply += string.Format("<Context>{0}</Context>", siteId);
            sReply += "</Header>";
            sReply += "<Data>";
            sReply += "<Databases>";
            sReply += "<Database Name=\"Database_1\" IsArchive=\"true\"   ID=\"1\" />";
            sReply += "<Database Name=\"Database_2\" IsArchive=\"true\"   ID=\"2\" />";
            sReply += "<Database Name=\"Database_3\" IsArchive=\"false\"  ID=\"3\" />";
            sReply += "<Database Name=\"Database_4\" IsArchive=\"false\"  ID=\"2\" />";
            sReply += "</Databases>";
            sReply += "</Data>";
            sReply += "</Response>";

            GetListOfPlaybackDatabasesTestReply(sReply);
        }

        /// <summary>
        /// Works the same way as the database request, but one level down: databaseId is echoed
        /// through Context and becomes DatabaseID in the event args.
        /// </summary>
        public static void RequestPlaybackTxSitesAsynchronous(ulong databaseId)
        {
            string sReply = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
            sReply += "<Response>";
            sReply += "<Header>";
            sReply += "<Result>0</Result>";
            sReply += "<Description>OK</Description>";
            sReply += string.Format("<Context>{0}</Context>", databaseId);
            sReply += "</Header>";
            sReply += "<Data>";
            sReply += "<TxSites>";
            sReply += "<TxSite Name=\"TxSite_1\" ID=\"1\" />";
            sReply += "<TxSite Name=\"TxSite_2\" ID=\"2\" />";
            sReply += "<TxSite Name=\"TxSite_3\" ID=\"3\" />";
            sReply += "<TxSite Name=\"TxSite_4\" ID=\"2\" />";
            sReply += "</TxSites>";
            sReply += "</Data>";
            sReply += "</Response>";

            GetListOfPlaybackTxSitesTestReply(sReply);
        }

        /// <summary>
        /// Same pattern for the device level. The reply lists PlaybackCamera and PlaybackMicrophone
        /// elements under PlaybackDevices, and txSiteId comes back as TxSiteID.
        /// </summary>
        public static void RequestPlaybackDevicesAsynchronous(ulong txSiteId)
        {
            string sReply = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
            sReply += "<Response>";
            sReply += "<Header>";
            sReply += "<Result>0</Result>";
            sReply += "<Description>OK</Description>";
            sReply += string.Format("<Context>{0}</Context>", txSiteId);
            sReply += "</Header>";
            sReply += "<Data>";
            sReply += "<PlaybackDevices>";
            sReply += "<PlaybackCamera Name=\"Camera_1\" Uri=\"/Kollector_1/Camera_1\" />";
            sReply += "<PlaybackCamera Name=\"Camera_2\" Uri=\"/Kollector_1/Camera_2\" />";
            sReply += "<PlaybackMicrophone Name=\"Microphone_1\" Uri=\"/Kollector_1/Microphone_1\"/>";
            sReply += "</PlaybackDevices>";
            sReply += "</Data>";
            sReply += "</Response>";

            GetListOfPlaybackDevicesTestReply(sReply);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Deserializes a reply string into the sites response type. Only a parsed reply with a
        /// header whose Result is 0 reaches the completed event. Any other case takes the failure
        /// branch.
        /// </summary>
        static void GetListOfPlaybackSitesTestReply(string sReply)
        {
            GetListOfPlaybackSitesRespose reply = ResponseHelper.GetResponseFromString(sReply, typeof(GetListOfPlaybackSitesRespose)) as GetListOfPlaybackSitesRespose;
            if(reply == null || reply.Header == null || reply.Header.Result != 0)
            {
                // Both branches post to the UI thread, so subscribers can update UI elements
                // directly. The lambda captures reply and ignores its param argument.
                Execute.Instance.SendToUiThread((param) =>
                {
                    RaiseRequestFailed(RequestFailedEventArgs.Create(reply.Header));
                }, null);

                // This return keeps a failed reply from also raising the completed event.
                return;
            }

            Execute.Instance.SendToUiThread(param => RaiseRequestSitesCompleted(new RequestPlaybackTreeSitesAsyncEventArgs(reply.Data.Sites)), null);
        }

        /// <summary>
        /// Uses the same success rule as the sites parser: the reply must parse, must have a
        /// header, and its Result must be 0.
        /// </summary>
        static void GetListOfPlaybackDatabasesTestReply(string sReply)
        {
            GetListOfPlaybackDatabasesRespose reply = ResponseHelper.GetResponseFromString(sReply, typeof(GetListOfPlaybackDatabasesRespose)) as GetListOfPlaybackDatabasesRespose;
            if (reply == null || reply.Header == null || reply.Header.Result != 0)
            {
                Execute.Instance.SendToUiThread((param) =>
                {
                    RaiseRequestFailed(RequestFailedEventArgs.Create(reply.Header));
                }, null);

                return;
            }

            // The header's Context is cast to ulong and passed as SiteID. This ties the database
            // list back to the siteId given to RequestPlaybackDatabasesAsynchronous.
            Execute.Instance.SendToUiThread(param => RaiseRequestDatabasesCompleted(new RequestPlaybackSiteDatabasesAsyncEventArgs(reply.Data.Databases, (ulong)reply.Header.Context)), null);
        }

        static void GetListOfPlaybackTxSitesTestReply(string sReply)
        {
            GetListOfPlaybackTxSitesRespose reply = ResponseHelper.GetResponseFromString(sReply, typeof(GetListOfPlaybackTxSitesRespose)) as GetListOfPlaybackTxSitesRespose;
            if (reply == null || reply.Header == null || reply.Header.Result != 0)
            {
                Execute.Instance.SendToUiThread((param) =>
                {
                    RaiseRequestFailed(RequestFailedEventArgs.Create(reply.Header));
                }, null);

                return;
            }

            // Context is passed on as DatabaseID, the databaseId that
            // RequestPlaybackTxSitesAsynchronous wrote into the reply.
            Execute.Instance.SendToUiThread(param => RaiseRequestTxSitesCompleted(new RequestPlaybackTreeTxSitesAsyncEventArgs(reply.Data.TxSites, (ulong)reply.Header.Context)), null);
        }

        static void GetListOfPlaybackDevicesTestReply(string sReply)
        {
            GetListOfPlaybackDevicesRespose reply = ResponseHelper.GetResponseFromString(sReply, typeof(GetListOfPlaybackDevicesRespose)) as GetListOfPlaybackDevicesRespose;
            if (reply == null || reply.Header == null || reply.Header.Result != 0)
            {
                Execute.Instance.SendToUiThread((param) =>
                {
                    RaiseRequestFailed(RequestFailedEventArgs.Create(reply.Header));
                }, null);

                return;
            }

            // Context is passed on as the second constructor argument, which the device event args
            // store as TxSiteID.
            Execute.Instance.SendToUiThread(param => RaiseRequestDevicesCompleted(new RequestPlaybackTreeDevicesAsyncEventArgs(reply.Data.PlaybackDevices, (ulong)reply.Header.Context)), null);
        }

        /// <summary>
        /// This is the HTTP callback for the site request. Success is decided by
        /// ResponseHelper.IsResponseOk rather than by an inline header check.
        /// </summary>
        static void OnReplyGetPlaybackSites(WebResponse webResponse, Object state)
        {
            GetListOfPlaybackSitesRespose response = ResponseHelper.GetResponseFromWebResponse(webResponse, typeof(GetListOfPlaybackSitesRespose)) as GetListOfPlaybackSitesRespose;
            if (!ResponseHelper.IsResponseOk(response))
            {
                Execute.Instance.SendToUiThread((param) =>
                {
                    // When the web response could not be turned into a sites response, a header
                    // from ResponseHelper.CreateErrorResponse(String.Empty) is used instead. That
                    // way RequestFailed still gets a header to build its args from.
                    if ( response == null )
                    {
                        RaiseRequestFailed(RequestFailedEventArgs.Create(ResponseHelper.CreateErrorResponse(String.Empty).Header));
                    }
                    else
                    {
                        RaiseRequestFailed(RequestFailedEventArgs.Create(response.Header));
                    }
                }, null);

                return;
            }

            Execute.Instance.SendToUiThread(param => RaiseRequestSitesCompleted(new RequestPlaybackTreeSitesAsyncEventArgs(response.Data.Sites)), null);
        }

        /// <summary>
        /// The null check skips raising the event when nothing is subscribed, which avoids invoking
        /// a null delegate. The other Raise methods follow the same pattern.
        /// </summary>
        private static void RaiseRequestSitesCompleted(RequestPlaybackTreeSitesAsyncEventArgs e)
        {
            if (RequestPlaybackSitesCompleted != null)
            {
                RequestPlaybackSitesCompleted(null, e);
            }
        }

        private static void RaiseRequestFailed(RequestFailedEventArgs e)
        {
            if (RequestFailed != null)
            {
                RequestFailed(null, e);
            }
        }

        private static void RaiseRequestDatabasesCompleted(RequestPlaybackSiteDatabasesAsyncEventArgs e)
        {
            if (RequestPlaybackDatabasesCompleted != null)
            {
                RequestPlaybackDatabasesCompleted(null, e);
            }
        }

        private static void RaiseRequestTxSitesCompleted(RequestPlaybackTreeTxSitesAsyncEventArgs e)
        {
            if (RequestPlaybackTxSitesCompleted != null)
            {
                RequestPlaybackTxSitesCompleted(null, e);
            }
        }

        private static void RaiseRequestDevicesCompleted(RequestPlaybackTreeDevicesAsyncEventArgs e)
        {
            if (RequestPlaybackDevicesCompleted != null)
            {
                RequestPlaybackDevicesCompleted(null, e);
            }
        }

        #endregion
    }


    /// <summary>
    /// The parameterless constructor supplies an empty collection rather than null.
    /// </summary>
    public class RequestPlaybackTreeSitesAsyncEventArgs : EventArgs
    {
        public RequestPlaybackTreeSitesAsyncEventArgs() : this(new PlaybackSiteCollection()) { }
        public RequestPlaybackTreeSitesAsyncEventArgs(PlaybackSiteCollection playbackSiteCollection)
        {
            this.PlaybackSites = playbackSiteCollection;
        }

        public PlaybackSiteCollection PlaybackSites { get; private set; }
    }


    public class RequestPlaybackSiteDatabasesAsyncEventArgs : EventArgs
    {
        public RequestPlaybackSiteDatabasesAsyncEventArgs() : this(new DatabaseCollection()) { }
        public RequestPlaybackSiteDatabasesAsyncEventArgs(DatabaseCollection databases)
        {
            this.Databases = databases;
            // Without a parent id, SiteID defaults to 0.
            this.SiteID = 0;
        }

        public RequestPlaybackSiteDatabasesAsyncEventArgs(DatabaseCollection databases, ulong siteId)
        {
            this.Databases = databases;
            this.SiteID = siteId;
        }

        public DatabaseCollection Databases { get; private set; }
        public UInt64 SiteID { get; private set; }
    }


    public class RequestPlaybackTreeDevicesAsyncEventArgs : EventArgs
    {
        public RequestPlaybackTreeDevicesAsyncEventArgs() : this(new PlaybackDeviceCollection()) { }

        public RequestPlaybackTreeDevicesAsyncEventArgs(PlaybackDeviceCollection devices)
        {
            this.Devices = devices;
            this.TxSiteID = 0;
        }
        /// <summary>
        /// The siteId parameter is stored as TxSiteID. The service passes the Context echoed from a
        /// device request here.
        /// </summary>
        public RequestPlaybackTreeDevicesAsyncEventArgs(PlaybackDeviceCollection devices, ulong siteId)
        {
            this.Devices = devices;
            this.TxSiteID = siteId;
        }

        public PlaybackDeviceCollection Devices { get; private set; }
        public UInt64 TxSiteID { get; private set; }
    }


    public class RequestPlaybackTreeTxSitesAsyncEventArgs : EventArgs
    {
        public RequestPlaybackTreeTxSitesAsyncEventArgs() : this(new TxSiteCollection()) { }
        public RequestPlaybackTreeTxSitesAsyncEventArgs(TxSiteCollection txSites)
        {
            this.TxSites = txSites;
            this.DatabaseID = 0;
        }
        /// <summary>
        /// The databaseId is stored as DatabaseID. GetListOfPlaybackTxSitesTestReply fills it from
        /// the reply header's Context.
        /// </summary>
        public RequestPlaybackTreeTxSitesAsyncEventArgs(TxSiteCollection txSites, ulong databaseId)
        {
            this.TxSites = txSites;
            this.DatabaseID = databaseId;
        }

        public TxSiteCollection TxSites { get; private set; }
        public UInt64 DatabaseID { get; private set; }
    }
}
