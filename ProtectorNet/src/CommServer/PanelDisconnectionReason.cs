using ProtectorNet.Common.Data;

namespace ProtectorNet.CommServer {
    // Kind of errors ocurring on server type when a disconnection is requested.

    public enum PanelDisconnectionReason {
        /// <summary>
        /// Members are implicit and positional; add new reasons at the end so stored or logged
        /// numbers keep their meaning.
        /// </summary>
        SocketErrorOnAccept,
        SocketErrorOnReceive,
        SocketErrorOnSend,
        PanelClosedConnection,
        InvalidDataReceived,
        ServerShuttingDown,
        TooManyClientsConnected,
        ClientAbnormallyDisconnected,
        TimedOut,
        AdminRequestedDisconnection,
        FailedPreLogin,
        FailedLogin,
        UnknownError,
        /// <summary>
        /// Raised when panel firmware is newer than this server supports.
        /// </summary>
        FirmwareNewerThenSupportedByCommServer,
        /// <summary>
        /// Covers failures on encrypted traffic.
        /// </summary>
        DecryptionError
    }
}
