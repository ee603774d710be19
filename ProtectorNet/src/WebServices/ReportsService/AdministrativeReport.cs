/*
 * Declares the GET request for the administrative log over a date range, optionally limited to
 * chosen administrators. It is marked with RequiresSysAdmin in addition to the licensing filter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.ReportsService
{
    [RequiresSysAdmin]
    [Route("/api/Reports/AdministrativeLog", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class AdministrativeReport : DateRangeReport
    {

        [Description("List of unique administrator ids.  A null or empty list implies all administrators")]
        public IList<int> SelectedAdministrators { get; set; }
    }
}
