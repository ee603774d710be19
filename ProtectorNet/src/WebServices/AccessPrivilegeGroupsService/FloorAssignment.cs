using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    /// <summary>
    /// FloorAssignment
    /// </summary>
    public class FloorAssignment
    {
        /// <summary>
        /// Unique id of the time zone
        /// </summary>
        [Required]
        [Description("Unique id of the time zone")]
        public int TimeZoneId { get; set; }

        /// <summary>
        /// Unique id of the floor
        /// </summary>
        [Required]
        [Description("Unique id of the floor")]
        public int FloorId { get; set; }
    }
}
