using System;
using System.IO;
using Xunit;

namespace ProtectorSystemMonitor.Tests
{
    /// <summary>
    /// SystemSettingsDataSource reads the web server's key from Mono's file registry, moved into a
    /// temporary folder (MONO_REGISTRY_PATH, set before this process first uses the registry), and
    /// the connection string from the web server's config file.
    /// </summary>
    public class SystemSettingsDataSourceTests : IDisposable
    {
        private static readonly string root = Path.Combine(Path.GetTempPath(), "psm-" + Guid.NewGuid().ToString("N"));
        private static readonly string installation = Path.Combine(root, "install") + Path.DirectorySeparatorChar;

        static SystemSettingsDataSourceTests()
        {
            string registry = Path.Combine(root, "registry");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);

            // Mono keeps HKLM under LocalMachine/ with the key names lowercased.
            string path = Environment.Is64BitOperatingSystem ? "software/wow6432node/valnebex/valnebexac/webserver" : "software/valnebex/valnebexac/webserver";
            string key = Path.Combine(registry, "LocalMachine", path);
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values>" +
                "<value name=\"PathToInstallation\" type=\"string\">" + installation + "</value>" +
                "<value name=\"SMHostPort\" type=\"int\">8443</value>" +
                "<value name=\"HostPort\" type=\"int\">443</value>" +
                "<value name=\"Language\" type=\"string\">de-DE</value>" +
                "</values>");
        }

        // Load builds the path PathToInstallation + "WebServer\ProtectorNet.exe.config". Off Windows,
        // File.Exists takes the backslash as part of the file name, while XDocument.Load (through a
        // file URI) takes it as a separator, so the file is written under both names.
        private readonly string[] webConfigs =
        {
            installation + @"WebServer\ProtectorNet.exe.config",
            Path.Combine(installation, "WebServer", "ProtectorNet.exe.config")
        };

        public SystemSettingsDataSourceTests()
        {
            Directory.CreateDirectory(Path.Combine(installation, "WebServer"));
        }

        public void Dispose()
        {
            if (Directory.Exists(installation))
                Directory.Delete(installation, true);
        }

        private void WriteWebConfig(string connectionStrings)
        {
            foreach (string webConfig in webConfigs)
                File.WriteAllText(webConfig, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><connectionStrings>" + connectionStrings + "</connectionStrings></configuration>");
        }

        [Fact]
        public void Load_ReadsRegistryAndWebServerConfig()
        {
            WriteWebConfig("<add name=\"Other\" connectionString=\"Data Source=other\" />" +
                           "<add name=\"MainDatabaseContext\" connectionString=\"Data Source=HOST\\INST;Initial Catalog=ProtectorNet\" providerName=\"System.Data.SqlClient\" />");

            SystemSettingsViewModel settings = SystemSettingsDataSource.Load();

            Assert.Equal("Data Source=HOST\\INST;Initial Catalog=ProtectorNet", settings.ConnectionString);
            Assert.Equal(installation, settings.InstallationPath);
            Assert.Equal(8443, settings.SysManagerPort);
            Assert.Equal(443, settings.WebServerPort);
            Assert.Equal(installation + "WebServer", settings.WebPath);
        }

        [Fact]
        public void Load_WithoutMainDatabaseContext_GivesNullConnectionString()
        {
            WriteWebConfig("<add name=\"Other\" connectionString=\"Data Source=other\" />");

            Assert.Null(SystemSettingsDataSource.Load().ConnectionString);
        }

        [Fact]
        public void Load_WithoutWebServerConfig_Throws()
        {
            Assert.Throws<FileNotFoundException>(() => SystemSettingsDataSource.Load());
        }

        [Fact]
        public void Load_WithoutInstallationFolder_ReturnsNull()
        {
            Directory.Delete(installation, true);

            Assert.Null(SystemSettingsDataSource.Load());
        }

        [Fact]
        public void GetLanguage_ReadsRegistryLanguage()
        {
            Assert.Equal("de-DE", SystemSettingsDataSource.GetLanguage());
        }
    }
}
