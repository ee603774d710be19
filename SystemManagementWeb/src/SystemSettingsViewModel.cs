/*
 * Loads and saves the web server's settings. The installation path and SM host port come from an
 * HKLM registry key; the main database connection string comes from ProtectorNet.exe.config under
 * that path. Current loads them once and caches them. Save writes Current's path back to the
 * registry and its connection string into the config file, so callers change Current and then call
 * Save.
 */
using System;
using System.ComponentModel.DataAnnotations;
using DataAnnotationsExtensions;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using ProtectorNet;

namespace SystemManagementWeb
{
    /// <summary>
    /// WebPath is InstallationPath followed by "WebServer".
    /// </summary>
    internal class SystemSettingsViewModel
    {
        public string WebPath { get; set; }

        public string ConnectionString { get; set; }

        public string InstallationPath { get; set; }

        public int HostPort { get; set; }
    }

    internal static class SystemSettingsDataSource
    {
        private static SystemSettingsViewModel instance = null;
        /// <summary>
        /// On a 64-bit system the path goes through Wow6432Node inside the 64-bit view, which opens
        /// the 32-bit branch explicitly.
        /// </summary>
        private static string rootWebRegistryPath = (Environment.Is64BitOperatingSystem) ? @"SOFTWARE\Wow6432Node\Valnebex\ValnebexAC\WebServer" : @"SOFTWARE\Valnebex\ValnebexAC\WebServer";
        private static string rootCommRegistryPath = (Environment.Is64BitOperatingSystem) ? @"SOFTWARE\Wow6432Node\Valnebex\ValnebexAC\WebServer" : @"SOFTWARE\Valnebex\ValnebexAC\WebServer";

        internal static SystemSettingsViewModel Current
        {
            get
            {
                // Once set, the cached settings never reload. When Load returns null, an empty
                // model (null paths, port 0) is cached instead.
                if (instance == null)
                {
                    instance = Load();
                    if (instance == null)
                        instance = new SystemSettingsViewModel();
                }
                return instance;
            }
        }

        internal static SystemSettingsViewModel Load()
        {
            RegistryKey RegKey = Environment.Is64BitOperatingSystem ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            // Opening one segment at a time returns null at the first missing key instead of
            // throwing.
            var splitSubs = rootWebRegistryPath.Split('\\');
            for (int i = 0; i < splitSubs.Length; i++)
            {
                RegKey = RegKey.OpenSubKey(splitSubs[i]);
                if (RegKey == null)
                    return null;
            }
            string pathToWebApp = RegKey.GetValue("PathToInstallation") as string;
            // The cast needs SMHostPort to be stored as a 32-bit integer value.
            int hostPort = (int)RegKey.GetValue("SMHostPort");

            // A missing directory is treated as nothing installed, but a missing config file under
            // an existing directory throws.
            if (!Directory.Exists(pathToWebApp))
            {
                return null;
            }

            // Get the current config file
            var configFileName = pathToWebApp + "WebServer\\ProtectorNet.exe.config";
            // The path is joined with no separator, so PathToInstallation must end with a
            // backslash. For example, C:\App\ gives C:\App\WebServer\ProtectorNet.exe.config.
            if (!File.Exists(configFileName))
            {
                throw new FileNotFoundException("Web.Config not found in Web Application Path");
            }

            // Takes the connectionString of the first add element named MainDatabaseContext; if
            // there is none, connStr is null.
            var connStr = (from x in XDocument.Load(configFileName).Descendants("configuration")
                           from x1 in x.Descendants("connectionStrings")
                           from x2 in x1.Descendants("add")
                           from attr in x2.Attributes("name")
                           where attr.Value == "MainDatabaseContext"
                           select x2.Attribute("connectionString").Value).FirstOrDefault();

            return new SystemSettingsViewModel { ConnectionString = connStr, InstallationPath = pathToWebApp, HostPort = Convert.ToInt32(hostPort), WebPath = pathToWebApp + "WebServer" };

        }

        internal static bool Save()
        {
            var RegKey = Environment.Is64BitOperatingSystem ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            var splitSubs = rootWebRegistryPath.Split('\\');
            for (int i = 0; i < splitSubs.Length; i++)
            {
                // Keys are opened for writing; unlike Load, a missing segment throws here.
                RegKey = RegKey.OpenSubKey(splitSubs[i],true);
                if (RegKey == null)
                    throw new InvalidOperationException(string.Format("Registry Key {0} splitSubs[i] does not exist in {1}", splitSubs[i], rootWebRegistryPath));
            }
            string pathToWebApp = Current.InstallationPath;
            // With no installation path, Save returns false before it touches any files.
            if (String.IsNullOrEmpty(pathToWebApp)) return false;

            if (!Directory.Exists(pathToWebApp))
            {
                throw new DirectoryNotFoundException("Web Application Path does not exist");
            }
            // The registry value is written before the config file is checked, so it stays changed
            // even if the later steps throw.
            RegKey.SetValue("PathToInstallation", pathToWebApp);

            // Get the current config file
            var configFileName = pathToWebApp + "WebServer\\ProtectorNet.exe.config";
            if (!File.Exists(configFileName))
            {
                throw new FileNotFoundException("Web.Config not found in Web Application Path");
            }

            XDocument doc = XDocument.Load(configFileName);
            // Selects the attribute itself, not its value, so it can be changed in place in the
            // loaded document.
            var connStrPath = (from x in doc.Descendants("configuration")
                               from x1 in x.Descendants("connectionStrings")
                               from x2 in x1.Descendants("add")
                               from attr in x2.Attributes("name")
                               where attr.Value == "MainDatabaseContext"
                               select x2.Attribute("connectionString")).FirstOrDefault();

            if (connStrPath == null)
            {
                throw new InvalidOperationException("Connection String Path Not Found in Web.Config");
            }
            connStrPath.SetValue(Current.ConnectionString);
            // Saves the whole document back to the same file.
            doc.Save(pathToWebApp + "WebServer\\ProtectorNet.exe.config");

            return true;
        }

    }
}
