namespace ProtectorSystemMonitor
{
    /// <summary>
    /// The web server settings read by SystemSettingsDataSource.
    /// </summary>
    public class SystemSettingsViewModel
    {
        public string ConnectionString { get; set; }

        public string InstallationPath { get; set; }

        /// <summary>
        /// The System Manager's port (registry SMHostPort).
        /// </summary>
        public int SysManagerPort { get; set; }

        /// <summary>
        /// ProtectorNet's port (registry HostPort).
        /// </summary>
        public int WebServerPort { get; set; }

        public string WebPath { get; set; }
    }
}
