/*
 * Maps holiday deletes, with the id in the query or the path, onto the generic delete request.
 */
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.HolidaysService
{
    [Route("/api/Holidays", "DELETE")]
    [Route("/api/Holidays/{Id}", "DELETE")]
    public class DeleteHoliday : GenericDeleteRequest
    {
    }
}
