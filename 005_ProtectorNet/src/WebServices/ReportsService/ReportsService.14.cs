using log4net;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using System.Data.SqlClient;

namespace ProtectorNet.WebServices.ReportsService
{
	[Authenticate]
	[ServiceDescription("Reports Service", "View and run reports")]
	public partial class ReportsService : HCServiceBase
	{
	}
}
