/*
 * Declares the ServiceStack request types and routes for floor holiday groups. The service handler
 * for the matching HTTP verb receives each one as a plain DTO. Find, query, delete and update
 * reuse the generic request bases. Adding has its own type, whose attributes carry the length and
 * character rules for the new group's fields.
 */
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ServiceStack.ServiceHost;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.WebServices.FloorHolidayGroupsService
{
    [Route("/api/FloorHolidayGroups/{Id}", "GET")]
    public class FindFloorHolidayGroups : GenericFindRequest { }

    [Route("/api/FloorHolidayGroups", "GET")]
    [Route("/api/FloorHolidayGroups/ByPrivilege/{Permission}", "GET")]
    public class QueryFloorHolidayGroups : PermissionBasedGenericPagedRequest<HolidayFloorGroup> 
    {
        /// <summary>
        /// The manage permission is passed to the base constructor, the same permission the query
        /// handler falls back to when the request carries none.
        /// </summary>
        public QueryFloorHolidayGroups() : base(Permissions.Manage_Floor_Holiday_Groups) { }
    }

    [Route("/api/FloorHolidayGroups", "DELETE")]
    [Route("/api/FloorHolidayGroups/{Id}", "DELETE")]
    public class DeleteFloorHolidayGroups : GenericDeleteRequest { }

    [Route("/api/FloorHolidayGroups/{Id}", "PUT")]
    public class UpdateFloorHolidayGroups : GenericUpdateRequest { }

    [Route("/api/FloorHolidayGroups", "POST")]
    public class AddFloorHolidayGroup
    {
        /// <summary>
        /// Name is required and must be 2 to 60 characters. Name and Description bar the same
        /// listed characters.
        /// </summary>
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~',',')]
        [FieldDescription("FloorHolidayGroup_Name_Description")]
        [PlaceHolder("FloorHolidayGroup_Name_PlaceHolder")]
        [Display(Name = "FloorHolidayGroup_Name_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public String Name { get; set; }

        [StringLength(255)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~',',')]
        [FieldDescription("FloorHolidayGroup_Description_Description")]
        [PlaceHolder("FloorHolidayGroup_Description_PlaceHolder")]
        [Display(Name = "FloorHolidayGroup_Description_Label", ResourceType = typeof(Resources.ModelFieldDescriptions))]
        public String Description { get; set; }

        /// <summary>
        /// The handler creates one group with this Name in each listed partition and checks the
        /// name and the count limit separately for each.
        /// </summary>
        [Description("Associated Partition Ids")]
        [Required]
        public int[] PartitionIds { get; set; }
    }
}
