namespace ProtectorNet.Linking.Logging
{
    /// <summary>
    /// Determines what level of actions to log.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Don't log anything.
        /// </summary>
        None = 0,
        /// <summary>
        /// Values run from quiet to verbose, and Debug logs everything.
        /// </summary>
        Success = 1,
        Info = 2,
        Error = 3,
        Debug = 4,
    }
}
