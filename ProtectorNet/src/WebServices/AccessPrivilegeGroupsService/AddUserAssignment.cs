using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // AddUserAssignment
    //

    /// <summary>
    /// Add user assignment
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/{Id}/Users/{UserId}", "PUT")]
    public class AddUserAssignment
    {
        /// <summary>
        /// Unique id of the access privilege group
        /// </summary>
        [Required]
        [Description("Unique id of the access privilege group")]
        public int Id { get; set; }

        /// <summary>
        /// Unique id of the user
        /// </summary>
        [Required]
        [Description("Unique id of the user")]
        public int UserId { get; set; }
    }
}
