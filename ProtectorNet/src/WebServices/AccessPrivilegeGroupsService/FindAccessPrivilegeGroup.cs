using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // FindAccessPrivilegeGroup
    //

    /// <summary>
    /// Find an access privilege group
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/{Id}", "GET")]
    public class FindAccessPrivilegeGroup : GenericFindRequest
    {
    }
}
