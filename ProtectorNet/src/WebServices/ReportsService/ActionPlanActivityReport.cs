using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Expressions;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.ReportsService
{
	/// <summary>
	/// Inherits StartDate and StopDate, both required, and TimeZone, which defaults to the server's
	/// zone. This route has no format suffix, while the CSV and HTML subclasses add their own
	/// routes.
	/// </summary>
	[Route("/api/Reports/ActionPlanActivity","GET")]
	[LiceningBlockedGetRequestFilter]
	public class ActionPlanActivityReport : DateRangeReport
	{
		/// <summary>
		/// The optional list of action plans ids.  If there are no ids listed, or the list is null
		/// then the report will contain all action plans.
		/// </summary>
		[System.ComponentModel.Description("List of unique input ids.  A null or empty list implies all inputs")]
		public IList<int> SelectedActionPlans { get; set; }

		/// <summary>
		/// Notifciation types to filter against.  If null or empty, then all types will be used.
		/// </summary>
		public List<NotificationType> NotificationTypes { get; set; }

		/// <summary>
		/// Order by collection to use when report is generated.  Default will order by event timestamp ascending.
		/// </summary>
		/// <value>The order by.</value>
		public List<OrderBy> OrderBy { get; set; }		
	}


	/// <summary>
	/// Adds no fields; only the route selects CSV output.
	/// </summary>
	[Route("/api/Reports/ActionPlanActivity/CSV","GET")]
	[LiceningBlockedGetRequestFilter]
	public class ActionPlanActivityReportCSV : ActionPlanActivityReport
	{
	}


	/// <summary>
	/// Adds no fields; only the route selects HTML output.
	/// </summary>
	[Route("/api/Reports/ActionPlanActivity/HTML","GET")]
	[LiceningBlockedGetRequestFilter]
	public class ActionPlanActivityReportHTML : ActionPlanActivityReport
	{
	}


	/// <summary>
	/// Rows are AccessHistory records, the same type the other activity reports return.
	/// </summary>
	public class ActionPlanActivityReportResponse : ReportResponse<AccessHistory>
	{
	}
}
