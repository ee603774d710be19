/*
 * DELETE request for a floor holiday time zone, routed with or without an Id in the path.
 */
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.FloorHolidayTimeZonesService
{
    [Route("/api/FloorHolidayTimeZones", "DELETE")]
    [Route("/api/FloorHolidayTimeZones/{Id}", "DELETE")]
    public class DeleteFloorHolidayTimeZones : GenericDeleteRequest
    {
    }
}
