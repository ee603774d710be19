/*
 * GET request for one floor holiday time zone by Id.
 */
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.FloorHolidayTimeZonesService
{
    [Route("/api/FloorHolidayTimeZones/{Id}", "GET")]
    public class FindFloorHolidayTimeZones : GenericFindRequest
    {
    }
}
