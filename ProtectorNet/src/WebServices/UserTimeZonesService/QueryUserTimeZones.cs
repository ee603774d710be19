/*
 * Paged GET request for user time zones, with an optional Permission path segment; it passes
 * Manage_User_TimeZones to its permission-based base class.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.UserTimeZonesService
{
    [Route("/api/UserTimeZones", "GET")]
    [Route("/api/UserTimeZones/ByPrivilege/{Permission}", "GET")]
    public class QueryUserTimeZones : PermissionBasedGenericPagedRequest<UserTimeZone>
    {
        public QueryUserTimeZones()
            : base(Permissions.Manage_User_TimeZones)
        {

        }
    }
}
