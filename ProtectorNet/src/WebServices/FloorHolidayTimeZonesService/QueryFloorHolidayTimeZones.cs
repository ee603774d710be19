/*
 * Paged GET request for floor holiday time zones, optionally by a permission in the path; the
 * constructor gives the base the manage permission.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.FloorHolidayTimeZonesService
{
    [Route("/api/FloorHolidayTimeZones", "GET")]
    [Route("/api/FloorHolidayTimeZones/ByPrivilege/{Permission}", "GET")]
    public class QueryFloorHolidayTimeZones : PermissionBasedGenericPagedRequest<HolidayFloorGroupTimeZone>
    {
        public QueryFloorHolidayTimeZones() : base(Permissions.Manage_Floor_Holiday_TimeZones)
        {
        }
    }
}
