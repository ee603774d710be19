/*
 * Elevator configuration report requests: a base DTO with optional partition ids on its own route,
 * plus HTML and CSV subclasses that add only their format routes.
 */
using System.Collections.Generic;
using System.Data.Entity;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.ReportsService
{
	[Route("/api/Reports/DeviceConfiguration/Elevators","GET")]
	[LiceningBlockedGetRequestFilter]
	public class ElevatorConfigurationReport : ReportBase
    {
        /// <summary>
        /// Unlike InputConfigurationReport, this list is not initialized and stays null when
        /// omitted.
        /// </summary>
        public List<int> PartitionIds { get; set; }
	}


	[Route("/api/Reports/DeviceConfiguration/Elevators/HTML","GET")]
	[LiceningBlockedGetRequestFilter]
	public class ElevatorConfigurationReportHtml : ElevatorConfigurationReport
	{
	}


	[Route("/api/Reports/DeviceConfiguration/Elevators/CSV","GET")]
	[LiceningBlockedGetRequestFilter]
	public class ElevatorConfigurationReportCSV : ElevatorConfigurationReport
	{
	}

    /// <summary>
    /// Derives from ReportBase rather than ReportResponse&lt;T&gt;, and carries a plain list of
    /// ElevatorConfigurationEntry rows.
    /// </summary>
    public class ElevatorConfigurationResponse : ReportBase
    {
        public List<ElevatorConfigurationEntry> Results { get; set; }
    }
}
