using System.Net;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// In multi-tenant mode the first label of the request's host name is the tenant's end point:
    /// "acme.example.com" puts "acme" in req.Items["Subdomain"] and the tenant listing that end
    /// point (null when none does) in req.Items["Tenant"].
    /// </summary>
    public class TenantRequestFilter
    {
        private IMultiTenantConfigurationManager multiTenantConfigurationManager = IOC.R<IMultiTenantConfigurationManager>(true);

        public void RequestFilter(IHttpRequest req, IHttpResponse res, object requestDto)
        {
            // One read of MultiTenant.config per request: multi-tenant mode is on while it lists a tenant.
            var configuration = multiTenantConfigurationManager.LoadConfiguration();
            if (configuration.ConfigurationItems.Count == 0)
            {
                return;
            }

            var subdomain = ((HttpListenerRequest)req.OriginalRequest).Url.Host.Split('.')[0];

            req.Items["Subdomain"] = subdomain;
            req.Items["Tenant"] = configuration.GetTenantConfigByEndpoint(subdomain);
        }
    }
}
