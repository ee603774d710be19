/*
 * Declares the paged GET request that lists input time zones, including a route that carries a
 * permission in its path. The constructor passes Manage_Input_TimeZones to the base class.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.InputTimeZonesService
{
    [Route("/api/InputTimeZones", "GET")]
    [Route("/api/InputTimeZones/ByPrivilege/{Permission}", "GET")]
    public class QueryInputTimeZones : PermissionBasedGenericPagedRequest<InputTimeZone>
    {
        public QueryInputTimeZones() : base(Permissions.Manage_Input_TimeZones)
        {
        }
    }
}
