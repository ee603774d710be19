/*
 * Input configuration report requests: a base DTO with partition ids on its own route, plus HTML
 * and CSV subclasses that add only their format routes.
 */
using System.Collections.Generic;
using System.Data.Entity;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.ReportsService
{
	[Route("/api/Reports/DeviceConfiguration/Inputs","GET")]
	[LiceningBlockedGetRequestFilter]
	public class InputConfigurationReport : ReportBase
    {
        public List<int> PartitionIds { get; set; }

        /// <summary>
        /// Sets PartitionIds to an empty list, so a request that names no partitions sees an empty
        /// list rather than null. The HTML and CSV subclasses inherit this constructor.
        /// </summary>
        public InputConfigurationReport()
            : base()
        {
            PartitionIds = new List<int>();
        }
	}


	[Route("/api/Reports/DeviceConfiguration/Inputs/HTML","GET")]
	[LiceningBlockedGetRequestFilter]
	public class InputConfigurationReportHtml : InputConfigurationReport
	{
	}


	[Route("/api/Reports/DeviceConfiguration/Inputs/CSV","GET")]
	[LiceningBlockedGetRequestFilter]
	public class InputConfigurationReportCSV : InputConfigurationReport
	{
	}

    /// <summary>
    /// Derives from ReportBase rather than ReportResponse&lt;T&gt;, and carries a plain list of
    /// InputConfigurationEntry rows.
    /// </summary>
    public class InputConfigurationResponse : ReportBase
    {
        public List<InputConfigurationEntry> Results { get; set; }
    }


}
