using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // UpdateAccessPrivilegeGroup
    //

    /// <summary>
    /// Update an access privilege group
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/{Id}", "PUT")]
    public class UpdateAccessPrivilegeGroup : GenericUpdateRequest
    {
    }
}
