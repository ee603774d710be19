/*
 * Maps GET /api/Holidays/{Id} onto the generic single-record find request.
 */
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.HolidaysService
{
    [Route("/api/Holidays/{Id}", "GET")]
    public class FindHolidays : GenericFindRequest
    {
    }
}
