/*
 * HTML and CSV route DTOs for the administrative log report. Both inherit their filters from
 * AdministrativeReport and carry RequiresSysAdmin. Their response wraps AdministrativeLogEntry
 * rows in the paged ReportResponse shape.
 */
using System.Collections.Generic;
using System.Data.Entity;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.ReportsService
{
	[RequiresSysAdmin]
	[Route("/api/Reports/AdministrativeLog/HTML", "GET")]
	[LiceningBlockedGetRequestFilter]
	public class AdministrativeReportHTML : AdministrativeReport
	{
	}


	[RequiresSysAdmin]
	[Route("/api/Reports/AdministrativeLog/CSV", "GET")]
	[LiceningBlockedGetRequestFilter]
	public class AdministrativeReportCSV : AdministrativeReport
	{
	}


	public class AdministrativeReportResponse : ReportResponse<AdministrativeLogEntry>
	{
		/// <summary>
		/// Passes the paging values and rows through to the base constructor unchanged.
		/// </summary>
		public AdministrativeReportResponse(int totalPages, int currentPage, int pageSize, List<AdministrativeLogEntry> results) : base(totalPages, currentPage, pageSize, results)
		{
		}

		/// <summary>
		/// Declaring the paging constructor would remove the implicit parameterless one, so it is
		/// declared explicitly.
		/// </summary>
		public AdministrativeReportResponse()
		{
		}
	}
}
