using System.Linq;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Refuses with ProductNotLicensedException the requests of a signed-in administrator whose
    /// customer has no valid licence (Expired or NotLicensed). Request types marked
    /// IgnoreLicenseRequestFilter always pass; GET requests pass unless their type is marked
    /// LiceningBlockedGetRequestFilter. Requests without a session are left to the services'
    /// own authentication.
    /// </summary>
    public class LicenseRequestFilter
    {
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>(true);

        public void RequestFilter(IHttpRequest req, IHttpResponse res, object requestDto)
        {
            var requestType = requestDto.GetType();

            if (requestType.IsDefined(typeof(IgnoreLicenseRequestFilterAttribute), true))
            {
                return;
            }

            if (req.HttpMethod == HttpMethods.Get && !requestType.IsDefined(typeof(LiceningBlockedGetRequestFilterAttribute), true))
            {
                return;
            }

            var session = req.GetSession() as HCCustomSession;

            if (session == null || !session.IsAuthenticated)
            {
                return;
            }

            using (var db = new MainDatabaseContext(session))
            {
                var customer = db.Customers.First(a => a.Id == session.CustomerId);
                var status = licenseManager.Status(customer).Status;

                if (status == LicenseStatus.Expired || status == LicenseStatus.NotLicensed)
                {
                    throw new ProductNotLicensedException();
                }
            }
        }
    }
}
