/*
 * Keeps the logged-in panel sessions in a concurrent dictionary keyed by their 16-bit session id
 * and answers lookups from it. Every method runs synchronously and returns an already completed
 * task. Queries return a list snapshot, so callers can enumerate it while sessions come and go.
 * GetNextSessionId hands out ids, AddConnection or UpdateConnection stores a session under its id,
 * and RemoveConnection drops it and raises Disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.CommServer
{
    public class PanelDisconnectedEventArgs : EventArgs
    {
        public uint PanelId { get; set; }
        public PanelDisconnectionReason DisconnectionReason { get; set; }
    }

    /// <summary>
    /// In-memory registry of the panel sessions that have logged in, keyed by session id.
    /// </summary>
    public class PanelStateManager : IPanelStateManager
    {
        private readonly ConcurrentDictionary<UInt16, IPanelSession> sessions = new ConcurrentDictionary<UInt16, IPanelSession>();
        /// <summary>
        /// Shared counter for GetNextSessionId; it only grows, and its low 16 bits form the id.
        /// </summary>
        private int lastSessionId = 0;

        public event EventHandler<PanelDisconnectedEventArgs> Disconnected;

        public Task<IEnumerable<IPanelSession>> AllConnected()
        {
            return Task.FromResult<IEnumerable<IPanelSession>>(sessions.Values.ToList());
        }

        public Task<IEnumerable<IPanelSession>> Connected(ITenantConfig config)
        {
            return Task.FromResult<IEnumerable<IPanelSession>>(sessions.Values.Where(a => a.TenantId == config.TenantId).ToList());
        }

        public Task AddConnection(IPanelSession panel)
        {
            // Stores or replaces by SessionId, so adding a second session under the same id
            // overwrites the first, just as UpdateConnection does.
            sessions[panel.SessionId] = panel;
            return Task.FromResult(0);
        }

        public Task UpdateConnection(IPanelSession panel)
        {
            sessions[panel.SessionId] = panel;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Disconnected is raised, with the session as sender, only for a session that had logged in.
        /// </summary>
        public Task RemoveConnection(IPanelSession panel, PanelDisconnectionReason disconnectReason)
        {
            IPanelSession removed;
            if (sessions.TryRemove(panel.SessionId, out removed))
            {
                // The handler is copied to a local first, so a subscriber leaving between the null
                // check and the call cannot cause a null call.
                var handler = Disconnected;
                if (handler != null)
                    handler(removed, new PanelDisconnectedEventArgs { PanelId = removed.PanelId, DisconnectionReason = disconnectReason });
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Next non-zero id that no logged-in session holds.
        /// </summary>
        public Task<UInt16> GetNextSessionId()
        {
            UInt16 id;
            do
            {
                // The cast keeps the low 16 bits. A counter of 65536 gives 0, which is skipped,
                // and 65537 gives 1, which is used unless a session still holds it.
                id = (UInt16)Interlocked.Increment(ref lastSessionId);
            }
            while (id == 0 || sessions.ContainsKey(id));
            return Task.FromResult(id);
        }

        public Task<IPanelSession> FindPanel(ITenantConfig tenant, string macAddress)
        {
            // MAC addresses match case-insensitively and only within the tenant; the first match
            // is returned, or null if none.
            return Task.FromResult(sessions.Values.FirstOrDefault(a => a.TenantId == tenant.TenantId && String.Equals(a.MacAddress, macAddress, StringComparison.OrdinalIgnoreCase)));
        }

        public Task<IPanelSession> FindPanel(ITenantConfig tenant, UInt32 panelId)
        {
            return Task.FromResult(sessions.Values.FirstOrDefault(a => a.TenantId == tenant.TenantId && a.PanelId == panelId));
        }

        public Task<bool> IsLoggedIn(string macAddress)
        {
            // Searches every tenant, not just one.
            return Task.FromResult(sessions.Values.Any(a => String.Equals(a.MacAddress, macAddress, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
