/*
 * Exposes three licensing endpoints for the signed-in customer: reading license status, installing
 * a response key, and generating a request key. Each handler opens a database context for the
 * session and loads the Customer row whose Id equals the session's CustomerId. Installing a key
 * rebuilds the license from the stored keys with the new one in place. It then rejects the key if
 * live doors, partitions or unsupported panel types exceed what that license allows, and saves
 * only when every check passes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Text;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Dao;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.LicensingService
{
    /// <summary>
    /// Every endpoint needs an authenticated session; Put and Post also carry RequiresSysAdmin,
    /// while Get does not.
    /// </summary>
    [Authenticate]
    [ServiceDescription("Licensing Service", "Manage system-wide licensing")]
    public class LicensingService : HCServiceBase
    {
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>(true);

        [ServiceMethodDescription("Get license Status")]
        [ServiceReturnType(typeof(GetStatusResponse))]
        public Object Get(GetStatus request)
        {
	        var session = AdminSession;
            using (var ctx = new MainDatabaseContext(session, -1))
            {
                // First throws InvalidOperationException when no customer matches the session, so
                // a session without a customer row fails here rather than returning a status.
                Customer cu = (from a in ctx.Customers where (a.Id == session.CustomerId) select a).First();
                return
                    new GetStatusResponse
                        {
                            Status = licenseManager.Status(cu)
                        };
            }

        }


        [ServiceMethodDescription("Update current license")]
        [ServiceReturnType(typeof(UpdateLicenseResponse))]
        [RequiresSysAdmin]
        public Object Put(UpdateLicense request)
        {
            var session = AdminSession;

            using (var ctx = new MainDatabaseContext(session, -1))
            {

                Customer cu = (from a in ctx.Customers where (a.Id == session.CustomerId) select a).First();

                // Convert.ToInt64 throws FormatException for a non-numeric account number string
                // and yields 0 for a null one.
                RequestLic.ParseResponseKey(request.Responsekey.Trim(),
                                            Convert.ToInt64(cu.AccountNumber));
                    // The new key is set on the tracked entity before GetLicStatus runs, so the
                    // status below reflects this key; nothing reaches the database until
                    // SaveChanges at the end.
                    cu.SKey = System.Text.Encoding.ASCII.GetBytes(request.Responsekey.Trim());
                LicenseInfo current  = RequestLic.GetLicStatus(cu.OriginalLicenseStartDate, cu.AccountNumber, cu.LKey, cu.DKey, cu.FKey, cu.SKey, cu.LUL);

                int doorCount =
                    ctx.Doors
                        .Where(x => x.DeletedOn == null)
                        .Count();

                // Only rows with no DeletedOn count, and the check is strict: a license for 10
                // doors accepts exactly 10 live doors, while 12 throws "Only Supports 10 Doors but
                // 12 are configured".
                if (doorCount > current.NumberOfDoorsSupported)
                {
                    throw new InvalidOperationException(string.Format("Requested License Only Supports {0} Doors but {1} are configured",current.NumberOfDoorsSupported,doorCount));
                }

                // Each feature check runs only when the license lacks that feature, and Any stops
                // at the first live row instead of counting them all.
                if (!current.SupportsElevator)
                {
                    if (ctx.Elevators.Where(x => x.DeletedOn == null).Any())
                    {
                        throw new InvalidOperationException("Requested license does not support elevator panels, but elevator panels are configured"); 
                    }
                }

                if (!current.SupportsIO)
                {
                    // OfType narrows panels to the IOPanel subtype, so other live panel kinds do
                    // not block a license without I/O support.
                    if (ctx.Panels.OfType<IOPanel>().Where(x => x.DeletedOn == null).Any())
                    {
                        throw new InvalidOperationException("Requested license does not support I/O panels, but I/O panels are configured");
                    }
                }

                if (!current.SupportsUnmanagedDoors)
                {
                    if (ctx.UnmanagedDoors.Where(x => x.DeletedOn == null).Any())
                    {
                        throw new InvalidOperationException("Request license does not support unmanaged doors, but unmanaged doors are configured");
                    }
                }

                int partitionCount =
                    ctx.Partitions
                        .Where(x => x.DeletedOn == null)
                        .Count();

                if (partitionCount > current.NumberOfPartitions)
                {
                    throw new InvalidOperationException(string.Format("Requested License Only Supports {0} Partitions but {1} are configured", current.NumberOfPartitions, partitionCount));
                }

                // Reached only after every check passes; any throw above disposes the context
                // unsaved, so the customer keeps its previous key.
                ctx.SaveChanges();
                return
                    new UpdateLicenseResponse();
            }
        }


        [ServiceMethodDescription("Generate license request key")]
        [ServiceReturnType(typeof(GenerateLicenseKeyResponse))]
        [RequiresSysAdmin]
        public Object Post(GenerateLicenseKey request)
        {
            var session = AdminSession;

            using (var ctx = new MainDatabaseContext(session, -1))
            {
                Customer cu = (from a in ctx.Customers where (a.Id == session.CustomerId) select a).First();

                // The long is stored as a string, which Put later converts back with
                // Convert.ToInt64.
                cu.AccountNumber = request.AccountNumber.ToString();

                // Saved before the key is generated, so the new account number is stored even if
                // GenerateRequestKey throws.
                ctx.SaveChanges();

                return
                new GenerateLicenseKeyResponse
                {
                    Key = licenseManager.GenerateRequestKey(cu)
                };
            }
        }
    }

    #region Get License Status

    /// <summary>
    /// GET and PUT share this path and are told apart by verb; key generation has its own path.
    /// </summary>
    [Route("/api/Licensing", "GET")]
    [IgnoreLicenseRequestFilter]
    [NotDocumented]
    public class GetStatus
    {
    }

    public class GetStatusResponse
    {

        [Description("License Status")]
        public LicenseInfo Status { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion

    #region Update License
    [Route("/api/Licensing", "PUT")]
    [IgnoreLicenseRequestFilter]
    [NotDocumented]
    public class UpdateLicense
    {
        [Required]
        [Description("License Response Key")]
        public string Responsekey { get; set; }
    }

    public class UpdateLicenseResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion

    #region Generate Request Key
    [Route("/api/Licensing/GenerateKey", "POST")]
    [IgnoreLicenseRequestFilter]
    [NotDocumented]
    public class GenerateLicenseKey
    {
        [Required]
        [Description("Customer Account Number")]
        public long AccountNumber { get; set; }

    }

    public class GenerateLicenseKeyResponse
    {
        [Description("Generated request key")]
        public string Key { get; set; }

        public ResponseStatus ResponseStatus { get; set; }
    }
    #endregion


}
