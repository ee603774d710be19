/*
 * Exposes the notification report request at a GET CSV route, with the same admin restriction.
 */
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [RequiresSysAdmin]
    [Route("/api/Reports/Notifications/CSV", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class NotificationReportCSV : NotificationReport
    {

    }
}
