using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    //
    // ModifyFloorAssignment
    //

    /// <summary>
    /// Modify floor assignment
    /// </summary>
    [Route("/api/AccessPrivilegeGroups/{Id}/Floors/{FloorId}/{TimeZoneId}", "PUT")]
    public class ModifyFloorAssignment
    {
        /// <summary>
        /// Unique id of the access privilege group
        /// </summary>
        [Required]
        [Description("Unique id of the access privilege group")]
        public int Id { get; set; }

        /// <summary>
        /// Unique id of the time zone assumed based on route
        /// </summary>
        [Required]
        public int TimeZoneId { get; set; }

        /// <summary>
        /// Unique id of the floor
        /// </summary> 
        [Required]
        [Description("Unique id of the floor")]
        public int FloorId { get; set; }
    }
}
