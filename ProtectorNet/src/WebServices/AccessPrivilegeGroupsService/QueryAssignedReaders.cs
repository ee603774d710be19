using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // QueryAssignedReaders
    //

    /// <summary>
    /// Query for assigned readers by id
    /// and paging support
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/{Id}/Readers", "GET")]
    public class QueryAssignedReaders : PermissionBasedGenericPagedRequest<ReaderAssignmentInfo>
    {
        /// <summary>
        /// Lists readers already assigned to the group given by Id, each paired with its time zone.
        /// </summary>
        public QueryAssignedReaders()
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
