using System.Net;
using System.Net.NetworkInformation;

namespace ProtectorNet.WebServices
{
    public static class DnsHelper
    {
        /// <summary>
        /// This machine's fully qualified domain name: the host name plus the domain when one is
        /// set and not already part of it.
        /// </summary>
        public static string GetFQDN()
        {
            var domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            var hostName = Dns.GetHostName();
            if (!string.IsNullOrEmpty(domainName) && !hostName.EndsWith("." + domainName))
            {
                hostName += "." + domainName;
            }
            return hostName;
        }
    }
}
