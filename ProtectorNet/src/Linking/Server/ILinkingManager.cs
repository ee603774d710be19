/*
 * Declares the entry points that report events to the linking layer. Each device method takes the
 * tenant, the raw panel event and its session, plus the site, panel and device it came from, and a
 * status value from the matching Triggers enum. Separate methods cover panel state changes, user
 * database changes, logins and system triggers. The interface extends IAppComponent.
 */
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;

namespace ProtectorNet.Linking.Server
{
    public interface ILinkingManager : IAppComponent
    {
        Task TriggerInput(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, InputTriggers status);
        Task TriggerOutput(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, OutputTriggers status);
        Task TriggerDoor(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, DoorTriggers status);
        Task TriggerFloor(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, FloorTriggers status);
        /// <summary>
        /// Readers have two overloads, one for a reader on a Door and one on an Elevator, and user
        /// and card default to null so callers can omit them.
        /// </summary>
        Task TriggerReader(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Door door, IActor device, ReaderTriggers status, User user = null, Card card = null);
        Task TriggerReader(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User user = null, Card card = null);
        Task TriggerPanel(IPanelSession session, PanelTriggers status, IPanelEvent panelEvent);
        /// <summary>
        /// Takes the database context and an admin session instead of a tenant and panel event.
        /// </summary>
        Task TriggerDbUser(IAdminSession session,MainDatabaseContext db,int partitionId, User user, UserDbTriggers triggerType);
        /// <summary>
        /// Names an action plan id directly instead of a trigger status, with one overload for a
        /// tenant and one for an admin session.
        /// </summary>
        Task TriggerSystem(ITenantConfig tenant, int actionPlanId, Logging.LogLevel logLevel);
        Task TriggerSystem(IAdminSession session, int actionPlanId, Logging.LogLevel logLevel);
        Task TriggerLogin(ITenantConfig session, Administrator administrator, Triggers.LoginTriggers status);
    }
}
