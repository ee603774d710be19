/*
 * Route shapes for changing how a single group is assigned on a holiday. Floor, I/O, door and user
 * groups each have two of them: an update that names the time zone or zones, and a remove that
 * names only the group. All are PUT requests whose values come from path segments that
 * ServiceStack binds to the properties of the same names.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.HolidaysService
{
    /// <summary>
    /// Sets the time zone a floor group uses for this holiday; all three ids come from the path.
    /// </summary>
    [Route("/api/Holidays/{HolidayId}/UpdateFloorAssignment/{GroupId}/{TimeZoneId}", "PUT")]
    public class UpdateFloorAssignment
    {
        [Required]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        [Required]
        [Description("Unique id of the group")]
        public int GroupId{ get; set; }
        [Required]
        [Description("Unique id of the associated time zone")]
        public int TimeZoneId { get; set; }
    }

    /// <summary>
    /// Removal uses PUT rather than DELETE, so only the RemoveFloorAssignment path segment
    /// separates it from the update route.
    /// </summary>
    [Route("/api/Holidays/{HolidayId}/RemoveFloorAssignment/{GroupId}", "PUT")]
    public class RemoveFloorAssignment
    {
        [Required]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        [Required]
        [Description("Unique id of the group")]
        public int GroupId { get; set; }
    }

    /// <summary>
    /// The I/O update takes two time zones, one for input and one for output, matching IOGroupInfo
    /// in AddHoliday, rather than the single TimeZoneId used by the other group kinds.
    /// </summary>
    [Route("/api/Holidays/{HolidayId}/UpdateIOAssignment/{GroupId}/{InputTimeZoneId}/{OutputTimeZoneId}", "PUT")]
    public class UpdateIOAssignment
    {
        [Required]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        [Required]
        [Description("Unique id of the group")]
        public int GroupId { get; set; }
        /// <summary>
        /// Unlike the other ids in these requests, the two time zone ids carry no Required
        /// attribute.
        /// </summary>
        [Description("Unique id of the associated input time zone")]
        public int InputTimeZoneId { get; set; }
        [Description("Unique id of the associated input time zone")]
        public int OutputTimeZoneId { get; set; }
    }

    /// <summary>
    /// Clears an I/O group's assignment; only the holiday and group ids are needed.
    /// </summary>
    [Route("/api/Holidays/{HolidayId}/RemoveIOAssignment/{GroupId}", "PUT")]
    public class RemoveIOAssignment
    {
        [Required]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        [Required]
        [Description("Unique id of the group")]
        public int GroupId { get; set; }
    }

    /// <summary>
    /// Door counterpart of UpdateFloorAssignment, with the same three path values.
    /// </summary>
    [Route("/api/Holidays/{HolidayId}/UpdateDoorAssignment/{GroupId}/{TimeZoneId}", "PUT")]
    public class UpdateDoorAssignment
    {
        [Required]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        [Required]
        [Description("Unique id of the group")]
        public int GroupId { get; set; }
        [Required]
        [Description("Unique id of the associated time zone")]
        public int TimeZoneId { get; set; }
    }

    /// <summary>
    /// Door counterpart of RemoveFloorAssignment, also sent as PUT.
    /// </summary>
    [Route("/api/Holidays/{HolidayId}/RemoveDoorAssignment/{GroupId}", "PUT")]
    public class RemoveDoorAssignment
    {
        [Required]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        [Required]
        [Description("Unique id of the group")]
        public int GroupId { get; set; }
    }

    /// <summary>
    /// User counterpart of UpdateFloorAssignment, with the same three path values.
    /// </summary>
    [Route("/api/Holidays/{HolidayId}/UpdateUserAssignment/{GroupId}/{TimeZoneId}", "PUT")]
    public class UpdateUserAssignment
    {
        [Required]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        [Required]
        [Description("Unique id of the group")]
        public int GroupId { get; set; }
        [Required]
        [Description("Unique id of the associated time zone")]
        public int TimeZoneId { get; set; }
    }

    /// <summary>
    /// User counterpart of RemoveFloorAssignment, also sent as PUT.
    /// </summary>
    [Route("/api/Holidays/{HolidayId}/RemoveUserAssignment/{GroupId}", "PUT")]
    public class RemoveUserAssignment
    {
        [Required]
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
        [Required]
        [Description("Unique id of the group")]
        public int GroupId { get; set; }
    }
}
