using System.Data;
using ServiceStack.OrmLite;

namespace ProtectorNet
{
    public static class TenantDBHelpers
    {
        /// <summary>
        /// Opens a connection of the factory's provider on the tenant's own connection string.
        /// </summary>
        public static IDbConnection Open(IDbConnectionFactory factory, ITenantConfig tenant)
        {
            IDbConnection connection = factory.CreateDbConnection();
            connection.ConnectionString = tenant.ConnectionName;
            connection.Open();
            return connection;
        }
    }
}
