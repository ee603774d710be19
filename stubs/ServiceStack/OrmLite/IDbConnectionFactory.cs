// Stands in for ServiceStack v3 ServiceStack.OrmLite: only the connection factory contract.
using System.Data;

namespace ServiceStack.OrmLite
{
	public interface IDbConnectionFactory
	{
		IDbConnection CreateDbConnection();
		IDbConnection OpenDbConnection();
	}
}
