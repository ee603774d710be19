/*
 * Declares the request and result types that ServiceStack binds to the `/api/Maps` routes. They
 * cover querying, finding, adding, updating and deleting maps, and the same set of operations for
 * objects placed on a map. Each route attribute pairs a URL pattern and HTTP verb with one request
 * class. Both paged queries pass the `View_Maps` permission to their shared base class.
 * `ObjectResult` is the item type for the object query, and `AreaDetails` holds a list of X/Y
 * points with a color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using DataAnnotationsExtensions;
using ProtectorNet.Common.Data;
using ProtectorNet.Enums;
using ProtectorNet.Resources;

namespace ProtectorNet.WebServices.MapsService
{
    #region Maps
    #region Query
    /// <summary>
    /// The parameterless constructor passes `View_Maps` to the base, so that permission is attached
    /// to every instance. `PartitionId` is nullable, so callers may leave it out.
    /// </summary>
    [Route("/api/Maps", "GET")]
    public class QueryMaps : PermissionBasedGenericPagedRequest<Map>
    {
        public QueryMaps() : base(Permissions.View_Maps) { }

        public int? PartitionId { get; set; }
    }
    #endregion

    #region Find
    [Route("/api/Maps/{Id}", "GET")]
    public class FindMap : GenericFindRequest
    {
    }
    #endregion

    #region Add

    [Route("/api/Maps", "POST")]
    public class AddMap : IValidatableObject
    {
        /// <summary>
        /// `Name` must be present and 2 to 100 characters long, so "A" fails and "HQ" passes. The
        /// label and description keys are looked up in the `ModelFieldDescriptions` resources.
        /// </summary>
        [Required]
        [PlaceHolder("Map_Name_PlaceHolder")]
        [Display(Name = "Map_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("Map_Name_Description")]
        [StringLength(100, MinimumLength = 2)]
        public string Name { get; set; }

        [StringLength(255)]
        [Display(Name = "Map_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Description { get; set; }

        /// <summary>
        /// Required, but with no length limit, unlike `Name` and `Description`.
        /// </summary>
        [Required]
        public string ImageData { get; set; }

        [Required]
        [Display(Name = "Map_PartitionId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("Map_PartitionId_Description")]
        public int PartitionId { get; set; }

        /// <summary>
        /// Nullable, so a map can be added without a site.
        /// </summary>
        [Display(Name = "Map_SiteId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [FieldDescription("Map_SiteId_Description")]
        public int? SiteId { get; set; }

        /// <summary>
        /// Returns an empty list, so the attributes above are the only checks that produce errors
        /// for this request.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext context)
        {
            var results = new List<ValidationResult>();
            
            return results;
        }
    }
    #endregion

    #region Update

    [Route("/api/Maps/{Id}", "PUT")]
    public class UpdateMap : GenericUpdateRequest
    {
    }
    #endregion

    #region Delete

    /// <summary>
    /// Two DELETE routes map to this class, one with the `Id` path segment and one without it.
    /// </summary>
    [Route("/api/Maps", "DELETE")]
    [Route("/api/Maps/{Id}", "DELETE")]
    public class DeleteMap : GenericDeleteRequest
    {
    }
    #endregion
    #endregion

    #region Objects

    #region Query

    /// <summary>
    /// Pages `ObjectResult` items and passes the same `View_Maps` permission as `QueryMaps`.
    /// </summary>
    [Route("/api/Maps/{MapId}/Objects", "GET")]
    public class QueryMapObjects : PermissionBasedGenericPagedRequest<ObjectResult>
    {
        public int MapId { get; set; }
        public QueryMapObjects() : base(Permissions.View_Maps) { }
    }

    #endregion

    #region Find

    [Route("/api/Maps/{MapId}/Objects/{Id}", "GET")]
    public class FindMapObject : GenericFindRequest
    {
        public int MapId { get; set; }
    }
    #endregion

    #region Add

    /// <summary>
    /// Only `MapId`, `Type`, `X` and `Y` are marked required. `Z` defaults to 0 when omitted, and
    /// the nullable ids stay null unless sent.
    /// </summary>
    [Route("/api/Maps/{MapId}/Objects", "POST")]
    public class AddMapObject
    {
        [Required]
        public int MapId { get; set; }

        [Required]
        public MapObjectType Type { get; set; }

        [Required]
        public int X { get; set; }

        [Required]
        public int Y { get; set; }

        public int Z { get; set; }

        public string Data { get; set; }

        public int? DoorId { get; set; }

        public int? FloorId { get; set; }

        public int? UnmanagedDoorId { get; set; }

        public int? CameraId { get; set; }

        public int? InputId { get; set; }

        public int? OutputId { get; set; }

        public int? AreaId { get; set; }

    }
    #endregion

    #region Update

    [Route("/api/Maps/{MapId}/Objects/{Id}", "PUT")]
    public class UpdateMapObject : GenericUpdateRequest
    {
        public int MapId { get; set; }
    }
    #endregion
    #region Remove

    /// <summary>
    /// Unlike the other delete and update requests, this class has no generic base and declares
    /// `MapId` and `Id` itself.
    /// </summary>
    [Route("/api/Maps/{MapId}/Objects", "DELETE")]
    [Route("/api/Maps/{MapId}/Objects/{Id}", "DELETE")]
    public class RemoveMapObject
    {
        [Required]
        public int MapId { get; set; }

        [Required]
        public int Id { get; set; }
    }
    #endregion
    #endregion

    #region Object result

    /// <summary>
    /// Flat shape for one placed object, carrying its position, its parent's id and name, and
    /// `StatusId` as a string.
    /// </summary>
    public class ObjectResult
    {
        public int Id { get; set; }
        public MapObjectType Type { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }
        public int ParentId { get; set; }
        public string ParentName { get; set; }
        public string Description { get; set; }
        public int ObjectId { get; set; }
        public int MapId { get; set; }
        public string StatusId { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
    }

    #endregion

    #region Area Details
    public class AreaDetails
    {
        public List<AreaPoint> Points { get; set; }
        /// <summary>
        /// A struct with public fields, so each point is copied by value when it is read out of
        /// `Points`.
        /// </summary>
        public struct AreaPoint
        {
            public int X;
            public int Y;
        }
        public string Color { get; set; }
    }
    #endregion
}
