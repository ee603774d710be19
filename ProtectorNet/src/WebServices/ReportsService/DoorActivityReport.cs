/*
 * Declares the GET request for door activity over a date range. It narrows the results by door ids
 * and by a list of notification types, and it carries a list of OrderBy entries for sorting.
 */
using ProtectorNet.Data.Models;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Notifications;
using ServiceStack.Common.Web;
using ServiceStack.OrmLite;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/DoorActivity", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class DoorActivityReport : DateRangeReport
    {

        [Description("List of unique door ids.  A null or empty list implies all doors")]
        public IList<int> SelectedDoors { get; set; }
        public List<NotificationType> NotificationTypes { get; set; }
        public List<OrderBy> OrderBy { get; set; }
    }
}
