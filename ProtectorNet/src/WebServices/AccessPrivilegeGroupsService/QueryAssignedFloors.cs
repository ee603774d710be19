using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // QueryAssignedFloors
    //

    /// <summary>
    /// Query for assigned floors by id
    /// and paging support
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/{Id}/Floors", "GET")]
    public class QueryAssignedFloors : PermissionBasedGenericPagedRequest<FloorAssignmentInfo>
    {
        /// <summary>
        /// Lists floors already assigned to the group given by Id, each paired with its time zone.
        /// </summary>
        public QueryAssignedFloors()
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
