/*
 * PUT request that updates a floor holiday time zone's properties by Id.
 */
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.FloorHolidayTimeZonesService
{
    [Route("/api/FloorHolidayTimeZones/{Id}", "PUT")]
    public class UpdateFloorHolidayTimeZones : GenericUpdateRequest
    {
    }
}
