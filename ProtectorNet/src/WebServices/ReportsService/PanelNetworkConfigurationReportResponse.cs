/*
 * Paged panel network response whose Results are PanelNetworkConfigurationItem rows.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.ReportsService
{
    [DataContract]
    public class PanelNetworkConfigurationReportResponse : ReportResponse<PanelNetworkConfigurationItem>
    {
    }
}
