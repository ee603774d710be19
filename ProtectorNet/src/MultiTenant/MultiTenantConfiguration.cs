using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet
{
    /// <summary>
    /// The tenants of a multi-tenant server and the dealer details shown to all of them.
    /// </summary>
    public class MultiTenantConfiguration
    {
        /// <summary>
        /// Multi-tenant mode: on while any tenant is listed.
        /// </summary>
        public bool Enabled { get { return ConfigurationItems.Count > 0; } }

        public string ServerAddress { get; set; }

        public string DealerName { get; set; }

        public string DealerEmail { get; set; }

        public string DealerPhone { get; set; }

        public string DealerSite { get; set; }

        public List<MultiTenantConfigurationItem> ConfigurationItems { get; set; } = new List<MultiTenantConfigurationItem>();

        /// <summary>
        /// Returns null when no tenant has the id.
        /// </summary>
        public MultiTenantConfigurationItem GetTenantConfig(Guid id)
        {
            return ConfigurationItems.FirstOrDefault(e => e.Id == id);
        }

        /// <summary>
        /// Endpoints are compared without regard to case; returns null when no tenant lists it.
        /// </summary>
        public MultiTenantConfigurationItem GetTenantConfigByEndpoint(string endpoint)
        {
            return ConfigurationItems.FirstOrDefault(e => e.EndPoints != null && e.EndPoints.Any(p => string.Equals(p, endpoint, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// MACs are compared without regard to case; returns null when no tenant lists it.
        /// </summary>
        public MultiTenantConfigurationItem GetTenantConfigByMAC(string mac)
        {
            return ConfigurationItems.FirstOrDefault(e => e.PanelMACs != null && e.PanelMACs.Any(p => string.Equals(p, mac, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
