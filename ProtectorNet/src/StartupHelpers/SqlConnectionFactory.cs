/*
 * Hands OrmLite SQL Server connections built from one stored connection string.
 */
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

        public IDbConnection CreateDbConnection()
        {
            return new SqlConnection(this.connectionString);
        }

        public IDbConnection OpenDbConnection()
        {
            // The factory keeps no reference to the connection, so closing and disposing it falls
            // to the caller.
            var connection = CreateDbConnection();
            connection.Open();
            return connection;
        }
    }
}
