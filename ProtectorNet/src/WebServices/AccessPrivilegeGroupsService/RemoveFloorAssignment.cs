using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // RemoveFloorAssignment
    //

    /// <summary>
    /// Remove floor assignment
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/{Id}/Floors/{FloorId}", "DELETE")]
    public class RemoveFloorAssignment
    {
        /// <summary>
        /// Unique id of the access privilege group
        /// </summary>
        [Required]
        [Description("Unique id of the access privilege group")]
        public int Id { get; set; }

        /// <summary>
        /// Unique id of the floor
        /// </summary>
        [Required]
        [Description("Unique id of the floor")]
        public int FloorId { get; set; }
    }
}
