/*
 * Paged holiday listing, reachable at /api/Holidays or with a permission in the path.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.HolidaysService
{
    [Route("/api/Holidays", "GET")]
    [Route("/api/Holidays/ByPrivilege/{Permission}", "GET")]
    public class QueryHolidays : PermissionBasedGenericPagedRequest<Holiday>
    {
        /// <summary>
        /// Hands Manage_Holidays to the generic permission-based paged request.
        /// </summary>
        public QueryHolidays() : base(Permissions.Manage_Holidays)
        {
        }
    }
}
