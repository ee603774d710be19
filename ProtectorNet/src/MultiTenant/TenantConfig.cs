/*
 * Adapts a MultiTenantConfigurationItem to ITenantConfig, exposing its connection string and id as
 * strings.
 */
using System.Data.Entity.Infrastructure;

namespace ProtectorNet.MultiTenant
{
    public class TenantConfig : ITenantConfig
    {
        public MultiTenantConfigurationItem Tenant { get; set; }

        public TenantConfig(MultiTenantConfigurationItem tenant)
        {
            Tenant = tenant;
        }

        /// <summary>
        /// Leaves Tenant null, so ConnectionName and TenantId throw until Tenant is assigned.
        /// </summary>
        internal TenantConfig() { }

        public string ConnectionName
        {
            get { return Tenant.ConnectionString.ToString(); }
        }

        public string TenantId
        {
            get { return Tenant.Id.ToString(); }
        }
    }
}
