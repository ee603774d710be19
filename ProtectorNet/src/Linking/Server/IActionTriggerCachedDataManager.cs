/*
 * Declares asynchronous lookups that return the ActionPlanTrigger records for one trigger kind and
 * state. There are eight lookups, one each for readers, doors, floors, inputs, outputs, panels,
 * the user database and logins. A matching ClearAll method exists for each of the same kinds and
 * takes only the tenant. The device lookups key on partition, site, panel and device ids together
 * with a state from the Triggers enums.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Server
{
    public interface IActionTriggerCachedDataManager
    {
        Task<IEnumerable<ActionPlanTrigger>> ReaderAction(ITenantConfig tenant, int partitionId, int siteId, int panelId, int deviceId, Triggers.ReaderTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> DoorAction(ITenantConfig tenant, int partitionId, int siteId, int panelId, int deviceId, Triggers.DoorTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> FloorAction(ITenantConfig tenant, int partitionId, int siteId, int panelId, int deviceId, Triggers.FloorTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> InputAction(ITenantConfig tenant, int partitionId, int siteId, int panelId, int deviceId, Triggers.InputTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> OutputAction(ITenantConfig tenant, int partitionId, int siteId, int panelId, int deviceId, Triggers.OutputTriggers state);
        /// <summary>
        /// Takes a panel session in place of a tenant and ids, unlike the device lookups.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> PanelAction(IPanelSession session, Triggers.PanelTriggers state);
        Task<IEnumerable<ActionPlanTrigger>> UserDbAction(ITenantConfig tenant,int partitionId, Triggers.UserDbTriggers state);

        /// <summary>
        /// Login lookups take the Administrator who logged in rather than any partition or device
        /// ids.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> LoginAction(ITenantConfig tenant, Administrator administrator, Triggers.LoginTriggers state);

        /// <summary>
        /// Each ClearAll method takes only the tenant, so it cannot be narrowed to one partition,
        /// site or device.
        /// </summary>
        void ClearAllReader(ITenantConfig tenant);
        void ClearAllDoor(ITenantConfig tenant);
        void ClearAllFloor(ITenantConfig tenant);
        void ClearAllInput(ITenantConfig tenant);
        void ClearAllOutput(ITenantConfig tenant);
        void ClearAllPanel(ITenantConfig tenant);
        void ClearAllUserDb(ITenantConfig tenant);
        void ClearAllLogin(ITenantConfig tenant);

    }
}
