/*
 * Request DTO that routes PUT of one user time zone by id to GenericUpdateRequest.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.UserTimeZonesService
{
    [Route("/api/UserTimeZones/{Id}", "PUT")]
    public class UpdateUserTimeZones : GenericUpdateRequest
    {
    }
}
