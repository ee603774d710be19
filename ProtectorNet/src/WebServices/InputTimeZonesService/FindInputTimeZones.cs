/*
 * Declares the GET request that fetches one input time zone by the Id in the path.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.InputTimeZonesService
{
    [Route("/api/InputTimeZones/{Id}", "GET")]
    public class FindInputTimeZones : GenericFindRequest
    {
    }
}
