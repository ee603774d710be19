/*
 * Declares the asynchronous queries the linking code uses. Devices, panels, users, areas, sites,
 * crisis levels and the email configuration are looked up through an IActionContext, while action
 * plans and customers are looked up by tenant. It also declares a call that disables a user and a
 * test for group membership. The Find*Triggers queries take the same ids as the
 * IActionTriggerCachedDataManager lookups but no trigger state, so they return triggers for a
 * device regardless of state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Server
{
    public interface ILinkingDataManager
    {
        Task<DeviceAssociationInfo> FindDoor(IActionContext context, int doorId);
        Task<DeviceAssociationInfo> FindReader(IActionContext context, int readerId);
        Task<DeviceAssociationInfo> FindFloor(IActionContext context, int floorId);
        Task<DeviceAssociationInfo> FindInput(IActionContext context, int inputId);
        Task<DeviceAssociationInfo> FindOutput(IActionContext context, int outputId);
        Task<IEnumerable<HardwarePanel>> FindPanelsByPartition(IActionContext context);
        Task<HardwarePanel> FindPanel(IActionContext context, int panelId);
        /// <summary>
        /// includeCards defaults to false, so callers that omit it pass false.
        /// </summary>
        Task<User> FindUser(IActionContext context, int userId, bool includeCards = false);
        Task<Area> FindArea(IActionContext context, int areaId);
        Task<Site> FindSite(IActionContext context, int siteId);
        Task DisableUser(IActionContext context, int userId);
        Task<SecurityLevel> FindCrisisLevel(IActionContext context, int id);

        /// <summary>
        /// These two lookups take a tenant config rather than an action context.
        /// </summary>
        Task<ActionPlan> FindActionPlan(ITenantConfig mtc, int id);
        Task<Customer> FindCustomer(ITenantConfig mtc, int id);

        Task<IEnumerable<ActionPlanTrigger>> FindFloorTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId);
        Task<IEnumerable<ActionPlanTrigger>> FindInputTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId);
        Task<IEnumerable<ActionPlanTrigger>> FindOutputTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId);
        Task<IEnumerable<ActionPlanTrigger>> FindDoorTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId);

        Task<bool> UserInGroup(ITenantConfig tenant, int userId, int groupId);

        Task<IEnumerable<ActionPlanTrigger>> FindReaderTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId, int deviceId);
        /// <summary>
        /// Panel triggers are looked up without a device id, and user database triggers by
        /// partition alone.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> FindPanelTriggers(ITenantConfig mtc, int partitionId, int siteId, int panelId);
        Task<IEnumerable<ActionPlanTrigger>> FindUserDbTriggers(ITenantConfig mtc, int partitionId);
        /// <summary>
        /// Login triggers take a sysAdmin flag and a list of partition ids instead of a single
        /// partition.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> FindLoginTriggers(ITenantConfig mtc, bool sysAdmin, List<int> partitionIds);
        /// <summary>
        /// The enabled timer triggers of every partition that have a start time, scheduled at start.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> FindTimerTriggers(ITenantConfig mtc);

        Task<EmailConfiguration> FindEmailConfiguration(IActionContext context);
    }
}
