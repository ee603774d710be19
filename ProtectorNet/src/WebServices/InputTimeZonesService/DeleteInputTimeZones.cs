/*
 * Declares the DELETE request for input time zones, routed both with and without an Id in the
 * path.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.InputTimeZonesService
{
    [Route("/api/InputTimeZones", "DELETE")]
    [Route("/api/InputTimeZones/{Id}", "DELETE")]
    public class DeleteInputTimeZones : GenericDeleteRequest
    {
    }
}
