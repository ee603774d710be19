/*
 * Request DTO that routes GET of a single user time zone by its id.
 */
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.UserTimeZonesService
{
    [Route("/api/UserTimeZones/{Id}", "GET")]
    public class  FindUserTimeZones : GenericFindRequest
    {
    }
}
