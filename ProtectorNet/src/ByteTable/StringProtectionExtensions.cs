using System;
using System.Security.Cryptography;
using System.Text;

namespace ProtectorNet
{
    /// <summary>
    /// Stored secrets such as the panels' Wi-Fi passphrase: protected with the machine's data
    /// protection key (DPAPI, machine scope) and kept as base64.
    /// </summary>
    public static class StringProtectionExtensions
    {
        public static string AsEncrypted(this string plain)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.LocalMachine));
        }

        public static string AsDecrypted(this string cipher)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cipher), null, DataProtectionScope.LocalMachine));
        }
    }
}
