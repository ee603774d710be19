/*
 * Exposes the output activity request at a GET CSV route with no added members.
 */
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/OutputActivity/CSV", "GET")]
    [LiceningBlockedGetRequestFilter]
    [DataContract]
    public class OutputActivityReportCSV : OutputActivityReport
    {
    }
}
