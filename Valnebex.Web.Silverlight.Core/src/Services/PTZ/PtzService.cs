/*
 * Sends one PTZ command to a camera's stream resource as an HTTP PUT and announces the reply
 * through the static PerformPtzActionCompleted event. The body is form-encoded; for example
 * command value 3 with params 10 and 0 on camera 42 sends PUT <BasicUrl>stream/42 with
 * ptz-action=3&param1=10&param2=0. The reply handler never inspects the response, so the event
 * only signals that a reply came back.
 */
using System;
using System.Net;

using System.Windows.Threading;

using Valnebex.Web.Silverlight.Core.DomainModel.PTZ;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;

namespace Valnebex.Web.Silverlight.Core.Services.PTZ
{
    public class PtzService
    {
        public static event EventHandler PerformPtzActionCompleted;  

        public static void RequestPerformPtzAction(ulong nCameraContext, PtzCommandEnum eCommand, ulong nParam1, ulong nParam2)
        {
            string sURL = string.Format("{0}stream/{1}", SourceHost.BasicUrl, nCameraContext);
            string sData = string.Format("ptz-action={0}&param1={1}&param2={2}", (ulong)eCommand, nParam1, nParam2);

            HttpUtil.RequestGetWebResponse(sURL, HttpUtil.PUT, sData, null, OnReplyPerformPtzAction, null);
        }

        private static void OnReplyPerformPtzAction(WebResponse webResponse, object state)
        {
            if (PerformPtzActionCompleted != null)
            {
                PerformPtzActionCompleted(null, new EventArgs());
            }
        }
    }
}
