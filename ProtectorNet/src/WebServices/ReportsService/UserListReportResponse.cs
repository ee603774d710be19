/*
 * The user list report response adds no members to ReportResponse of UserListView.
 */
namespace ProtectorNet.WebServices.ReportsService
{
  public class UserListReportResponse : ReportResponse<UserListView>
  {
  }
}
