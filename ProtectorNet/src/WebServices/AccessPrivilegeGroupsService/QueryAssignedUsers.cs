using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // QueryAssignedUsers
    //

    /// <summary>
    /// Query for assigned users by access privilege group id
    /// and paging support
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/{Id}/Users", "GET")]
    public class QueryAssignedUsers : PermissionBasedGenericPagedRequest<User>
    {
        /// <summary>
        /// Lists users already assigned to the group given by Id; the counterpart of
        /// QueryUnassignedUsers.
        /// </summary>
        public QueryAssignedUsers()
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
