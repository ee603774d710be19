/*
 * Binds the inherited muster request to GET HTML routes, optionally taking ReportType from the
 * path.
 */
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/Muster/HTML", "GET")]
    [Route("/api/Reports/Muster/{ReportType}/HTML", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class MusterReportHTML : MusterReport
    {
    }
}
