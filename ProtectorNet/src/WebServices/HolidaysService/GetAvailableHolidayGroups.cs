/*
 * Request and response shapes for listing the groups available to a holiday. There are four GET
 * routes, one for each group kind, and each carries only the holiday id taken from the path. I/O
 * results have their own response and item types, with separate input and output time zone ids.
 * The other kinds use a shape with a single time zone id.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.HolidaysService
{
    /// <summary>
    /// ServiceStack binds the {HolidayId} path segment to the property of the same name.
    /// </summary>
    [Route("/api/Holidays/{HolidayId}/AvailableIOHolidayGroups", "GET")]
    public class GetAvailableIOHolidayGroups
    {
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
    }

    [Route("/api/Holidays/{HolidayId}/AvailableDoorHolidayGroups", "GET")]
    public class GetAvailableDoorHolidayGroups
    {
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }
    }

    [Route("/api/Holidays/{HolidayId}/AvailableFloorHolidayGroups", "GET")]
    public class GetAvailableFloorHolidayGroups
    {
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; } 
    }

    [Route("/api/Holidays/{HolidayId}/AvailableUserHolidayGroups", "GET")]
    public class GetAvailableUserHolidayGroups
    {
        [Description("Unique id of the holiday")]
        public int HolidayId { get; set; }    
    }

    /// <summary>
    /// ServiceStack fills a property named ResponseStatus with error details when a request fails.
    /// </summary>
    public class GetIOAvailableResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        [Description("List of available groups")]
        public List<AvailableIOGroupInfo> Results { get; set; }
    }

    public class AvailableIOGroupInfo
    {
        [Description("Name of the group")]
        public string Name { get; set; }
        [Description("Unique id of the partition")]
        public int PartitionId { get; set; }
        [Description("Unique id of the group")]
        public int Id { get; set; }
        /// <summary>
        /// Both time zone ids are nullable, so an item may come back without one or both of them.
        /// </summary>
        [Description("Unique id of the associated time zone")]
        public int? InputTimeZoneId { get; set; }
        [Description("Unique id of the associated time zone")]
        public int? OutputTimeZoneId { get; set; }
    }

    public class GetAvailableResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        [Description("List of available groups")]
        public List<AvailableGroupInfo> Results { get; set; }
    }

    /// <summary>
    /// Single-time-zone counterpart of AvailableIOGroupInfo, returned inside GetAvailableResponse.
    /// </summary>
    public class AvailableGroupInfo
    {
        [Description("Name of the group")]
        public string Name { get; set; }
        [Description("Unique id of the partition")]
        public int PartitionId { get; set; }
        [Description("Unique id of the group")]
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so a group may be listed without an associated time zone.
        /// </summary>
        [Description("Unique id of the associated time zone")]
        public int? TimeZoneId { get; set; }
    }
}
