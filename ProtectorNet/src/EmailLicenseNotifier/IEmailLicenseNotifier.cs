namespace ProtectorNet.EmailLicenseNotifier
{
    /// <summary>
    /// Marks the component that e-mails licence expiry warnings.
    /// </summary>
    public interface IEmailLicenseNotifier
    {
    }
}
