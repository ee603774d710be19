using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ProtectorNet.Licensing;

namespace ProtectorNet.Dao
{
    /// <summary>
    /// Licence keys of a customer. The commit holds no response key format, so no response key is
    /// accepted: a customer runs as Trial for TrialPeriodDays from OriginalLicenseStartDate and is
    /// Expired after it.
    /// </summary>
    public static class RequestLic
    {
        public const int TrialPeriodDays = 30;

        /// <summary>
        /// Works out the licence from the stored start date and keys. A stored SKey is only ever
        /// written after ParseResponseKey accepted it, which it never does, so it grants nothing;
        /// LUL (the grace start of a lapsed licensed key) has no licensed key to apply to.
        /// </summary>
        public static LicenseInfo GetLicStatus(DateTime origStart, string accountNumber, byte[] lKey, byte[] dKey, byte[] fKey, byte[] sKey, DateTime? lul)
        {
            long account;
            long? accountNumberValue = Int64.TryParse(accountNumber, out account) ? account : (long?)null;
            var trialEnd = origStart.AddDays(TrialPeriodDays);
            // A customer without its generated keys never had a trial.
            if (lKey == null || dKey == null || fKey == null || DateTime.UtcNow >= trialEnd)
            {
                return LicenseInfo.Expired(new List<FeatureSelection>(), accountNumberValue, trialEnd);
            }
            return LicenseInfo.Create(accountNumberValue, LicenseStatus.Trial, FeatureSelection.Essentials, new List<FeatureSelection>(), trialEnd);
        }

        /// <summary>
        /// Throws for every key: no response key format exists, so none is valid.
        /// </summary>
        public static void ParseResponseKey(string responseKey, long accountNumber)
        {
            throw new InvalidOperationException("Invalid Response Key Specified");
        }

        /// <summary>
        /// Encodes the request: today and the licence start (days since 2000-01-01), the account
        /// number and a digest of this machine's MAC, CPU and disk ids, as dash-grouped base 32.
        /// </summary>
        public static string GenerateRequestKey(DateTime today, DateTime origStart, long accountNumber, string mac, string cpuId, string hdId)
        {
            var epoch = new DateTime(2000, 1, 1);
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes((ushort)(today.Date - epoch).TotalDays));
            data.AddRange(BitConverter.GetBytes((ushort)(origStart.Date - epoch).TotalDays));
            data.AddRange(BitConverter.GetBytes(accountNumber));
            using (var sha = SHA1.Create())
            {
                data.AddRange(sha.ComputeHash(Encoding.UTF8.GetBytes(mac + "|" + cpuId + "|" + hdId)).Take(5));
            }
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            var key = new StringBuilder();
            for (int bit = 0; bit < data.Count * 8; bit += 5)
            {
                int value = 0;
                for (int i = bit; i < bit + 5; i++)
                {
                    value = (value << 1) | (i < data.Count * 8 ? (data[i / 8] >> (7 - i % 8)) & 1 : 0);
                }
                if (bit > 0 && key.Length % 6 == 5) key.Append('-');
                key.Append(alphabet[value]);
            }
            return key.ToString();
        }

        public static byte[] GetDKey() { return NewKey(); }
        public static byte[] GetMKey() { return NewKey(); }
        public static byte[] GetFKey() { return NewKey(); }

        /// <summary>
        /// A random per-customer key, stored with the customer when it is first set up.
        /// </summary>
        private static byte[] NewKey()
        {
            var key = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return key;
        }
    }
}
