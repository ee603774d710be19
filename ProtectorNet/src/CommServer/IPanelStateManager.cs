/*
 * Declares the contract for tracking live panel sessions. It adds, updates and removes
 * connections, with a reason given on removal, and raises a Disconnected event. Panels are looked
 * up per tenant by MAC address or numeric id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.CommServer
{
    public interface IPanelStateManager
    {
        Task<IEnumerable<IPanelSession>> AllConnected();

        Task<IEnumerable<IPanelSession>> Connected(ITenantConfig config);

        event EventHandler<PanelDisconnectedEventArgs> Disconnected;

        Task AddConnection(IPanelSession panel);
        Task UpdateConnection(IPanelSession panel);
        Task RemoveConnection(IPanelSession panel, PanelDisconnectionReason disconnectReason);
        /// <summary>
        /// Session ids are UInt16, so at most 65,536 distinct values exist.
        /// </summary>
        Task<UInt16> GetNextSessionId();

        Task<IPanelSession> FindPanel(ITenantConfig tenant, string macAddress);
        Task<IPanelSession> FindPanel(ITenantConfig tenant, UInt32 panelId);
        Task<bool> IsLoggedIn(string macAddress);
    }
}
