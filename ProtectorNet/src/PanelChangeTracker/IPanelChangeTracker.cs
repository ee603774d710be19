/*
 * Marks a partition's panel data as changed, reports whether changes are pending, and clears them,
 * with each call scoped to a tenant configuration.
 */
using ProtectorNet.Db;

namespace ProtectorNet.PanelChangeTracker
{
    public interface IPanelChangeTracker
    {
        void MarkAsChanged(ITenantConfig config, Partition partition);
        bool ChangesPending(ITenantConfig config, int partitionId);
        void ClearChanges(ITenantConfig config, int customerId, int partitionId);
    }
}
