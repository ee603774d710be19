/*
 * Exposes a tenant's id, its connection name and a settable tenant configuration item.
 */
namespace ProtectorNet
{
    public interface ITenantConfig
    {
        string TenantId { get; }
        string ConnectionName { get; }
        MultiTenantConfigurationItem Tenant { get; set; }
    }
}
