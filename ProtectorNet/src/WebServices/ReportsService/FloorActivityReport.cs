/*
 * Declares the GET request for floor activity over a date range. It mirrors the door activity
 * request, taking floor ids in place of door ids along with notification types and OrderBy sort
 * entries.
 */
using ProtectorNet.Data.Models;
using ProtectorNet.Notifications;
using ServiceStack.Common.Web;
using ServiceStack.OrmLite;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/FloorActivity", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class FloorActivityReport : DateRangeReport
    {

        [Description("List of unique floor ids.  A null or empty list implies all floors")]
        public IList<int> SelectedFloors { get; set; }
        public List<NotificationType> NotificationTypes { get; set; }
        public List<OrderBy> OrderBy { get; set; }
    }
}
