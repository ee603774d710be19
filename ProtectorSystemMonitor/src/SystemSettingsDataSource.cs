/*
 * Reads the web server's settings from the local machine registry and its .exe.config file, and
 * writes them back. Language returns a cached registry value that GetLanguage refreshes after a
 * configurable number of seconds. Current lazily builds one shared SystemSettingsViewModel through
 * Load, and Save writes that shared instance's installation path and connection string back. Every
 * registry access opens HKLM with the view chosen by the OS bitness.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ProtectorSystemMonitor
{

    internal static class SystemSettingsDataSource
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SystemSettingsDataSource));

        #region Class Members

        /// <summary>
        /// Cached result of Current; stays null until Current is first read, and stays null if Load
        /// throws.
        /// </summary>
        private static SystemSettingsViewModel instance = null;
        /// <summary>
        /// On 64-bit Windows the path names the Wow6432Node branch explicitly, since the callers
        /// open the 64-bit registry view.
        /// </summary>
        private static string rootWebRegistryPath = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\Valnebex\ValnebexAC\WebServer" : @"SOFTWARE\Valnebex\ValnebexAC\WebServer";
        private static string rootCommRegistryPath = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\Valnebex\ValnebexAC\WebServer" : @"SOFTWARE\Valnebex\ValnebexAC\WebServer";
        private static string language;
        private static DateTime? languageCacheExpiry;
        #endregion

        #region Public Properties

        internal static string Language
        {
            get 
            {
                // A cached value is reused while it is non-empty and the expiry hasn't passed; a
                // null expiry counts as not passed, because a lifted > with null is false.
                if ((!string.IsNullOrEmpty(language)) && !(DateTime.UtcNow > languageCacheExpiry))
                    return language;

                // The en-US fallback from GetLanguage is cached here too; if the first read fails
                // the expiry stays null and that fallback is kept, while a null or empty registry
                // value sends every later get back to the registry.
                language = GetLanguage();
                return language;
            }
        }

        internal static string GetLanguage()
        {
            try
            {
                RegistryKey rootKey;
                if (Environment.Is64BitOperatingSystem)
                {
                    rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                RegistryKey webKey = rootKey.OpenSubKey(rootWebRegistryPath);
                if (webKey == null)
                {
                    throw new Exception("Unable to open WebServer root key");
                }
                language = webKey.GetValue("Language") as string;
                webKey.Close();

                int expiryTime = 30;
                // LanguageCacheExpiry is in seconds: "120" gives a two-minute cache, while a
                // missing or non-numeric setting falls back to 30.
                if (!int.TryParse(ConfigurationManager.AppSettings["LanguageCacheExpiry"], out expiryTime))
                    expiryTime = 30;
                languageCacheExpiry = DateTime.UtcNow.AddSeconds(expiryTime);

                return language;
                
            }
            catch (Exception x)
            {
                // Any failure, including the missing-key exception above, logs the inner
                // exception's details when there is one and returns en-US.
                log.ErrorFormat("Error retrieving language: {0}", x.InnerException?.Message ?? x.Message);
                log.Error(x.InnerException?.StackTrace ?? x.StackTrace);
                return "en-US";
            }
        }
        
        /// <summary>
        /// If Load returns null, an empty view model is cached instead, so later reads never retry
        /// Load; an exception from Load propagates and leaves instance null.
        /// </summary>
        internal static SystemSettingsViewModel Current  // singleton encapsulation
        {
            get
            {
                if (instance == null)
                {
                    instance = Load();
                    if (instance == null)
                        instance = new SystemSettingsViewModel();
                }
                return instance;
            }
        }

        #endregion

        /// <summary>
        /// Returns null when any key on the path or the installation directory is missing, but
        /// throws when the config file is missing or a port value is absent or not a DWORD, because
        /// the (int) casts unbox GetValue's result.
        /// </summary>
        internal static SystemSettingsViewModel Load()
        {
            RegistryKey rootKey;
            if (Environment.Is64BitOperatingSystem)
            {
                rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }

            string[] splitSubs = rootWebRegistryPath.Split('\\');

            foreach (string sub in splitSubs)
            {
                rootKey = rootKey.OpenSubKey(sub);
                if (rootKey == null)
                    return null;
            }

            string installationPath = rootKey.GetValue("PathToInstallation") as string;

            int sysManagerPort = (int)rootKey.GetValue("SMHostPort");

            int webPort = (int)rootKey.GetValue("HostPort");

            // try to retrieve config info from web.config
            // return null if unable to access web.config data (possibly not installed)

            if (!Directory.Exists(installationPath))
                return null;

            // Plain concatenation, so PathToInstallation must end in a backslash: C:\App\ gives
            // C:\App\WebServer\ followed by the config file name.
            string webConfig = installationPath + @"WebServer\ProtectorNet.exe.config";

            if (!File.Exists(webConfig))
                throw new FileNotFoundException("Web.Config not found in Web Application Path");

            // Takes the connectionString attribute of the first add element under
            // configuration/connectionStrings whose name is MainDatabaseContext; with no such
            // element the result is null, and a matching element without a connectionString
            // attribute throws.
            string connectionString = XDocument.Load(webConfig).Descendants("configuration")
                                               .Descendants("connectionStrings")
                                               .SelectMany(x => x.Descendants("add"),
                                                           (x, x1) => new { x, x1 })
                                               .SelectMany(e => e.x1.Attributes("name"),
                                                                  (e, x2) => new { e, x2 })
                                               .Where(e => e.x2.Value == "MainDatabaseContext")
                                               .Select(e => e.e.x1.Attribute("connectionString").Value)
                                               .FirstOrDefault();

            return new SystemSettingsViewModel()
            {
                ConnectionString = connectionString,
                InstallationPath = installationPath,
                SysManagerPort = sysManagerPort,
                WebServerPort = webPort,
                WebPath = installationPath + @"WebServer"
            };


        }

        /// <summary>
        /// Writes PathToInstallation to the registry and the current connection string back into the
        /// config file; returns false only when no installation path is known.
        /// </summary>
        internal static bool Save()
        {
            RegistryKey rootKey;
            if (Environment.Is64BitOperatingSystem)
            {
                rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }

            // Every key on the path is opened writable and must exist, and this happens before the
            // installation path is checked, so a missing key throws even when Save would otherwise
            // return false.
            string[] splitSubs = rootWebRegistryPath.Split('\\');
            for (int i = 0; i < splitSubs.Length; i++)
            {
                rootKey = rootKey.OpenSubKey(splitSubs[i], true);
                if (rootKey == null)
                    throw new InvalidOperationException(string.Format("Registry Key {0} splitSubs[i] does not exist in {1}",
                                                        splitSubs[i], rootWebRegistryPath));
            }

            // Reading Current runs Load if nothing is cached yet, so this saves whatever Load
            // produced or values set on the shared instance since.
            string installationPath = Current.InstallationPath;

            if (String.IsNullOrEmpty(installationPath))
                return false;

            if (!Directory.Exists(installationPath))
                throw new DirectoryNotFoundException("Web Application Path does not exist");

            string webConfig = installationPath + @"WebServer\ProtectorNet.exe.config";
            // The registry value is written before the config file's existence is checked, so a
            // missing file still leaves the new path in the registry.
            rootKey.SetValue("PathToInstallation", installationPath);

            if (!File.Exists(webConfig))
                throw new FileNotFoundException("Web.Config not found in Web Application Path");

            XDocument xdoc = XDocument.Load(webConfig);
            XAttribute connectionAttribute = xdoc.Descendants("configuration")
                                                .Descendants("connectionStrings")
                                                .SelectMany(x => x.Descendants("add"),
                                                            (x, x1) => new { x, x1 })
                                                .SelectMany(e => e.x1.Attributes("name"),
                                                                   (e, x2) => new { e, x2 })
                                                .Where(e => e.x2.Value == "MainDatabaseContext")
                                                .Select(e => e.e.x1.Attribute("connectionString")).FirstOrDefault();

            if (connectionAttribute == null)
                throw new InvalidOperationException("Connection String Path Not Found in Web.Config");

            // Only the first matching add element is updated, and a null ConnectionString makes
            // SetValue throw.
            connectionAttribute.SetValue(Current.ConnectionString);

            xdoc.Save(installationPath + @"WebServer\ProtectorNet.exe.config");

            return true;

        }
    }

}
