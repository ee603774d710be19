using ProtectorNet.Linking;
using ProtectorNet.Notifications;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.PanelCommunicator
{
    /// <summary>
    /// Implementation of a panel communicator with ability to
    /// get the panel communicator
    /// </summary>
    public class PanelCommunicator :IPanelCommunicator
    {
        /// <summary>
        /// Panel state manager
        /// </summary>
        private ProtectorNet.CommServer.IPanelStateManager panelStateManager = IOC.R<ProtectorNet.CommServer.IPanelStateManager>(true);
      
        /// <summary>
        /// Get a connection to the given panel by mac address
        /// </summary>
        /// <param name="macAddress"></param>
        /// <param name="throwException">Raise an exception if the panel is not found</param>
        /// <returns></returns>
        public async Task<IPanelCommunicatorSession> GetSession(ITenantConfig tenant, IActionContext context, String macAddress, bool throwException = true)
        {
            // A panel found under the tenant but bound to another partition is treated exactly
            // like a missing panel, so an action cannot reach panels outside its own partition.
            var session = await panelStateManager.FindPanel(tenant, macAddress);
            if (session == null || session.PartitionId != context.PartitionId)
            {
                // With throwException false the caller receives null and must check for it.
                if (throwException)
                    throw new PanelNotFoundException(macAddress);
                else
                    return null;
            }
            else
                return new PanelCommunicationSession(session);
        }

        /// <summary>
        /// Get the panel communication session
        /// </summary>
        /// <param name="panelId"></param>
        /// <returns></returns>
        public async Task<IPanelCommunicatorSession> GetSession(ITenantConfig tenant, IActionContext context, uint panelId, bool throwException = true)
        {
            // This is the lookup by panel id; the same partition rule and not-found handling
            // apply.
            var session = await panelStateManager.FindPanel(tenant, panelId);
            if(session == null || session.PartitionId != context.PartitionId)
            {
                // The exception formats its message from a string, so the numeric id is passed as
                // text.
                if (throwException)
                    throw new PanelNotFoundException(panelId.ToString());
                else
                    return null;
            }
            else
                return new PanelCommunicationSession(session);        
        }

        /// <summary>
        /// Represents a panel communications session
        /// </summary>
        public class PanelCommunicationSession : IPanelCommunicatorSession, IDisposable
        {
            /// <summary>
            /// The underlying panel session
            /// </summary>
            private ProtectorNet.CommServer.IPanelSession session;

            /// <summary>
            /// Panel ID if known
            /// </summary>
            public uint PanelId
            {
                // Property reads go straight to the session, so after Dispose they throw on the
                // null reference instead of returning a value.
                get { return session.PanelId; }
            }

            /// <summary>
            /// Mac Address
            /// </summary>
            public string MacAddress
            {
                get { return session.MacAddress; }
            }


            /// <summary>
            /// True if this is the V2 protocol, or later
            /// </summary>
            public bool IsNewFormat
            {
                get { return session.IsNewFormat; }
            }

            /// <summary>
            /// The panel session
            /// </summary>
            public ProtectorNet.CommServer.IPanelSession UnderlyingSession
            {
                get
                {
                    return session;
                }
            }

            /// <summary>
            /// Gets the panel model
            /// </summary>
            public ProtectorNet.Db.PanelModel PanelModel
            {
                get { return session.PanelModel; }
            }

            /// <summary>
            /// A disposed session
            /// </summary>
            private bool disposed = false;

            /// <summary>
            /// Create the communication session
            /// </summary>
            /// <param name="session"></param>
            internal PanelCommunicationSession(ProtectorNet.CommServer.IPanelSession session)
            {
                this.session = session;
            }

            /// <summary>
            /// Disconnect the communicator
            /// </summary>
            public void Dispose()
            {
                // Dispose drops the reference to the underlying session but does not close it; the
                // connection belongs to the panel state manager.
                this.disposed = true;
                this.session = null;
            }
         
            /// <summary>
            /// Send commands to the panel
            /// </summary>
            /// <param name="commands"></param>
            public void SendCommand(params ProtectorNet.CommServer.ICommand[] commands)
            {
                // After Dispose, sends are silently ignored instead of failing on the null
                // session.
                if (disposed)
                    return;
                session.ChainedSend(commands);
            }
        }
    }
}
