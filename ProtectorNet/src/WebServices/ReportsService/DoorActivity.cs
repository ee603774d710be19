/*
 * HTML and CSV route DTOs for the door activity report, sharing DoorActivityReport's filters; rows
 * are returned as AccessHistory entries.
 */
using System.Data.Entity;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.ReportsService
{
	[Route("/api/Reports/DoorActivity/CSV","GET")]
	[LiceningBlockedGetRequestFilter]
	public class DoorActivityReportCSV : DoorActivityReport
	{
	}


	[Route("/api/Reports/DoorActivity/HTML","GET")]
	[LiceningBlockedGetRequestFilter]
	public class DoorActivityReportHTML : DoorActivityReport
	{
	}


	public class DoorActivityReportResponse : ReportResponse<AccessHistory>
	{
	}
}
