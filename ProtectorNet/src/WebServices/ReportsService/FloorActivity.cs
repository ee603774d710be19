/*
 * HTML and CSV route DTOs for the floor activity report, sharing FloorActivityReport's filters;
 * rows are returned as AccessHistory entries.
 */
using System.Data.Entity;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.ReportsService
{
	[Route("/api/Reports/FloorActivity/CSV", "GET")]
	[LiceningBlockedGetRequestFilter]
	public class FloorActivityReportCSV : FloorActivityReport
	{
	}


	[Route("/api/Reports/FloorActivity/HTML", "GET")]
	[LiceningBlockedGetRequestFilter]
	public class FloorActivityReportHTML : FloorActivityReport
	{
	}


	public class FloorActivityReportResponse : ReportResponse<AccessHistory>
	{
	}
}
