/*
 * Opens sessions for sending commands to a panel found within a tenant by MAC address or numeric
 * id; throwException defaults to true.
 */
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.PanelCommunicator
{
    /// <summary>
    /// Provides the ability to communicate with an actual panel.
    /// </summary>
    public interface IPanelCommunicator
    {
        Task<IPanelCommunicatorSession> GetSession(ITenantConfig tenant, IActionContext context, string macAddress, bool throwException = true);
        Task<IPanelCommunicatorSession> GetSession(ITenantConfig tenant, IActionContext context, uint panelId, bool throwException = true);
    }

    /// <summary>
    /// Disposable session exposing the panel's id, MAC, model, format flag and underlying panel
    /// session.
    /// </summary>
    public interface IPanelCommunicatorSession : System.IDisposable
    {
        uint PanelId { get; }

        bool IsNewFormat { get; }

        string MacAddress { get; }
        IPanelSession UnderlyingSession { get; }

        PanelModel PanelModel { get; }

        void SendCommand(params ICommand[] commands);
    }
}
