/*
 * Date range request for output activity, narrowed by output ids and notification types and sorted
 * by OrderBy keys.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtectorNet.Notifications;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/OutputActivity", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class OutputActivityReport : DateRangeReport
    {
        [DataMember(Order = 1)]
        [System.ComponentModel.Description("List of unique output ids.  A null or empty list implies all outputs")]
        public IList<int> SelectedOutputs { get; set; }

        [DataMember(Order = 2)]
        public List<NotificationType> NotificationTypes { get; set; }

        /// <summary>
        /// Order skips from 2 to 4; Order sets only serialization sequence. There is no
        /// constructor, so all three lists start null.
        /// </summary>
        [DataMember(Order = 4)]
        public List<OrderBy> OrderBy { get; set; }
    }
}
