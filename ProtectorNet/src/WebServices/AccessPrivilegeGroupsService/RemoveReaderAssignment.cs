using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // RemoveReaderAssignment
    //

    /// <summary>
    /// Remove reader assignment
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/{Id}/Readers/{ReaderId}", "DELETE")]
    public class RemoveReaderAssignment
    {
        /// <summary>
        /// Unique id of the access privilege group
        /// </summary>
        [Required]
        [Description("Unique id of the access privilege group")]
        public int Id { get; set; }

        /// <summary>
        /// Unique id of the reader
        /// </summary> 
        [Required]
        [Description("Unique id of the reader")]
        public int ReaderId { get; set; }
    }
}
