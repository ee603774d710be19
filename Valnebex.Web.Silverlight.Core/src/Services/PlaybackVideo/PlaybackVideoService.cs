/*
 * Sends PUT requests to the stream/{deviceContext} resource, either to play with a given step,
 * speed and start time or to pause, and reports each outcome through a static delegate event. Each
 * request stores its arguments in a private PlaybackRequestInfo and passes it as the callback
 * state, so the reply handler can report the device and settings it was sent for. The request
 * methods return true right after dispatch. Whether a request worked is known only from the
 * bSuccess flag of the event.
 */
using System;
using System.Net;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
using HttpUtil = Valnebex.Web.Silverlight.Core.Utilities.HTTP.HttpUtil;

namespace Valnebex.Web.Silverlight.Core.Services.PlaybackVideo
{
    public class PlaybackVideoService
    {
        /// <summary>
        /// nDviceContext, nPlayStep and nPlaySpeed come from the original request, carried in
        /// PlaybackRequestInfo, and are not read from the reply.
        /// </summary>
        public delegate void PlayCompletedEventHandler(bool bSuccess, UInt64 nDviceContext, int nPlayStep, uint nPlaySpeed);
        public delegate void PauseCompletedEventHandler(bool bSuccess, UInt64 nDviceContext);

        #region Events
        public static event PlayCompletedEventHandler PlayCompleted;
        public static event PauseCompletedEventHandler PauseCompleted;
        #endregion

        #region Static methods
        /// <summary>
        /// Example: deviceContext 5, playStep 1, playSpeed 2 and timestamp 1000 give the URL
        /// BasicUrl + "stream/5" with the body
        /// "state=Play&amp;step=1&amp;speed=2&amp;starttime=1000". The method returns true no
        /// matter how the request turns out.
        /// </summary>
        public static bool RequestChangePlaybackSpeed(UInt64 deviceContext, int playStep, uint playSpeed, UInt64 timestamp)
        {
            string sUrl = string.Format("{0}stream/{1}", SourceHost.BasicUrl, deviceContext);
            string param = string.Format("state=Play&step={0}&speed={1}&starttime={2}", playStep, playSpeed, timestamp);

            // Timestamp is not stored, so PlayCompleted cannot report the start time.
            PlaybackRequestInfo info = new PlaybackRequestInfo() {
                DeviceContext = deviceContext,
                PlayStep = playStep,
                PlaySpeed = playSpeed
            };
            HttpUtil.RequestGetWebResponse(sUrl, HttpUtil.PUT, param, null, OnReplyChangePlaybackSpeed, info);
            return true;
        }

        /// <summary>
        /// info is cast from the state passed by RequestChangePlaybackSpeed. bSuccess reflects only
        /// ResponseHelper.IsResponseOk.
        /// </summary>
        static void OnReplyChangePlaybackSpeed(WebResponse webResponse, object state)
        {
            PlaybackRequestInfo info = state as PlaybackRequestInfo;

            Response response = ResponseHelper.GetResponseFromWebResponse(webResponse);
            bool bSuccess = ResponseHelper.IsResponseOk(response);

            // The event is raised directly from this callback, without the UI-thread posting that
            // PlaybackTreeService uses.
            if (PlayCompleted != null)
            {
                PlayCompleted(bSuccess, info.DeviceContext, info.PlayStep, info.PlaySpeed);
            }
        }
        
        /// <summary>
        /// Only the state is sent. A pause carries no step, speed or start time, so info holds just
        /// the device context.
        /// </summary>
        public static bool RequestPausePlayback(UInt64 deviceContext)
        {
            string sUrl = string.Format("{0}stream/{1}", SourceHost.BasicUrl, deviceContext);
            string param = "state=Pause";

            PlaybackRequestInfo info = new PlaybackRequestInfo() {
                DeviceContext = deviceContext
            };
            HttpUtil.RequestGetWebResponse(sUrl, HttpUtil.PUT, param, null, OnReplyPausePlayback, info);
            return true;
        }

        static void OnReplyPausePlayback(WebResponse webResponse, object state)
        {
            PlaybackRequestInfo info = state as PlaybackRequestInfo;

            Response response = ResponseHelper.GetResponseFromWebResponse(webResponse);
            bool bSuccess = ResponseHelper.IsResponseOk(response);

            if (PauseCompleted != null)
            {
                PauseCompleted(bSuccess, info.DeviceContext);
            }
        }
        #endregion


        /// <summary>
        /// Carries the request arguments to the reply handler through the HTTP callback's state
        /// object.
        /// </summary>
        private class PlaybackRequestInfo
        {
            public UInt64 DeviceContext { get; set;  }
            public int PlayStep { get; set; }
            public uint PlaySpeed { get; set; }

        }
    }
}
