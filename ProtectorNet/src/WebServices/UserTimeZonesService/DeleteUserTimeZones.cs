/*
 * Request DTO that routes DELETE of user time zones, with or without an id in the path.
 */
using ServiceStack.ServiceHost;


namespace ProtectorNet.WebServices.UserTimeZonesService
{
    [Route("/api/UserTimeZones", "DELETE")]
    [Route("/api/UserTimeZones/{Id}", "DELETE")]
    public class DeleteUserTimeZones : GenericDeleteRequest
    {
    }
}
