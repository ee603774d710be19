/*
 * Defines the ServiceStack request types that map the device holiday group HTTP routes to add,
 * update, delete, list and single-item lookups. Each Route attribute ties a path and verb to its
 * request type, and URL segments such as {Id} and {Permission} fill same-named request properties.
 * Only the add request declares its own validated fields; the others reuse generic base requests.
 */
using ServiceStack.ServiceHost;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using ProtectorNet.Common;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ServiceStack.ServiceInterface.ServiceModel;
using ProtectorNet.Common.Data;
using ProtectorNet.Resources;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    #region Device Group Individual Old Support Services ----------------------------

    [Route("/api/DeviceHolidayGroups", "POST")]
    public class AddDeviceHolidayGroup
    {
        /// <summary>
        /// A missing name fails Required; "Lobby" passes, while "A" fails the two-character minimum
        /// and "Main#1" fails on '#'.
        /// </summary>
        [Required, StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })] // With '. and _' allowed
        [FieldDescription("DeviceHolidayGroup_Name_Description")]
        [PlaceHolder("DeviceHolidayGroup_Name_PlaceHolder")]
        [Display(Name = "DeviceHolidayGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Unique name of device holiday group")]
        public string Name { get; set; }

        /// <summary>
        /// Optional because it lacks Required, but when sent it is capped at 255 characters and
        /// barred from the same characters as Name.
        /// </summary>
        [StringLength(255)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })] // With '. and _' allowed
        [FieldDescription("DeviceHolidayGroup_Description_Description")]
        [PlaceHolder("DeviceHolidayGroup_Description_PlaceHolder")]
        [Display(Name = "DeviceHolidayGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Optional description of device holiday group")]
        public string Description { get; set; }

        /// <summary>
        /// Required rejects only a null array here, so an empty array still passes.
        /// </summary>
        [Required, Description("Associated Partition Ids")]
        public int[] PartitionIds { get; set; }
    }

    [Route("/api/DeviceHolidayGroups/{Id}", "PUT")]
    public class UpdateDeviceHolidayGroups : GenericUpdateRequest { }

    /// <summary>
    /// The route without {Id} accepts DELETE with no id in the path.
    /// </summary>
    [Route("/api/DeviceHolidayGroups", "DELETE")]
    [Route("/api/DeviceHolidayGroups/{Id}", "DELETE")]
    public class DeleteDeviceHolidayGroups : GenericDeleteRequest { }

    [Route("/api/DeviceHolidayGroups", "GET")]
    [Route("/api/DeviceHolidayGroups/ByPrivilege/{Permission}", "GET")]
    public class QueryDeviceHolidayGroups : PermissionBasedGenericPagedRequest<HolidayIOGroup>
    {
        /// <summary>
        /// Hands Manage_Device_Holiday_Groups to the base as this query's permission, while the
        /// ByPrivilege route can also supply a Permission from the URL.
        /// </summary>
        public QueryDeviceHolidayGroups() : base(Permissions.Manage_Device_Holiday_Groups) { }
    }

    [Route("/api/DeviceHolidayGroups/{Id}", "GET")]
    public class FindDeviceHolidayGroups : GenericFindRequest { }

    #endregion

}
