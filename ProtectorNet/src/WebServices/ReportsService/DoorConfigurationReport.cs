/*
 * Door configuration report requests: a base DTO with optional partition ids on its own route,
 * plus HTML and CSV subclasses that only add routes.
 */
using System.Collections.Generic;
using System.Data.Entity;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.ReportsService
{
	[Route("/api/Reports/DeviceConfiguration/Doors","GET")]
	[LiceningBlockedGetRequestFilter]
	public class DoorConfigurationReport : ReportBase
    {
        /// <summary>
        /// No default is set here, so the list is null when the request leaves it out.
        /// </summary>
        public List<int> PartitionIds { get; set; }
	}


	[Route("/api/Reports/DeviceConfiguration/Doors/HTML","GET")]
	[LiceningBlockedGetRequestFilter]
	public class DoorConfigurationReportHtml : DoorConfigurationReport
	{
	}


	[Route("/api/Reports/DeviceConfiguration/Doors/CSV","GET")]
	[LiceningBlockedGetRequestFilter]
	public class DoorConfigurationReportCSV : DoorConfigurationReport
	{
	}

    /// <summary>
    /// Derives from ReportBase rather than ReportResponse&lt;T&gt;, which the activity reports use,
    /// and adds a plain list of DoorConfigurationEntry rows.
    /// </summary>
    public class DoorConfigurationResponse : ReportBase
    {
        public List<DoorConfigurationEntry> Results { get; set; }
    }


}
