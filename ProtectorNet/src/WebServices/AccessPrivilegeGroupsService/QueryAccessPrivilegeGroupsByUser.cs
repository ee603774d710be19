using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Common.Data;
using ServiceStack.ServiceHost;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // QueryAccessPrivilegeGroupsByUser
    //

    /// <summary>
    /// Query for access privilege group with optional filtering
    /// and paging support for the specified user
    /// </summary>
    [Route("/api/Users/{UserId}/AccessPrivilegeGroups", "GET")]
    public class QueryAccessPrivilegeGroupsByUser : PermissionBasedGenericPagedRequest<AccessPrivilegeGroup>
    {
        /// <summary>
        /// Unique id of the user
        /// </summary>
        [Required]
        [Description("Unique id of the user")]
        public int UserId { get; set; }

        /// <summary>
        /// Listing one user's groups is gated by user management rather than group management,
        /// since it serves the user screens.
        /// </summary>
        public QueryAccessPrivilegeGroupsByUser()
            : base(Permissions.Manage_Users)
        {
        }
    }
}
