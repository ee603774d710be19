/*
 * Keeps a persisted list of panels that have connected, keyed by MAC address, in a JSON file under
 * the installation path. Track records a connecting panel from its pre-login data and refreshes
 * its network settings. Associate, Unassociate and Remove change an entry's tenant link or drop
 * the entry, and each change is written through Save. Every read goes through the Config property,
 * which calls Load; Load returns the in-memory object while the file's last-write time still
 * matches the one recorded at the last load or save, so edits made on that object are what Save
 * writes. The two lock objects are static and shared by all instances, while the cached config and
 * timestamp belong to each instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using ProtectorNet.StartupHelpers;
using System.Linq;
using log4net;

namespace ProtectorNet.CommServer
{
    public class UnknownPanelTracker : IUnknownPanelTracker
    {
        private const string FILE_NAME = "UnknownPanels.json";
        /// <summary>
        /// Cached file contents; this is only current while lastWrite still matches the file.
        /// </summary>
        UnknownPanelConfig config = null;
        /// <summary>
        /// File last-write time recorded at the last load or save; Load compares against it to
        /// decide whether to read the file again.
        /// </summary>
        DateTime lastWrite = default(DateTime);
        /// <summary>
        /// Held while deserializing in Load and while serializing in Save, so within this process a
        /// read never overlaps the serialization of a write.
        /// </summary>
        private static object _LockObj = new object();
        /// <summary>
        /// Makes whole Save calls run one at a time, including opening the file with
        /// FileShare.None.
        /// </summary>
        private static object _WriteObj = new object();
        MultiTenantConfigurationManager multiTenant = null;
        
        public string FullPath
        {
            get
            {
                return Path.Combine(WebServerRegistryManager.WebServerSettings.PathToInstallation, FILE_NAME);
            }
        }

        public UnknownPanelConfig Config
        {
            get
            {
                return this.Load();
            }
        }

        /// <summary>
        /// Created on first use and reused after that.
        /// </summary>
        public MultiTenantConfigurationManager MultiTenantConfig
        {
            get
            {
                if (this.multiTenant == null)
                {
                    this.multiTenant = new MultiTenantConfigurationManager();
                }

                return this.multiTenant;
            }
        }

        /// <summary>
        /// An empty tenant id returns the cached list itself, so changes made to it change the
        /// tracker's config; any other tenant gets a new filtered list. config.Tenant must be
        /// non-null.
        /// </summary>
        public List<UnknownPanel> GetPanels(ITenantConfig config)
        {
            if (config.Tenant.Id == Guid.Empty)
            {
                return this.Config.Panels;
            }

            return this.Config.Panels.Where(e => e.Tenant == config.Tenant.Id).ToList();
        }

        public UnknownPanel Track(PreLoginPanelCommand preLogin, int model)
        {
            bool save = false;

            // A MAC made entirely of F digits is not tracked, and the method returns null.
            if (preLogin.MacAddress == "FFFFFFFFFFFF")
            {
                return null;
            }
            
            // MACs are matched by exact string comparison, so a difference in letter case or
            // separators creates a second entry.
            var panel = this.Config.Panels.Where(e => e.MacAddress == preLogin.MacAddress).FirstOrDefault();

            if (panel != null)
            {
                
                // LastConnection changes only in memory; it reaches the file when this call sets
                // save, or when a later Save runs.
                panel.LastConnection = DateTime.Now;

                // For old-format pre-login data nothing more is compared and nothing is saved.
                if (!preLogin.IsNewFormat)
                {
                    return panel;
                }
                if (string.IsNullOrEmpty(panel.IPAddress) || !preLogin.PanelActualIP.Equals(System.Net.IPAddress.Parse(panel.IPAddress)))
                {
                    panel.IPAddress = preLogin.PanelActualIP.ToString();
                    save = true;
                }

                if (preLogin.ConnectionMode != panel.ConnectionMode)
                {
                    panel.ConnectionMode = preLogin.ConnectionMode;
                    save = true;
                }

                // Configured IP, subnet mask, gateway and DNS are refreshed only in static mode;
                // in other modes the stored values stay as they were.
                if (preLogin.ConnectionMode == TCPConnectionMode.Static)
                {
                    if (string.IsNullOrEmpty(panel.ConfiguredIP) || !preLogin.PanelConfiguredIP.Equals(System.Net.IPAddress.Parse(panel.ConfiguredIP)))
                    {
                        panel.ConfiguredIP = preLogin.PanelConfiguredIP.ToString();
                        save = true;
                    }

                    if (string.IsNullOrEmpty(panel.SubnetMask) || !preLogin.SubnetMask.Equals(System.Net.IPAddress.Parse(panel.SubnetMask)))
                    {
                        panel.SubnetMask = preLogin.SubnetMask.ToString();
                        save = true;
                    }

                    if (string.IsNullOrEmpty(panel.Gateway) || !preLogin.Gateway.Equals(System.Net.IPAddress.Parse(panel.Gateway)))
                    {
                        panel.Gateway = preLogin.Gateway.ToString();
                        save = true;
                    }

                    if (string.IsNullOrEmpty(panel.DNS) || !preLogin.DNS.Equals(System.Net.IPAddress.Parse(panel.DNS)))
                    {
                        panel.DNS = preLogin.DNS.ToString();
                        save = true;
                    }
                }
            }
            else
            {
                //find the new panels associated tenent config
                MultiTenantConfigurationItem item = null;
                // A new panel's tenant comes from the multi-tenant configuration, looked up by
                // MAC; with no configuration or no match, the panel gets Guid.Empty.
                var config = this.MultiTenantConfig.LoadConfiguration();
                if (config != null)
                {
                    item = config.GetTenantConfigByMAC(preLogin.MacAddress);
                }

                //create a new panel object to track unknown panel
                panel = new UnknownPanel()
                {
                    Name = preLogin.PanelName,
                    MacAddress = preLogin.MacAddress,
                    FirstConnection = DateTime.Now,
                    LastConnection = DateTime.Now,
                    Model = model,
                    Tenant = item?.Id ?? Guid.Empty
                };

                // Firmware and network details are filled in only for new-format data; otherwise
                // they stay null, and FirmwareType and FirmwareDate return their empty values.
                if (preLogin.IsNewFormat)
                {
                    panel.Firmware = preLogin.FirmwareVersion;
                    panel.IPAddress = preLogin.PanelActualIP.ToString();
                    panel.ConfiguredIP = preLogin.PanelConfiguredIP.ToString();
                    panel.SubnetMask = preLogin.SubnetMask.ToString();
                    panel.Gateway = preLogin.Gateway.ToString();
                    panel.DNS = preLogin.DNS.ToString();
                    panel.ConnectionMode = preLogin.ConnectionMode;
                }
                
                // Adds the panel to the cached config object, which the Save below then writes.
                this.Config.Panels.Add(panel);
                save = true;
            }

            if (save)
            {
                this.Save(this.Config);
            }

            return panel;
        }

        /// <summary>
        /// An unknown MAC is ignored and nothing is saved.
        /// </summary>
        public void Associate(string macAddress, Guid tenant)
        {
            var panel = this.Config.Panels.FirstOrDefault(e => e.MacAddress == macAddress);
            if (panel == null)
            {
                return;
            }

            panel.Tenant = tenant;
            this.Save(this.Config);
        }

        /// <summary>
        /// Saves once after all the matches, even when none of the MACs was found.
        /// </summary>
        public void Associate(List<string> macAddresses, Guid tenant)
        {
            foreach (var mac in macAddresses)
            {
                UnknownPanel panel = this.Config.Panels.FirstOrDefault(e => e.MacAddress == mac);

                if (panel != null)
                {
                    panel.Tenant = tenant;
                }
            }

            this.Save(this.Config);
        }

        /// <summary>
        /// Clears the tenant on every entry linked to the given tenant, then saves whether or not
        /// any entry matched.
        /// </summary>
        public void Unassociate(Guid tenant)
        {
            var entries = this.Config.Panels.Where(e => e.Tenant == tenant);
            foreach (var entry in entries)
            {
                entry.Tenant = null;
            }

            this.Save(this.Config);
        }

        public void Unassociate(string macAddress)
        {
            var panel = this.Config.Panels.FirstOrDefault(e => e.MacAddress == macAddress);
            if (panel == null)
            {
                return;
            }

            panel.Tenant = null;
            this.Save(this.Config);
        }

        /// <summary>
        /// Removes the first entry with that MAC and saves; when no entry matches, nothing is
        /// written.
        /// </summary>
        public void Remove(string macAddress)
        {
            var panel = this.Config.Panels.FirstOrDefault(r => r.MacAddress == macAddress);
            if (panel == null)
            {
                return;
            }

            this.Config.Panels.Remove(panel);
            this.Save(this.Config);      
        }

        /// <summary>
        /// The timestamp check runs before the existence check. A missing file reports the
        /// year-1601 sentinel time, which differs from the default DateTime, so a new empty config
        /// is created; its time is kept, so later calls return that config until it is saved.
        /// </summary>
        private UnknownPanelConfig Load()
        {
            if (this.lastWrite == File.GetLastWriteTime(this.FullPath))
            {
                return this.config;
            }

            if (!File.Exists(this.FullPath))
            {
                this.config = new UnknownPanelConfig();
                this.lastWrite = File.GetLastWriteTime(this.FullPath);
                return this.config;
            }

            // Deserializing under _LockObj keeps this read from running while Save is serializing.
            lock (_LockObj)
            {
                using (var stream = new FileStream(this.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (TextReader reader = new StreamReader(stream))
                using (JsonTextReader jtr = new JsonTextReader(reader))
                {
                    JsonSerializer ser = new JsonSerializer();
                    this.config = ser.Deserialize<UnknownPanelConfig>(jtr);
                    // Recording the timestamp after the read lets the next Load return this object
                    // without reading the file again.
                    this.lastWrite = File.GetLastWriteTime(this.FullPath);
                    return this.config;
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates the file before writing. Recording the new timestamp
        /// afterwards makes the next Load reuse the in-memory config rather than read back what was
        /// just written.
        /// </summary>
        private void Save(UnknownPanelConfig config)
        {
            lock (_WriteObj)
            {
                using (var stream = new FileStream(this.FullPath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (TextWriter writer = new StreamWriter(stream))
                using (JsonTextWriter jtw = new JsonTextWriter(writer))
                {
                    JsonSerializer ser = new JsonSerializer();
                    lock (_LockObj)
                    {
                        ser.Serialize(jtw, config);
                    }
                }
                this.lastWrite = File.GetLastWriteTime(this.FullPath);
            }
        }
    }

    /// <summary>
    /// The constructor gives a new config an empty list, so Track can add to it straight away.
    /// </summary>
    public class UnknownPanelConfig
    {
        public List<UnknownPanel> Panels { get; set; }

        public UnknownPanelConfig()
        {
            this.Panels = new List<UnknownPanel>();
        }
    }

    public class UnknownPanel
    {
        public string Name { get; set; }
        public string MacAddress { get; set; }
        public string IPAddress { get; set; }
        public FirmwareVersion? Firmware { get; set; }
        public DateTime FirstConnection { get; set; }
        public DateTime LastConnection { get; set; }
        public Guid? Tenant { get; set; }
        public string ConfiguredIP { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }
        public string DNS { get; set; }
        public TCPConnectionMode ConnectionMode { get; set; }
        public int Model { get; set; }
        /// <summary>
        /// Returns the firmware's device type name, or an empty string when no firmware was
        /// recorded.
        /// </summary>
        public string FirmwareType
        {
            get
            {
                if (Firmware.HasValue)
                {
                    return Firmware.Value.TypeOfDevice.ToString();
                }
                return String.Empty;
            }
        }
        /// <summary>
        /// Returns DateTime.MinValue when no firmware was recorded.
        /// </summary>
        public DateTime FirmwareDate
        {
            get
            {
                if (Firmware.HasValue)
                    return Firmware.Value.FirmwareDate;
                else
                    return DateTime.MinValue;
            }
        }
    }
}
