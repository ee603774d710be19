using System;
using System.Text;
using log4net;
using ProtectorNet.Dao;

namespace ProtectorNet.Licensing
{
    public class LocalLicenseManager : ILicenseManager
    {
        /// <summary>
        /// Determines the license Status of the controller
        /// </summary>
        /// <returns></returns>
        public LicenseInfo Status(ProtectorNet.Db.Customer customer)
        {
            // The status is derived from the keys stored on the customer each time, not cached.
            return RequestLic.GetLicStatus(  customer.OriginalLicenseStartDate, customer.AccountNumber, customer.LKey,
                                                    customer.DKey, customer.FKey, customer.SKey, customer.LUL);
        }

        /// <summary>
        /// Updates the License, if the key is invalid it will throw an exception
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        public LicenseInfo UpdateLicense(ProtectorNet.Db.Customer customer, string licenseKey)
        {
            // Dashes are removed and letters upper-cased so typed keys in any grouping or case
            // compare equal; a null key stays null and is rejected below.
            var responseKey = licenseKey == null ? null : licenseKey.Replace("-", "").ToUpper();

            //  Response key should have been exactly 25 characters long!
            if (String.IsNullOrEmpty(responseKey) || responseKey.Length != 25)
            {
                throw new InvalidOperationException("Invalid Response Key Specified");
            }

            try
            {
                // Parsing throws on a key that does not match the account, so the customer's SKey
                // is only replaced after a successful parse.
                RequestLic.ParseResponseKey(responseKey, Convert.ToInt64(customer.AccountNumber));
                customer.SKey = Encoding.ASCII.GetBytes(responseKey);
                return Status(customer);
            }
            catch (Exception ex)
            {
                log.Error("Error Updating License", ex);
                // Every parse failure surfaces as the same message; the cause is only in the log.
                throw new InvalidOperationException("Invalid Response Key Specified");
            }
        }

        /// <summary>
        /// Generates a request key, given the License details (stored to verify against updating 
        /// license via a different key)
        /// </summary>
        /// <returns></returns>
        public string GenerateRequestKey(ProtectorNet.Db.Customer customer)
        {
            // The request key ties in today's UTC date and this machine's MAC, CPU and disk IDs,
            // so a key generated elsewhere or on another day differs.
            return RequestLic.GenerateRequestKey(DateTime.UtcNow.Date, customer.OriginalLicenseStartDate, Convert.ToInt64(customer.AccountNumber),
                                                 Common.Data.Helpers.NetworkingHelper.GetMac(), Common.Data.Helpers.NetworkingHelper.GetCPUId(), Common.Data.Helpers.NetworkingHelper.GetHDId());
        }

        static readonly ILog log = LogManager.GetLogger(typeof (ILicenseManager));
    }
}
