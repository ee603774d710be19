/*
 * Paged output activity response whose Results are AccessHistory rows.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.ReportsService
{
    [DataContract]
    public class OutputActivityReportResponse : ReportResponse<AccessHistory>
    {
        
    }
}
