/*
 * Paged request for output configuration rows, filtered by partition ids.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/DeviceConfiguration/Outputs", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class OutputConfigurationReport : ReportBase
    {
        [DataMember(Order = 1)]
        public List<int> PartitionIds { get; set; }

        public OutputConfigurationReport()
        {
            // The list starts empty rather than null, though a later assignment may replace it.
            PartitionIds = new List<int>();
        }
    }
}
