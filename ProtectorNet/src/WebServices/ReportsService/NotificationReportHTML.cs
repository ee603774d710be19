/*
 * Exposes the notification report request at a GET HTML route, with the same admin restriction.
 */
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [RequiresSysAdmin]
    [Route("/api/Reports/Notifications/HTML", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class NotificationReportHTML : NotificationReport
    {
    }
}
