/*
 * Paged notification report response whose Results are DBNotification rows.
 */
using System.Runtime.Serialization;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.ReportsService
{
    [DataContract]
    public class NotificationReportResponse : ReportResponse<DBNotification>
    {
    }
}
