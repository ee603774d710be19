/*
 * Declares the request, response and view-model shapes for one-time-run time zones on doors and on
 * floors, bound to routes under /api/OneTimeRunTimeZones. The door and floor halves mirror each
 * other: add, list available targets, find by id, paged query, delete and update, with floors
 * adding a parent elevator name and a floor number. Validation lives in attributes on the add
 * requests, which bound name and description length, forbid a fixed set of characters and tie the
 * start and stop times to each other. The only logic is in the view models, where a mode enum and
 * an integer property share one backing field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using ProtectorNet.Common;
using ProtectorNet.Common.Data;
using System.ComponentModel;
using ProtectorNet.Db.Validators;
using System.Runtime.Serialization;
using ProtectorNet.Resources;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    #region Door

    // ReSharper disable once UnusedMember.Global
    public class DoorOneTimeRunViewModel
    {
        //  Hold Time Zone Mode as an integer
        private int timeSpanState;

        [Description("Unique id of the timezone")]
        public Int32 Id { get; set; }

        [Description("Name of the timezone")]
        public string Name { get; set; }

        [Description("Description of the timezone")]
        public string Description { get; set; }

        [Description("Start time of the timezone")]
        public DateTime StartTime { get; set; }

        [Description("End time of the timezone")]
        public DateTime StopTime { get; set; }

        [Description("Associated Door Name")]
        public string DoorName { get; set; }

        [Description("Associated Site Name")]
        public string SiteName { get; set; }

        [Description("Affected unique partition id")]
        public Int32 PartitionId { get; set; }

        /// <summary>
        /// Mode and TimeSpanStateVal read and write the same timeSpanState field, so setting either
        /// changes the other: setting TimeSpanStateVal to 2 makes Mode return the DoorTimeZoneMode
        /// whose underlying value is 2. The cast does not check the value, so an integer with no
        /// named member is kept and returned as is.
        /// </summary>
        [Description("Mode of the timezone")]
        public DoorTimeZoneMode Mode
        {
            get
            {
                return (DoorTimeZoneMode)timeSpanState;
            }
            set
            {
                this.timeSpanState = (int)value;
            }
        }
        /// <summary>
        /// Exposes the mode as its raw number for clients that send or read integers instead of
        /// enum names; it holds no copy of its own.
        /// </summary>
        [Description("Mode of the timezone (integer)")]
        public int TimeSpanStateVal
        {
            get { return timeSpanState; }
            set { timeSpanState = value; }
        }
    }
    #endregion

    #region Add
    /// <summary>
    /// Carries a single name, description and start/stop window together with a list of doors, each
    /// paired with its own mode.
    /// </summary>
    [Route("/api/OneTimeRunTimeZones/Doors", "POST")]
    public class AddDoorOTRTimeZone
    {
        /// <summary>
        /// Name must be 2 to 60 characters and may not contain any of the listed punctuation
        /// characters; the same list is repeated on Description and on both fields of the floor
        /// request.
        /// </summary>
        [StringLength(60, MinimumLength = 2)]
        [DataMember]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("OneTimeRunTimeZone_Name_Description")]
        [PlaceHolder("OneTimeRunTimeZone_Name_PlaceHolder")]
        [Display(ResourceType = typeof(ModelFieldDescriptions), Name = "OneTimeRunTimeZone_Name_Label")]
        public string Name { get; set; }


        /// <summary>
        /// Description has no Required attribute and no minimum length, so it may be omitted or
        /// empty; when given it is capped at 255 characters.
        /// </summary>
        [StringLength(255)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("OneTimeRunTimeZone_Description_Description")]
        [PlaceHolder("OneTimeRunTimeZone_Description_PlaceHolder")]
        [Display(ResourceType = typeof(ModelFieldDescriptions), Name = "OneTimeRunTimeZone_Description_Label")]
        public string Description { get; set; }

        /// <summary>
        /// StartTime and StopTime name each other by string in paired validators, so renaming
        /// either property means updating the string in the other's validator.
        /// </summary>
        [Required]
        [DataMember]
        [FieldDescription("OneTimeRunTimeZone_StartTime_Description")]
        [PlaceHolder("OneTimeRunTimeZone_StartTime_PlaceHolder")]
        [Display(ResourceType = typeof(ModelFieldDescriptions), Name = "OneTimeRunTimeZone_StartTime_Label")]
        [DateLessThenValidator("StopTime", OtherPropertyDisplayName = "Stop Time")]
        public DateTime StartTime { get; set; }

        [Required]
        [DataMember]
        [FieldDescription("OneTimeRunTimeZone_StopTime_Description")]
        [PlaceHolder("OneTimeRunTimeZone_StopTime_PlaceHolder")]
        [Display(ResourceType = typeof(ModelFieldDescriptions), Name = "OneTimeRunTimeZone_StopTime_Label")]
        [DateGreaterThenValidator("StartTime", OtherPropertyDisplayName = "Start Time")]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Required rejects a null list, but an empty list still passes this attribute.
        /// </summary>
        [Description("List of Associated Doors")]
        [Required]
        public List<DoorSelections> Doors { get; set; }
    }

    /// <summary>
    /// One entry per door: the door id with the mode to apply to it, so a single request can give
    /// different doors different modes.
    /// </summary>
    public class DoorSelections
    {
        [Required]
        [Description("Unique id of the door")]
        public int Id { get; set; }

        [Required]
        [FieldDescription("OneTimeRunTimeZone_Mode_Description")]
        [PlaceHolder("OneTimeRunTimeZone_Mode_PlaceHolder")]
        [Display(ResourceType = typeof(ModelFieldDescriptions), Name = "OneTimeRunTimeZone_Mode_Label")]
        public DoorTimeZoneMode Mode { get; set; }

    }
    #endregion

    #region Get Available Door
    /// <summary>
    /// Takes no parameters; the response lists doors offered for selection.
    /// </summary>
    [Route("/api/OneTimeRunTimeZones/Doors/Available", "GET")]
    public class GetAvailableDoors
    {

    }

    /// <summary>
    /// Id, partition, name and site of a door, flattened for display.
    /// </summary>
    public class AvailableDoorInfo
    {
        [Description("Unique id of the door")]
        public int Id { get; set; }

        [Description("Unique id of the partition associated with the door")]
        public int PartitionId { get; set; }

        [Description("Name of the door")]
        public string Name { get; set; }

        [Description("Name of the associated site")]
        public string SiteName { get; set; }

    }

    public class GetAvailableDoorsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("List of Available Doors")]
        public List<AvailableDoorInfo> Results { get; set; }
    }
    #endregion

    #region Find
    /// <summary>
    /// Id is bound from the path segment.
    /// </summary>
    [Route("/api/OneTimeRunTimeZones/Doors/{Id}", "GET")]
    public class FindDoorOneTimeRunHolidayTimeZones : GenericFindRequest
    {
    }
    #endregion

    #region Query
    ///api/OneTimeRunTimeZones/Doors/ByPrivilege/Manage_OneTimeRun_TimeZones
    ///api/OneTimeRunTimeZones/Doors?PageNumber=1&PageSize=2&search=test

    [Route("/api/OneTimeRunTimeZones/Doors", "GET")]
    [Route("/api/OneTimeRunTimeZones/Doors/ByPrivilege/{Permission}", "GET")]
    public class QueryDoorOneTimeRunHolidayTimeZones : PermissionBasedGenericPagedRequest<DoorOneTimeRunTimeZone>
    {
        /// <summary>
        /// Passes Manage_OneTimeRun_TimeZones to the paged base request; the ByPrivilege route can
        /// also bind a Permission value from the path.
        /// </summary>
        public QueryDoorOneTimeRunHolidayTimeZones() : base(Permissions.Manage_OneTimeRun_TimeZones)
        {
        }
    }

    #endregion

    #region Delete
    /// <summary>
    /// The route without {Id} lets the id arrive in the query string instead of the path.
    /// </summary>
    [Route("/api/OneTimeRunTimeZones/Doors", "DELETE")]
    [Route("/api/OneTimeRunTimeZones/Doors/{Id}", "DELETE")]
    public class DeleteDoorOneTimeRunHolidayTimeZones : GenericDeleteRequest
    {

    }
    #endregion
    #region Update
    /// <summary>
    /// Only the path supplies Id; unlike delete, PUT has no route without it.
    /// </summary>
    [Route("/api/OneTimeRunTimeZones/Doors/{Id}", "PUT")]
    public class UpdateDoorOneTimeRunHolidayTimeZones : GenericUpdateRequest
    {

    }
    #endregion

    #region Floor
    // ReSharper disable once UnusedMember.Global
    public class FloorOneTimeRunViewModel
    {
        //  Hold Time Zone Mode as an integer
        private int timeSpanState;

        [Description("Unique id of the timezone")]
        public Int32 Id { get; set; }

        [Description("Name of the timezone")]
        public string Name { get; set; }

        [Description("Description of the timezone")]
        public string Description { get; set; }

        [Description("Start time of the timezone")]
        public DateTime StartTime { get; set; }

        [Description("End time of the timezone")]
        public DateTime StopTime { get; set; }

        [Description("Associated Floor Name")]
        public string FloorName { get; set; }

        [Description("Associated Site Name")]
        public string SiteName { get; set; }

        [Description("Affected unique partition id")]
        public Int32 PartitionId { get; set; }

        [Description("Name of the associated elevator")]
        public string ParentName { get; set; }

        /// <summary>
        /// Same shared-field scheme as the door view model, but cast to FloorTimeZoneMode, so door
        /// and floor modes are separate enums even though both are stored as integers.
        /// </summary>
        [Description("Mode of the timezone")]
        public FloorTimeZoneMode Mode
        {
            get
            {
                return (FloorTimeZoneMode)timeSpanState;
            }
            set
            {
                this.timeSpanState = (int)value;
            }
        }
        [Description("Mode of the timezone (integer)")]
        public int TimeSpanStateVal
        {
            get { return timeSpanState; }
            set { timeSpanState = value; }
        }
    }
    #endregion

    #region Add
    /// <summary>
    /// Same validation as the door add request, field for field, except that targets are floors
    /// paired with FloorTimeZoneMode values.
    /// </summary>
    [Route("/api/OneTimeRunTimeZones/Floors", "POST")]
    public class AddFloorOTRTimeZone
    {
        [StringLength(60, MinimumLength = 2)]
        [DataMember]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("OneTimeRunTimeZone_Name_Description")]
        [PlaceHolder("OneTimeRunTimeZone_Name_PlaceHolder")]
        [Display(ResourceType = typeof(ModelFieldDescriptions), Name = "OneTimeRunTimeZone_Name_Label")]
        public string Name { get; set; }


        [StringLength(255)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("OneTimeRunTimeZone_Description_Description")]
        [PlaceHolder("OneTimeRunTimeZone_Description_PlaceHolder")]
        [Display(ResourceType = typeof(ModelFieldDescriptions), Name = "OneTimeRunTimeZone_Description_Label")]
        public string Description { get; set; }

        [Required]
        [DataMember]
        [FieldDescription("OneTimeRunTimeZone_StartTime_Description")]
        [PlaceHolder("OneTimeRunTimeZone_StartTime_PlaceHolder")]
        [Display(ResourceType = typeof(ModelFieldDescriptions), Name = "OneTimeRunTimeZone_StartTime_Label")]
        [DateLessThenValidator("StopTime", OtherPropertyDisplayName = "Stop Time")]
        public DateTime StartTime { get; set; }

        [Required]
        [DataMember]
        [FieldDescription("OneTimeRunTimeZone_StopTime_Description")]
        [PlaceHolder("OneTimeRunTimeZone_StopTime_PlaceHolder")]
        [Display(ResourceType = typeof(ModelFieldDescriptions), Name = "OneTimeRunTimeZone_StopTime_Label")]
        [DateGreaterThenValidator("StartTime", OtherPropertyDisplayName = "Start Time")]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// As with Doors, null is rejected but an empty list passes Required.
        /// </summary>
        [Description("List of Associated Floors")]
        [Required]
        public List<FloorSelections> Floors { get; set; }
    }

    /// <summary>
    /// Floor counterpart of DoorSelections: a floor id with the floor mode to apply.
    /// </summary>
    public class FloorSelections
    {
        [Required]
        [Description("Unique id of the floor")]
        public int Id { get; set; }

        [Required]
        [FieldDescription("OneTimeRunTimeZone_Mode_Description")]
        [PlaceHolder("OneTimeRunTimeZone_Mode_PlaceHolder")]
        [Display(ResourceType = typeof(ModelFieldDescriptions), Name = "OneTimeRunTimeZone_Mode_Label")]
        public FloorTimeZoneMode Mode { get; set; }

    }
    #endregion

    #region Get Available Floor
    [Route("/api/OneTimeRunTimeZones/Floors/Available", "GET")]
    public class GetAvailableFloors
    {

    }

    /// <summary>
    /// Carries two fields beyond AvailableDoorInfo: the parent elevator name and the floor number.
    /// </summary>
    public class AvailableFloorInfo
    {
        [Description("Unique id of the floor")]
        public int Id { get; set; }

        [Description("Unique id of the partition associated with the floor")]
        public int PartitionId { get; set; }

        [Description("Name of the floor")]
        public string Name { get; set; }

        [Description("Name of the associated site")]
        public string SiteName { get; set; }

        [Description("Name of the associated elevator")]
        public string ParentName { get; set; }

        [Description("Floor Number")]
        public int FloorNumber { get; set; }

    }

    public class GetAvailableFloorsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("List of Available Floors")]
        public List<AvailableFloorInfo> Results { get; set; }
    }
    #endregion

    #region Find
    [Route("/api/OneTimeRunTimeZones/Floors/{Id}", "GET")]
    public class FindFloorOneTimeRunHolidayTimeZones : GenericFindRequest
    {
    }
    #endregion

    #region Query
    ///api/OneTimeRunTimeZones/Floors/ByPrivilege/Manage_OneTimeRun_TimeZones
    ///api/OneTimeRunTimeZones/Floors?PageNumber=1&PageSize=2&search=test

    [Route("/api/OneTimeRunTimeZones/Floors", "GET")]
    [Route("/api/OneTimeRunTimeZones/Floors/ByPrivilege/{Permission}", "GET")]    
    public class QueryFloorOneTimeRunHolidayTimeZones : PermissionBasedGenericPagedRequest<FloorOneTimeRunTimeZone>
    {

        /// <summary>
        /// Passes the same Manage_OneTimeRun_TimeZones permission as the door query.
        /// </summary>
        public QueryFloorOneTimeRunHolidayTimeZones() : base(Permissions.Manage_OneTimeRun_TimeZones)
        {
        }
    }

    #endregion

    #region Delete
    /// <summary>
    /// Mirrors the door delete routes: id in the path or, on the bare route, in the query string.
    /// </summary>
    [Route("/api/OneTimeRunTimeZones/Floors", "DELETE")]
    [Route("/api/OneTimeRunTimeZones/Floors/{Id}", "DELETE")]
    public class DeleteFloorOneTimeRunHolidayTimeZones : GenericDeleteRequest
    {

    }
    #endregion
    #region Update
    /// <summary>
    /// As with doors, update needs the id in the path.
    /// </summary>
    [Route("/api/OneTimeRunTimeZones/Floors/{Id}", "PUT")]
    public class UpdateFloorOneTimeRunHolidayTimeZones : GenericUpdateRequest
    {

    }
    #endregion
}
