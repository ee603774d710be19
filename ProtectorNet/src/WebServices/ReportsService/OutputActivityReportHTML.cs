/*
 * Exposes the output activity request at a GET HTML route with no added members.
 */
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/OutputActivity/HTML", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class OutputActivityReportHTML : OutputActivityReport
    {
    }
}
