namespace ProtectorNet
{
    /// <summary>
    /// Provides all the neccessary methods for controling the multi-tenant configuration.
    /// </summary>
    public interface IMultiTenantConfigurationManager
    {
        /// <summary>
        /// Returns the current Multi-Tenant Mode flag
        /// </summary>
        bool MultiTenantMode { get; }

        /// <summary>
        /// Deletes site config.
        /// </summary>
        void DeleteConfig();

        /// <summary>
        /// Loads site config.
        /// </summary>
        /// <returns></returns>
        MultiTenantConfiguration LoadConfiguration();

        /// <summary>
        /// Saves site config.
        /// </summary>
        /// <param name="config">Config.</param>
        void SaveConfiguration(MultiTenantConfiguration config);
    }
}
