using log4net;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using System.Data.SqlClient;

namespace ProtectorNet.WebServices.ReportsService
{
	public partial class ReportsService : HCServiceBase
	{
	}
}
