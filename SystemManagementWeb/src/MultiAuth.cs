using System;
using System.IO;

namespace SystemManagementWeb
{
    /// <summary>
    /// Administrator accounts of a multi-tenant server, in their own file; Migrate fills it from the
    /// single-instance file when multi-tenant mode is enabled.
    /// </summary>
    public class MultiAuth : SingleAuth
    {
        public static string AuthFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MultiAuth.settings");

        protected override string FileName
        {
            get { return AuthFile; }
        }

        /// <summary>
        /// Copies the accounts of the single-instance file; false when that file does not exist.
        /// </summary>
        public bool Migrate(string singleAuthFile)
        {
            if (!File.Exists(singleAuthFile))
            {
                return false;
            }

            File.Copy(singleAuthFile, AuthFile, true);
            return true;
        }
    }
}
