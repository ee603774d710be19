/*
 * HTML variant of the panel network request. It derives from ReportBase directly, so it declares
 * its own PartitionIds rather than inheriting them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/DeviceConfiguration/Panels/HTML", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class PanelNetworkConfigurationReportHTML : ReportBase
    {
        [DataMember(Order = 1)]
        public List<int> PartitionIds { get; set; }
    }
}
