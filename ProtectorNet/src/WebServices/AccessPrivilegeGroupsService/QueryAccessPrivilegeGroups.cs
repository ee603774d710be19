using ServiceStack.ServiceHost;
using ProtectorNet.Db;
using System.ComponentModel;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // QueryAccessPrivilegeGroups
    //

    /// <summary>
    /// Query for access privilege group with optional filtering
    /// and paging support
    /// </summary>
    [Route("/api/AccessPrivilegeGroups", "GET")]
    [Route("/api/AccessPrivilegeGroups/ByPrivilege/{Permission}", "GET")]
    public class QueryAccessPrivilegeGroups : PermissionBasedGenericPagedRequest<AccessPrivilegeGroup>
    {
        /// <summary>
        /// Listing groups requires the group-management permission; the ByPrivilege route lets the
        /// caller name a different permission in its path.
        /// </summary>
        public QueryAccessPrivilegeGroups()
            : base(Permissions.Manage_Access_Privilege_Groups)
        {
        }

        /// <summary>
        /// Optional Partition Id to scope to
        /// </summary>
        [Description("Optional Partition Id to scope to")]
        public int? PartitionId { get; set; }
    }
}
