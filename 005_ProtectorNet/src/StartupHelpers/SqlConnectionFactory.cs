using System.Data;
using System.Data.SqlClient;
using ServiceStack.OrmLite;

namespace ProtectorNet.StartupHelpers
{
    /// <summary>
    /// Opens SQL Server connections on one connection string (the program's MainDatabaseContext).
    /// </summary>
    public class SqlConnectionFactory : IDbConnectionFactory
    {
        private readonly string connectionString;

        public SqlConnectionFactory(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public IDbConnection OpenDbConnection()
        {
            var connection = new SqlConnection(this.connectionString);
            connection.Open();
            return connection;
        }
    }
}
