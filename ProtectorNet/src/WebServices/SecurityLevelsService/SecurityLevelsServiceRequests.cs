/*
 * Declares the request types for crisis levels: a paged GET over SecurityLevel records, reachable
 * on two routes, and a PUT that updates one crisis level by its Id.
 */
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.Db.ModelBinder;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.SecurityLevelsService
{
    [Route("/api/CrisisLevels", "GET")]
    [Route("/api/SecurityLevels/CrisisLevels", "GET")]
    public class QueryCrisisLevels : GenericPagedRequest<SecurityLevel>
    {

    }

    [Route("/api/SecurityLevels/CrisisLevels/{Id}", "PUT")]
    public class UpdateCrisisLevels : GenericUpdateRequest
    {

    }
}
