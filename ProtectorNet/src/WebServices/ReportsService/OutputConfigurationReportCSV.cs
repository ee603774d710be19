/*
 * Exposes the output configuration request at a GET CSV route with no added members.
 */
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/DeviceConfiguration/Outputs/CSV", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class OutputConfigurationReportCSV : OutputConfigurationReport
    {
    }
}
