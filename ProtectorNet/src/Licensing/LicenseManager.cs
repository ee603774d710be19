using ProtectorNet.CommServer;
using ProtectorNet.Db;

namespace ProtectorNet.Licensing
{
    /// <summary>
    /// Reads and updates a customer's licence state.
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// Retrieves the license status for the given customer.
        /// </summary>
        LicenseInfo Status(Customer customer);

        /// <summary>
        /// Tries to update the license information for the given customer that is specified in the provided license key and
        /// returns the resulting license information. If the given license key has an invalid format, this method will throw an exception.
        /// </summary>
        LicenseInfo UpdateLicense(Customer customer, string licenseKey);

        /// <summary>
        /// Generates a unique key that is required in order to generate a license for the given customer. The request key contains the
        /// DB Primary key for the customer with some additional security-related information.
        /// </summary>
        /// <param name="customer">The customer to generate the request key for.</param>
        string GenerateRequestKey(Customer customer);
    }

    /// <summary>
    /// Implicit values; Expired is 0, so a default status reads as expired.
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>
        /// The end of the license period has been reached.
        /// </summary>
        Expired,
        /// <summary>
        /// License is in trial mode.
        /// </summary>
        Trial,
        /// <summary>
        /// License is good.
        /// </summary>
        Licensed,
        /// <summary>
        /// Either the grace period is about to end or it's already ended.
        /// </summary>
        ExpiredGracePeriod,
        /// <summary>
        /// No licence has been granted.
        /// </summary>
        NotLicensed
    }
}
