/*
 * Delivers alarm lists to subscribers through two static events, which are raised on the UI thread
 * via Execute.Instance.SendToUiThread. RequestAlarmsAsynchronous builds a fixed XML reply in code
 * and passes it straight to GetListOfAlarmsTestReply. That method parses the reply with
 * ResponseHelper into AlarmsResponseData and raises either RequestFailed or
 * RequestAlarmsCompleted. HttpWebRequest_RequestAlarmsCompleted applies the same success test to a
 * reply read from an IAsyncResult. Handlers always receive a null sender, because the events are
 * static and shared by every caller.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.DomainModel.Groups;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
using Valnebex.Web.Silverlight.Core.DomainModel.Alarms;

namespace Valnebex.Web.Silverlight.Core.Services.Alarms
{
    /// <summary>
    /// Carries the parsed alarms to RequestAlarmsCompleted handlers.
    /// </summary>
    public class RequestAlarmsAsyncEventArgs : EventArgs
    {
        /// <summary>
        /// Gives an empty collection rather than null, so handlers can enumerate Alarms without a
        /// null check.
        /// </summary>
        public RequestAlarmsAsyncEventArgs()
            : this(new AlarmCollection())
        {
        }

        public RequestAlarmsAsyncEventArgs(AlarmCollection alarmCollection)
        {
            Alarms = alarmCollection;
        }

        public AlarmCollection Alarms
        {
            get;
            private set;
        }
    }

    public static class AlarmService
    {
        public static event EventHandler<RequestAlarmsAsyncEventArgs> RequestAlarmsCompleted;
        public static event EventHandler<RequestFailedEventArgs> RequestFailed;

        /// <summary>
        /// No request leaves the process: the reply is assembled here and parsed on the calling
        /// thread, and only the raising of the events is handed to the UI thread.
        /// </summary>
        public static void RequestAlarmsAsynchronous()
        {
            // The reply has a Header whose Result of 0 marks success, and a Data element with five
            // identical Alarm elements, so a successful parse yields five alarms.
            string sResponse = "";
            sResponse += "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
            sResponse += "<Response>";

            sResponse += "<Header>";
            sResponse += "<Result>0</Result>";
            sResponse += "<Description>OK</Description>";
            sResponse += "<Context>1234</Context>";
            sResponse += "</Header>";

            sResponse += "<Data>";
            sResponse += "<Alarms>";

            sResponse += "<Alarm AlarmType=\"External\" AlarmValue=\"1234\" SiteName=\"Kollector_1\" DeviceName=\"Camera_1\" LocalTime=\"2009-11-16T15:48:33.000\" RemoteTime=\"2009-11-16T13:48:33.000\" TimeZoneId=\"0\" />";
            sResponse += "<Alarm AlarmType=\"External\" AlarmValue=\"1234\" SiteName=\"Kollector_1\" DeviceName=\"Camera_1\" LocalTime=\"2009-11-16T15:48:33.000\" RemoteTime=\"2009-11-16T13:48:33.000\" TimeZoneId=\"0\" />";
            sResponse += "<Alarm AlarmType=\"External\" AlarmValue=\"1234\" SiteName=\"Kollector_1\" DeviceName=\"Camera_1\" LocalTime=\"2009-11-16T15:48:33.000\" RemoteTime=\"2009-11-16T13:48:33.000\" TimeZoneId=\"0\" />";
            sResponse += "<Alarm AlarmType=\"External\" AlarmValue=\"1234\" SiteName=\"Kollector_1\" DeviceName=\"Camera_1\" LocalTime=\"2009-11-16T15:48:33.000\" RemoteTime=\"2009-11-16T13:48:33.000\" TimeZoneId=\"0\" />";
            sResponse += "<Alarm AlarmType=\"External\" AlarmValue=\"1234\" SiteName=\"Kollector_1\" DeviceName=\"Camera_1\" LocalTime=\"2009-11-16T15:48:33.000\" RemoteTime=\"2009-11-16T13:48:33.000\" TimeZoneId=\"0\" />";

            sResponse += "</Alarms>";
            sResponse += "</Data>";
            sResponse += "</Response>";

            GetListOfAlarmsTestReply(sResponse);
        }

        # region request alarm list
        private static void GetListOfAlarmsTestReply(string sReply)
        {
            // The as cast yields null if the parser returns nothing or another type, and the check
            // below treats that as failure.
            AlarmsResponseData response = ResponseHelper.GetResponseFromString(sReply, typeof(AlarmsResponseData)) as AlarmsResponseData;
            // A null response or header also enters this branch, and the failure delegate then
            // passes a failed header in their place, so failure handlers are notified in every
            // case.
            if (response == null || response.Header == null || response.Header.Result != 0)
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
                    // The collection from the parsed Data element is handed over as is, without
                    // being copied.
                    RaiseRequestAlarmsCompleted(new RequestAlarmsAsyncEventArgs(response.Data.Alarms));
                },
                null);
        }
        #endregion request alarm list

        /// <summary>
        /// Applies the same success test as GetListOfAlarmsTestReply, but to a reply taken from a
        /// completed asynchronous web request.
        /// </summary>
        private static void HttpWebRequest_RequestAlarmsCompleted(IAsyncResult result)
        {
            AlarmsResponseData response = ResponseHelper.GetResponseFromAsyncResult(result, typeof(AlarmsResponseData)) as AlarmsResponseData;
            if (response == null || response.Header == null || response.Header.Result != 0)
            {
                Execute.Instance.SendToUiThread(
                    delegate
                    {
                        RaiseRequestFailed(RequestFailedEventArgs.Create(response.Header));
                    },
                    null);
                return;
            }

            Execute.Instance.SendToUiThread(
                delegate
                {
                    RaiseRequestAlarmsCompleted(new RequestAlarmsAsyncEventArgs(response.Data.Alarms));
                },
                null);
        }

        /// <summary>
        /// The null check makes raising a no-op when nobody has subscribed; the sender is null
        /// because the event is static.
        /// </summary>
        private static void RaiseRequestAlarmsCompleted(RequestAlarmsAsyncEventArgs e)
        {
            if (RequestAlarmsCompleted != null)
            {
                RequestAlarmsCompleted(null, e);
            }
        }

        private static void RaiseRequestFailed(RequestFailedEventArgs e)
        {
            if (RequestFailed != null)
            {
                RequestFailed(null, e);
            }
        }
    }

}
