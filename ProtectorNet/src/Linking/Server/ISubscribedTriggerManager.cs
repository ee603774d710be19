/*
 * Declares a subscription point for device trigger events. Listen takes a tenant, an asynchronous
 * predicate over a panel session, a panel event and a DeviceTriggerBase, and an int timeout, and
 * returns a DeviceTriggerBase. The Send overloads take the same arguments as the device trigger
 * methods of ILinkingManager.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;

namespace ProtectorNet.Linking.Server
{
    public interface ISubscribedTriggerManager
    {
        /// <summary>
        /// compareFunc returns Task&lt;bool&gt;, so the predicate may itself await before deciding
        /// on a match.
        /// </summary>
        Task<DeviceTriggerBase> Listen(ITenantConfig tenant, Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> compareFunc, int timeout);
        Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, InputTriggers status);
        Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, OutputTriggers status);
        Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, DoorTriggers status);
        Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, FloorTriggers status);
        /// <summary>
        /// Reader events have separate Door and Elevator overloads, with user and card optional.
        /// </summary>
        Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Door door, IActor device, ReaderTriggers status, User user = null, Card card = null);
        Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User user = null, Card card = null);
    }
}
