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
	/// The date range and the TimeZone default come from DateRangeReport. This suffix-free route
	/// and the CSV and HTML subclasses accept the same filters.
	/// </summary>
	[Route("/api/Reports/InputActivity","GET")]
	[LiceningBlockedGetRequestFilter]
	public class InputActivityReport : DateRangeReport
	{
		/// <summary>
		/// The optional list of input ids.  If there are no ids listed, or the list is null
		/// then the report will contain all inputs.
		/// </summary>
		[System.ComponentModel.Description("List of unique input ids.  A null or empty list implies all inputs")]
		public IList<int> SelectedInputs { get; set; }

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
	/// Only the route differs from the base request, and it selects CSV output.
	/// </summary>
	[Route("/api/Reports/InputActivity/CSV","GET")]
	[LiceningBlockedGetRequestFilter]
	public class InputActivityReportCSV : InputActivityReport
	{
	}


	/// <summary>
	/// Only the route differs from the base request, and it selects HTML output.
	/// </summary>
	[Route("/api/Reports/InputActivity/HTML","GET")]
	[LiceningBlockedGetRequestFilter]
	public class InputActivityReportHTML : InputActivityReport
	{
	}


	/// <summary>
	/// Rows are AccessHistory records, shared with the door, floor and action-plan activity
	/// responses.
	/// </summary>
	public class InputActivityReportResponse : ReportResponse<AccessHistory>
	{
	}
}
