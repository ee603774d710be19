/*
 * Holds a panel's MAC address, customer and tenant so that it can serve as an ITenantConfig. The
 * connection string comes from the application configuration entry named MainDatabaseContext. The
 * tenant id is the tenant's Id as text, which requires Tenant to be set.
 */
using System.Configuration;

namespace ProtectorNet.CommServer
{
    public class PanelFirmwareDetails : ITenantConfig
    {
        public string MacAddress { get; set; }
        public int CustomerId { get; set; }

        // ITenantConfig
        public MultiTenantConfigurationItem Tenant { get; set; }
        public string ConnectionName
        {
            get { return ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString; }
        }
        public string TenantId
        {
            get { return Tenant.Id.ToString(); }
        }
    }
}
