/*
 * Exposes the output configuration request at a GET HTML route with no added members.
 */
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/DeviceConfiguration/Outputs/HTML", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class OutputConfigurationReportHtml : OutputConfigurationReport
    {
    }
}
