using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // DeleteAccessPrivilegeGroup
    //

    /// <summary>
    /// Delete an access privilege group
    /// </summary>
    [Route("/api/AccessPrivilegeGroups", "DELETE")]
    [Route("/api/AccessPrivilegeGroups/{Id}", "DELETE")]
    public class DeleteAccessPrivilegeGroup : GenericDeleteRequest
    {
    }
}
