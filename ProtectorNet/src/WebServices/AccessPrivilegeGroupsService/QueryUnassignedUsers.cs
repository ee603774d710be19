using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // QueryUnassignedUsers
    //

    /// <summary>
    /// Query for unassigned users by access privilege group id
    /// and paging support
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/{Id}/Users/Unassigned", "GET")]
    public class QueryUnassignedUsers : PermissionBasedGenericPagedRequest<User>
    {
        /// <summary>
        /// Lists users not yet in the group given by Id, for picking which users to add next.
        /// </summary>
        public QueryUnassignedUsers()
            : base(Permissions.Manage_Access_Privilege_Groups)
        {
        }

        /// <summary>
        /// Unique id of the access privilege group
        /// </summary>
        [Description("Unique id of the access privilege group")]
        [Required]
        public int Id { get; set; }
    }
}
