/*
 * Defines the GET request for a user activity report over the date range inherited from
 * DateRangeReport. The request can be narrowed to selected users and notification types, and
 * sorted by a list of OrderBy entries.
 */
namespace ProtectorNet.WebServices.ReportsService
{
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq.Expressions;

  using ProtectorNet.Notifications;

  using ServiceStack.ServiceHost;
  using ServiceStack.ServiceInterface.ServiceModel;

  [Route("/api/Reports/UserActivity", "GET")]
  [LiceningBlockedGetRequestFilter]
  public class UserActivityReport : DateRangeReport
  {
    [System.ComponentModel.Description("List of unique user ids.  A null or empty list implies all users")]
    public IList<int> SelectedUsers { get; set; }
    public List<NotificationType> NotificationTypes { get; set; }
    /// <summary>
    /// A list, so the results can be sorted by more than one key.
    /// </summary>
    public List<OrderBy> OrderBy { get; set; }
  }
}
