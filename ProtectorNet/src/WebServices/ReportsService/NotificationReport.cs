/*
 * Date range request for notifications, restricted to system administrators. It filters by
 * notification type and partition and sorts by a list of OrderBy keys.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtectorNet.Notifications;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [RequiresSysAdmin]
    [Route("/api/Reports/Notifications", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class NotificationReport : DateRangeReport
    {
        [DataMember(Order = 1)]
        public List<NotificationType> NotificationTypes { get; set; }

        [DataMember(Order = 2)]
        public List<OrderBy> OrderBy { get; set; }

        [DataMember(Order = 3)]
        public List<int> Partitions { get; set; }

        public NotificationReport()
        {
            // Only Partitions starts as an empty list; NotificationTypes and OrderBy start null
            // until set.
            Partitions = new List<int>();
        }
    }
}
