using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // QueryFloorsByPartition
    //

    /// <summary>
    /// Query for floors by partition
    /// and paging support
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/AvailableFloors/{PartitionId}", "GET")]
    public class QueryFloorsByPartition : PermissionBasedGenericPagedRequest<FloorInfo>
    {
        /// <summary>
        /// Lists the floors in a partition that can be offered for assignment; PartitionId is taken
        /// from the route.
        /// </summary>
        public QueryFloorsByPartition()
            : base(Permissions.Manage_Access_Privilege_Groups)
        {
        }

        /// <summary>
        /// Unique id of the partition
        /// </summary>
        [Description("Unique id of the partition")]
        [Required]
        public int PartitionId { get; set; }
    }
}
