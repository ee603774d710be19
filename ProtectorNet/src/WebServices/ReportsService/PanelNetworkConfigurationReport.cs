/*
 * Paged request for panel network configuration filtered by partition ids. With no constructor,
 * the list starts null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/DeviceConfiguration/Panels", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class PanelNetworkConfigurationReport : ReportBase
    {
        [DataMember(Order = 1)]
        public List<int> PartitionIds { get; set; } 
    }
}
