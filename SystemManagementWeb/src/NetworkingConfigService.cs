/*
 * Reads and changes the IPv4 settings of the first IP-enabled adapter through WMI. Each request
 * runs a new adapter query. Get maps the array-valued WMI properties to their first entries. Post
 * calls the adapter's methods in a chain (address mode, then gateway, then DNS) and casts each WMI
 * return code to DHCPEnableResponse, passing along the last code it got. The validator checks each
 * address field with IPAddressValidator.
 */
using System;
using System.Linq;
using System.Management;
using ServiceStack.FluentValidation;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace SystemManagementWeb
{
    /// <summary>
    /// The IPv4 settings of the host's network adapter (the first one with IP enabled); the route
    /// /api/NetworkConfig is added in AppHost.Configure. Empty fields are left out.
    /// </summary>
    public class NetworkingConfig
    {
        public bool DHCPEnabled { get; set; }
        public string IPAddress { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }
        public string DNS { get; set; }
    }

    public class NetworkingConfigResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        public DHCPEnableResponse Result { get; set; }
    }

    public class NetworkingConfigValidator : AbstractValidator<NetworkingConfig>
    {
        public NetworkingConfigValidator()
        {
            RuleFor(a => a.IPAddress).SetValidator(new IPAddressValidator());
            RuleFor(a => a.SubnetMask).SetValidator(new IPAddressValidator());
            RuleFor(a => a.Gateway).SetValidator(new IPAddressValidator());
            RuleFor(a => a.DNS).SetValidator(new IPAddressValidator());
        }
    }

    /// <summary>
    /// Reads and sets the adapter through WMI (Win32_NetworkAdapterConfiguration); the results are
    /// the return codes of its methods.
    /// </summary>
    [Authenticate]
    public class NetworkingConfigService : Service
    {
        private static ManagementObject GetAdapter()
        {
            // The adapter is whichever IP-enabled configuration WMI lists first, so on a host with
            // several adapters, only that one is read or changed.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE"))
            {
                var adapter = searcher.Get().Cast<ManagementObject>().FirstOrDefault();
                if (adapter == null)
                    throw new InvalidOperationException("No network adapter with IP enabled was found.");
                return adapter;
            }
        }

        /// <summary>
        /// WMI gives these properties as string arrays; a missing value, such as no gateway, comes
        /// back null and leaves the field null.
        /// </summary>
        private static string First(object values)
        {
            var array = values as string[];
            return array == null ? null : array.FirstOrDefault();
        }

        /// <summary>
        /// The WMI methods take arrays, so a single value is wrapped in a one-element array; null
        /// or empty becomes a null argument rather than an array holding an empty string.
        /// </summary>
        private static object Values(string value)
        {
            return string.IsNullOrEmpty(value) ? null : new[] { value };
        }

        public object Get(NetworkingConfig request)
        {
            using (var adapter = GetAdapter())
            {
                return new NetworkingConfig
                {
                    DHCPEnabled = (bool)adapter["DHCPEnabled"],
                    IPAddress = First(adapter["IPAddress"]),
                    SubnetMask = First(adapter["IPSubnet"]),
                    Gateway = First(adapter["DefaultIPGateway"]),
                    DNS = First(adapter["DNSServerSearchOrder"]),
                };
            }
        }

        /// <summary>
        /// DHCP, or the static address and mask, then the gateway and the DNS server; stops at the
        /// first code that is not a success.
        /// </summary>
        [RequiredRole("System Admin")]
        public object Post(NetworkingConfig request)
        {
            using (var adapter = GetAdapter())
            {
                // In DHCP mode, IPAddress and SubnetMask are ignored.
                var result = request.DHCPEnabled
                    ? Invoke(adapter, "EnableDHCP")
                    : Invoke(adapter, "EnableStatic", Values(request.IPAddress), Values(request.SubnetMask));
                // Codes up to SuccessfulCompletionRebootRequired count as success. For example, if
                // EnableStatic returns the reboot-required code, the chain goes on; any higher
                // code skips the gateway and DNS and is returned as it is. The gateway is set only
                // in static mode with a non-empty value, and 1 is its single cost metric.
                if (result <= DHCPEnableResponse.SuccessfulCompletionRebootRequired && !request.DHCPEnabled && !string.IsNullOrEmpty(request.Gateway))
                {
                    result = Invoke(adapter, "SetGateways", Values(request.Gateway), new ushort[] { 1 });
                }
                if (result <= DHCPEnableResponse.SuccessfulCompletionRebootRequired)
                {
                    // DNS is set in both modes; an empty DNS field passes null.
                    result = Invoke(adapter, "SetDNSServerSearchOrder", Values(request.DNS));
                }

                return new NetworkingConfigResponse { Result = result };
            }
        }

        /// <summary>
        /// InvokeMethod with an argument array returns the method's ReturnValue. Convert.ToInt32
        /// accepts WMI's unsigned return type, and the enum cast keeps unknown codes as plain
        /// numbers.
        /// </summary>
        private static DHCPEnableResponse Invoke(ManagementObject adapter, string method, params object[] args)
        {
            return (DHCPEnableResponse)Convert.ToInt32(adapter.InvokeMethod(method, args));
        }
    }
}
