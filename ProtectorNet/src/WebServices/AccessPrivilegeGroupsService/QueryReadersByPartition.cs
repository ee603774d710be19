using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // QueryReadersByPartition
    //

    /// <summary>
    /// Query for readers by partition
    /// and paging support
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/AvailableReaders/{PartitionId}", "GET")]
    public class QueryReadersByPartition : PermissionBasedGenericPagedRequest<ReaderInfo>
    {
        /// <summary>
        /// Lists the readers in a partition that can be offered for assignment; PartitionId is
        /// taken from the route.
        /// </summary>
        public QueryReadersByPartition()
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
