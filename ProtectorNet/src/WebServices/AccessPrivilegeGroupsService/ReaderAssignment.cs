using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    /// <summary>
    /// ReaderAssignment
    /// </summary>
    public class ReaderAssignment
    {
        /// <summary>
        /// Unique id of the time zone
        /// </summary>
        [Required]
        [Description("Unique id of the time zone")]
        public int TimeZoneId { get; set; }

        /// <summary>
        /// Unique id of the reader
        /// </summary>
        [Required]
        [Description("Unique id of the reader")]
        public int ReaderId { get; set; }
    }
}
