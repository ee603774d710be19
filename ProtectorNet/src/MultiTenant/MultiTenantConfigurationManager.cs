using System;
using System.IO;
using Newtonsoft.Json;
using ProtectorNet.StartupHelpers;

namespace ProtectorNet
{
    /// <summary>
    /// Keeps the multi-tenant configuration as JSON in MultiTenant.config in the installation
    /// folder from the registry (where UnknownPanelTracker keeps its file too), or beside the
    /// program when the registry holds no installation. Multi-tenant mode is on while that file
    /// lists at least one tenant.
    /// </summary>
    public class MultiTenantConfigurationManager : IMultiTenantConfigurationManager
    {
        private const string FILE_NAME = "MultiTenant.config";

        private static object _LockObj = new object();

        public string FullPath
        {
            get { return Path.Combine(WebServerRegistryManager.WebServerSettings.PathToInstallation ?? AppDomain.CurrentDomain.BaseDirectory, FILE_NAME); }
        }

        public bool MultiTenantMode
        {
            get { return LoadConfiguration().Enabled; }
        }

        public void DeleteConfig()
        {
            lock (_LockObj)
            {
                if (File.Exists(FullPath))
                    File.Delete(FullPath);
            }
        }

        /// <summary>
        /// A missing file gives an empty configuration.
        /// </summary>
        public MultiTenantConfiguration LoadConfiguration()
        {
            lock (_LockObj)
            {
                if (!File.Exists(FullPath))
                    return new MultiTenantConfiguration();

                return JsonConvert.DeserializeObject<MultiTenantConfiguration>(File.ReadAllText(FullPath)) ?? new MultiTenantConfiguration();
            }
        }

        public void SaveConfiguration(MultiTenantConfiguration config)
        {
            lock (_LockObj)
            {
                File.WriteAllText(FullPath, JsonConvert.SerializeObject(config, Formatting.Indented));
            }
        }
    }
}
