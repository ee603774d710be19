/*
 * Request DTOs for the APG device configuration report, one for each output format (HTML and CSV),
 * each carrying an optional list of partition ids. The response type reuses the generic
 * ReportResponse shape with APGDeviceConfigurationItem rows.
 */
using System.Collections.Generic;
using System.Data.Entity;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.ReportsService
{
	[Route("/api/Reports/DeviceConfiguration/APGDevice/HTML", "GET")]
	[LiceningBlockedGetRequestFilter]
	public class APGDeviceConfigurationReportHtml : ReportBase
	{
        /// <summary>
        /// No default is set here, so the list is null when the request leaves it out.
        /// </summary>
        public List<int> PartitionIds { get; set; }
	}


	[Route("/api/Reports/DeviceConfiguration/APGDevice/CSV", "GET")]
	[LiceningBlockedGetRequestFilter]
	public class APGDeviceConfigurationReportCSV : ReportBase
	{
        public List<int> PartitionIds { get; set; }
	}


	public class APGDeviceConfigurationReportResponse : ReportResponse<APGDeviceConfigurationItem> 
	{
	}
}
