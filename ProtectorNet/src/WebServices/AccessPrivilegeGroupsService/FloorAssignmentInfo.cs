using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    /// <summary>
    /// Floor Assignment Info
    /// </summary>
    public class FloorAssignmentInfo
    {
        /// <summary>
        /// Unique id of the time zone
        /// </summary>
        [Required]
        [Description("Unique id of the time zone")]
        public int TimeZoneId { get; set; }

        /// <summary>
        /// Name of the floor
        /// </summary>
        [Required]
        [Description("Name of the floor")]
        public string  Name { get; set; }

        /// <summary>
        /// Unique id of the access privilege group
        /// </summary>
        [Required]
        [Description("Unique id of the access privilege group")]
        public int Id { get; set; }

        /// <summary>
        /// Name of the parent elevator
        /// </summary>
        [Description("Name of the parent elevator")]
        public string ParentName { get; set; }

        /// <summary>
        /// Unique indentifer of the elevator that the reader is attached to
        /// </summary>
        [Description("Unique indentifer of the elevator that the reader is attached to")]
        public int ElevatorId { get; set; }
    }
}
