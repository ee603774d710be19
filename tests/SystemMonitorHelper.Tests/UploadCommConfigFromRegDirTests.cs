using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SystemMonitorHelper.Tests
{
    /// <summary>
    /// Runs SystemMonitorHelper.exe as its users do, under mono, with Mono's file registry kept in
    /// a temporary folder (MONO_REGISTRY_PATH).
    /// </summary>
    public class UploadCommConfigFromRegDirTests : IDisposable
    {
        private const string RegKey = "HKEY_LOCAL_MACHINE\\Software\\Valnebex\\ConfigDir";
        /// <summary>
        /// A fresh folder per test instance. xUnit builds one instance per test, so tests never
        /// share a registry, and Dispose deletes the folder with everything in it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "smh-" + Guid.NewGuid().ToString("N"));
        private readonly string registry;

        public UploadCommConfigFromRegDirTests()
        {
            registry = Path.Combine(root, "registry");
            Directory.CreateDirectory(registry);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private void SetRegistryValue(string value)
        {
            // Mirrors RegKey under the LocalMachine hive of MONO_REGISTRY_PATH, with ConfigDir
            // stored as a string value in values.xml.
            string keyFolder = Path.Combine(registry, "LocalMachine", "software", "valnebex");
            Directory.CreateDirectory(keyFolder);
            File.WriteAllText(Path.Combine(keyFolder, "values.xml"),
                "<values><value name=\"ConfigDir\" type=\"string\">" + value + "</value></values>");
        }

        private int Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemMonitorHelper.exe");
            // Mono splits the argument line like a shell, so each argument is single-quoted to keep
            // the registry key's backslashes.
            var start = new ProcessStartInfo("mono", "'" + exe + "'" + string.Concat(Array.ConvertAll(args, a => " '" + a + "'")))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (var process = Process.Start(start))
            {
                // Standard error is read to the end before waiting, so the child cannot block on a
                // full pipe while the test waits for it to exit.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void Upload_CopiesIntoRegistryFolderAndKeepsEarlierCopyAsBak()
        {
            string output = Path.Combine(root, "out") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(output);
            SetRegistryValue(output);
            // This earlier copy is what must survive as comm.config.bak.
            File.WriteAllText(Path.Combine(output, "comm.config"), "old");
            string input = Path.Combine(root, "new.config");
            File.WriteAllText(input, "new");

            int code = Run("UploadCommConfigFromRegDir", "-regkey", RegKey, "-inputfile", input, "-outputfilename", "comm.config");

            Assert.Equal(0, code);
            Assert.Equal("new", File.ReadAllText(Path.Combine(output, "comm.config")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(output, "comm.config.bak")));
        }

        [Fact]
        public void Upload_ExitCodes()
        {
            string input = Path.Combine(root, "new.config");
            File.WriteAllText(input, "new");

            Assert.Equal(1, Run());
            Assert.Equal(2, Run("UploadCommConfigFromRegDir", "-regkey", RegKey, "-inputfile", input));
            // No registry value is written in this test, so even the full argument set must give
            // 3. No arguments give 1, and a missing -outputfilename gives 2.
            Assert.Equal(3, Run("UploadCommConfigFromRegDir", "-regkey", RegKey, "-inputfile", input, "-outputfilename", "comm.config"));
        }
    }
}
