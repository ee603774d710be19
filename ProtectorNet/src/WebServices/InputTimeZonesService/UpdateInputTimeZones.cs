/*
 * Declares the PUT request that updates the input time zone identified by the Id in the path.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.InputTimeZonesService
{
    [Route("/api/InputTimeZones/{Id}", "PUT")]
    public class UpdateInputTimeZones : GenericUpdateRequest
    {
    }
}
