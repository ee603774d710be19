using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    /// <summary>
    /// Reader Assignment Info
    /// </summary>
    public class ReaderAssignmentInfo
    {
        /// <summary>
        /// Unique id of the time zone
        /// </summary>
        [Required]
        [Description("Unique id of the time zone")]
        public int TimeZoneId { get; set; }

        /// <summary>
        /// Name of the reader
        /// </summary>
        [Required]
        [Description("Name of the reader")]
        public string Name { get; set; }

        /// <summary>
        /// Unique id of the access privilege group
        /// </summary>
        [Required]
        [Description("Unique id of the access privilege group")]
        public int Id { get; set; }

        /// <summary>
        /// Name of the parent door
        /// </summary>
        [Description("Name of the parent door")]
        public string ParentName { get; set; }

        /// <summary>
        /// Unique id of the door reader is attached to
        /// </summary>
        [Description("Unique id of the door reader is attached to")]
        public int DoorId { get; set; }
    }
}
