using ProtectorNet.WebServices.ReportsService;


namespace ProtectorNet.WebServices.ReportsService
{
    /// <summary>
    /// Will be deserialized into a list of MusterReportEntries
    /// </summary>
    public class MusterReportResponse : ReportResponse<MusterReportEntry>
    {
    }
}
