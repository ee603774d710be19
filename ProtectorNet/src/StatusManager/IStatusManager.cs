/*
 * Subscribes an admin session to the live status of chosen device types on given panels, renews a
 * subscription from its previous Guid, and forces a panel status refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.StatusManager
{
    interface IStatusManager
    {
        Task<Guid> Subscribe(IAdminSession adminSession, StatusDeviceType deviceTypes, params uint[] panelIds);
        /// <summary>
        /// Takes an id Guid from the caller in addition to the arguments of the overload above.
        /// </summary>
        Task<Guid> Subscribe(Guid id, IAdminSession adminSession, StatusDeviceType deviceTypes, params uint[] panelIds);
        Task<IEnumerable<StatusManagerRenewStatus>> Renew(IAdminSession adminSession, Guid previousId);
        /// <summary>
        /// Because panelIds is params, a call may pass none, one or many panel ids.
        /// </summary>
        Task<IEnumerable<StatusManagerRenewStatus>> Renew(IAdminSession adminSession, Guid previousId, params uint[] panelIds);
        Task<bool> ForcePanelStatusRefresh(ITenantConfig tenantConfig, uint panelId);
    }
}
