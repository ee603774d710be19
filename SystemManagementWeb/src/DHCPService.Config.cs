/*
 * Validates IP address fields and names the numeric result codes of a DHCP enable call.
 * IPAddressValidator plugs into FluentValidation rules, so a property using it fails with the
 * "IPInvalid" error code when its text does not parse as an address.
 */
using System.Management;
using System.Net;
using Microsoft.Win32;
using ServiceStack.FluentValidation;
using ServiceStack.FluentValidation.Validators;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace SystemManagementWeb
{
    /// <summary>
    /// Names each numeric result code; only 0 and 1 mean success, and 1 also means a reboot is
    /// needed before the change applies.
    /// </summary>
    public enum DHCPEnableResponse
    {
        SuccessfulCompletionNoRebootRequired = 0,
        SuccessfulCompletionRebootRequired = 1,
        MethodNotSupportedOnThisPlatform = 64,
        UnknownFailure = 65,
        InvalidSubnetMask = 66,
        AnErrorOccurredWhileProcessingAnInstanceThatWasReturned = 67,
        InvalidInputParameter = 68,
        MoreThanFiveGatewaysSpecified = 69,
        InvalidIPAddress = 70,
        InvalidGatewayIPAddress = 71,
        AnErrorOccurredWhileAccessingTheRegistryForTheRequestedInformation = 72,
        InvalidDomainName = 73,
        InvalidHostName = 74,
        NoPrimaryOrSecondaryWINSServerDefined = 75,
        InvalidFile = 76,
        InvalidSystemPath = 77,
        FileCopyFailed = 78,
        InvalidSecurityParameter = 79,
        UnableToConfigureTCPIPService = 80,
        UnableToConfigureDHCPService = 81,
        UnableToRenewDHCPLease = 82,
        UnableToReleaseDHCPLease = 83,
        IPNotEnabledOnAdapter = 84,
        IPXNotEnabledOnAdapter = 85,
        FrameOrNetworkNumberBoundsError = 86,
        InvalidFrameType = 87,
        InvalidNetworkNumber = 88,
        DuplicateNetworkNumber = 89,
        ParameterOutOfBounds = 90,
        AccessDenied = 91,
        OutOfMemory = 92,
        AlreadyExists = 93,
        PathFileOrObjectNotFound = 94,
        UnableToNotifyService = 95,
        UnableToNotifyDNSService = 96,
        InterfaceNotConfigurable = 97,
        NotAllDHCPLeasesCouldBeReleasedOrRenewed = 98,
        DHCPNotEnabledOnTheAdapter = 100
    }

    /// <summary>
    /// Passes empty input and checks non-empty text only for address syntax. A rule that needs a
    /// value must add its own not-empty check.
    /// </summary>
    public class IPAddressValidator : PropertyValidator
    {
        public IPAddressValidator()
            : base("Invalid IP Address Specified", "IPInvalid")
        {
        }

        protected override bool IsValid(PropertyValidatorContext context)
        {
            // The "as" cast turns a non-string property value into null, which then passes the
            // check below.
            var str = context.PropertyValue as string;
            if (string.IsNullOrEmpty(str)) return true;

            IPAddress address;
            return IPAddress.TryParse(str, out address);
        }
    }
}
