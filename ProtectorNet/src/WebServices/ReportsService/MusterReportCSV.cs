/*
 * Binds the inherited muster request to GET CSV routes, optionally taking ReportType from the
 * path.
 */
using System.Runtime.Serialization;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.ReportsService
{
    [Route("/api/Reports/Muster/CSV", "GET")]
    [Route("/api/Reports/Muster/{ReportType}/CSV", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class MusterReportCSV : MusterReport
    {

    }
}
