/*
 * Declares sending table update requests to a panel session, with one overload per panel family's
 * table enum, each taking ordered tables and a version.
 */
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.ByteTable;

namespace ProtectorNet.CommServer
{
    public interface ITableUpdateManager
    {
        Task SendUpdateRequestToPanel(IPanelSession panel, IOrderedEnumerable<DoorPanelTables> tablesToUpdate, uint version);
        Task SendUpdateRequestToPanel(IPanelSession panel, IOrderedEnumerable<IOPanelTables> tablesToUpdate, uint version);
        Task SendUpdateRequestToPanel(IPanelSession panel, IOrderedEnumerable<ElevatorPanelTables> tablesToUpdate, uint version);
    }
}
