namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Reasons sent to a panel whose pre-login is refused.
    /// </summary>
    public enum NACReasons
    {
        DatabaseReportedAnErrorOrTheSpecifiedMACIsNotRegisteredWithTheSystem
    }
}
