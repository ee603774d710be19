using System.Threading.Tasks;

namespace ProtectorNet.Linking.Server
{
    /// <summary>
    /// A manager to cache information pertaining to action plans.
    /// </summary>
    public interface IActionPlanCachedDataManger
    {
        /// <summary>
        /// Returns the cached compiled plan for the tenant.
        /// </summary>
        Task<IExecutableActionPlan> FindById(ITenantConfig tenant, int id);

        /// <summary>
        /// Clears the cached entry, for example after the plan is edited.
        /// </summary>
        void ClearById(ITenantConfig tenant, int customerId, int id);
    }
}
