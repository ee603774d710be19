/*
 * Maps PUT /api/Holidays/{Id} onto the generic property-update request for holidays.
 */
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.HolidaysService
{
    [Route("/api/Holidays/{Id}", "PUT")]
    public class UpdateHoliday : GenericUpdateRequest
    {
    }
}
