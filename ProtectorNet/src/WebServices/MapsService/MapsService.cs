/*
 * Exposes maps and the objects placed on them as authenticated service handlers. Each handler
 * opens its own MainDatabaseContext for the current admin session and limits lookups to partitions
 * the session can reach with the map permissions. Map images are decoded from request data,
 * checked, and stored as a full image and a 400-pixel-wide thumbnail through ImageHelper; both
 * files are removed again on delete. Adding an object checks the door, floor, camera, input,
 * output or area it refers to. Reads project objects through BuildMapObjectQuery, and every change
 * writes an admin log entry before SaveChanges.
 */
using DataAnnotationsExtensions;
using Newtonsoft.Json;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Enums;
using ServiceStack;
using ServiceStack.ServiceInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Drawing;
using System.Linq;

namespace ProtectorNet.WebServices.MapsService
{
    /// <summary>
    /// GET/POST/PUT/DELETE requests into this service start the execution of one of the below functions (IE: A GET request runs the Get() function) 
    /// </summary>
    [Authenticate]
    [ServiceDescription("Maps Service", "Manages maps and map objects")]
    public partial class MapsService : HCServiceBase
    {
        #region Request Handlers - Maps

        /// <summary>
        /// Retrieves a list of maps
        /// </summary>
        /// <param name="request">Query Maps Request</param>
        /// <returns>List of maps</returns>
        [ServiceMethodDescription("Query list of maps")]
        [ServiceReturnType(typeof(GenericPagedResponse<Map>))]
        public object Get(QueryMaps request)
        {
            IAdminSession session = AdminSession;
            // A fresh context is created per request and disposed when the using block ends, so
            // nothing tracked here outlives the call.
            using (MainDatabaseContext dbContext = new MainDatabaseContext(session))
            {
                // Starts from maps the session may see under View_Maps or Manage_Maps, drops
                // soft-deleted rows, then applies the request's optional Filter.
                IQueryable<Map> query = dbContext.Maps.FilterByPartitionAccessWithFailover(session, Permissions.View_Maps, Permissions.Manage_Maps).FilterSoftDeleted().OptionalFilter(request.Filter);

                // A PartitionId on the request narrows the result to that one partition; without
                // it, maps from every accessible partition are returned.
                if (request.PartitionId.HasValue)
                {
                    query = query.Where(e => e.PartitionId == request.PartitionId);
                }

                // Paging is left to DefaultPagedResponse, with Name ascending passed as the
                // ordering definition.
                return DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Gets specific map
        /// </summary>
        /// <param name="request">Query maps request</param>
        /// <returns>Map</returns>
        [ServiceMethodDescription("Find specific map")]
        [ServiceReturnType(typeof(GenericFindResponse<Map>))]
        public object Get(FindMap request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext dbContext = new MainDatabaseContext(session))
            {
                // Returns the first accessible, non-deleted map with the requested Id. When none
                // matches, the response wraps null rather than returning a validation error.
                return new GenericFindResponse<Map>(dbContext.Maps.FilterByPartitionAccessWithFailover(session, Permissions.View_Maps, Permissions.Manage_Maps).FilterSoftDeleted().FirstOrDefault(e => e.Id == request.Id));
            }
        }

        /// <summary>
        /// Adds a map
        /// </summary>
        /// <param name="request">Add map request</param>
        /// <returns>Generic Add Response</returns>
        [RequiresAccessToAnyPartition(Permissions.Manage_Maps)]
        [ServiceMethodDescription("Add a map")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddMap request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext dbContext = new MainDatabaseContext(session))
            {
                //Ensure partition id and site ids are valid
                if (dbContext.Partitions.FilterPartitionByAccess(session, Permissions.Manage_Maps).FilterSoftDeleted().FirstOrDefault(e => e.Id == request.PartitionId) == null)
                {
                    // Rejects a partition the session cannot manage maps in, or one that is
                    // soft-deleted, before anything is written.
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition Specified", new[] { "PartitionId" }));
                }

                // SiteId is optional. When given, it must be an accessible, non-deleted site in
                // the same partition as the request, so a site from another partition fails here.
                if (request.SiteId.HasValue && dbContext.Sites.FilterByPartitionAccess(session, Permissions.Manage_Maps).FilterSoftDeleted().FirstOrDefault(e => e.Id == request.SiteId && e.PartitionId == request.PartitionId) == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Site Specified", new[] { "SiteId" }));
                }

                System.Drawing.Image image = null;
                //Validate that the image sent is a valid size (5 mb) and that its processable
                try
                {
                    // GetImage decodes ImageData with the argument 5, and the Bitmap copy supplies
                    // the size stored on the map. Any exception, including the zero-size check
                    // below, becomes a validation error on ImageData that carries the exception
                    // message.
                    image = new Bitmap(ImageHelper.GetImage(request.ImageData, 5));
                    if (image.Height == 0 || image.Width == 0) throw new Exception("Image contains a zero width or height");

                }
                catch (Exception ex)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Map Image: " + ex.Message, new[] { "ImageData" }));
                }

                // Width and Height come from the decoded image, not from the request, so the
                // stored size matches the image saved below.
                Map make = new Map { Name = request.Name, Description = request.Description, Width = image.Width, Height = image.Height, PartitionId = request.PartitionId, SiteId = request.SiteId };
                dbContext.Maps.Add(make);

                // The log call gets the same context, ahead of the single SaveChanges below.
                AdminLogFactory.MapActivity(dbContext, ActivityType.Add, session, make);

                // Saving before the images are written lets the file names below use make.Id as it
                // stands after the save.
                dbContext.SaveChanges();

                //Save image to system
                int height = image.Height * 400 / image.Width;

                // GetThumbnailImage requires an abort delegate; this one returns false, so
                // thumbnail creation is never cancelled.
                System.Drawing.Image.GetThumbnailImageAbort abort = () => false;

                // Wraps the lambda in a second delegate of the same type, so callback behaves
                // exactly like abort.
                System.Drawing.Image.GetThumbnailImageAbort callback = new System.Drawing.Image.GetThumbnailImageAbort(abort);

                // The thumbnail is 400 pixels wide and keeps the aspect ratio through integer
                // division: a 1600x1200 map gives 1200*400/1600 = 300 pixels high. It is saved as
                // "<id>-thumb" under "Maps", next to the full image saved as "<id>".
                ImageHelper.SaveImage(image.GetThumbnailImage(400, height, callback, IntPtr.Zero), session, make.Id + "-thumb", "Maps");
                ImageHelper.SaveImage(image, session, make.Id.ToString(), "Maps");

                // The response carries the Id the new map holds after the save.
                return new GenericAddResponse { Id = make.Id };
            }
        }

        /// <summary>
        /// Updates a specific map
        /// </summary>
        /// <param name="request">Update map request</param>
        /// <returns>Generic update response</returns>
        [RequiresAccessToAnyPartition(Permissions.Manage_Maps)]
        [ServiceMethodDescription("Update existing map record")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateMap request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext dbContext = new MainDatabaseContext(session))
            {
                // The map is reached through non-deleted partitions where the session has
                // Manage_Maps, and the map itself must not be soft-deleted. Otherwise the request
                // gets "No Map Found".
                Map getMap = dbContext.Partitions.FilterSoftDeleted().FilterPartitionByAccess(session, Permissions.Manage_Maps).SelectMany(e => e.Maps).FilterSoftDeleted().FirstOrDefault(e => e.Id == request.Id);
                if (getMap == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Map Found", new[] { "Id" }));
                }

                // ImageData is handled here rather than by the binder: it turns into saved files
                // and new Width and Height values.
                PatchPropertyUpdate imageUpdate = request.Properties.FirstOrDefault(e => e.Name == "ImageData");

                if (imageUpdate != null)
                {
                    //Validate that the image sent is valid
                    System.Drawing.Image image = null;
                    try
                    {
                        // The value is cast to string inside the try, so a non-string value throws
                        // InvalidCastException and is reported like any decoding failure.
                        image = new Bitmap(ImageHelper.GetImage((string)imageUpdate.Value, 5));
                    }
                    catch (Exception ex)
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Map Image: " + ex.Message, new[] { "ImageData" }));
                    }

                    //Save image to system
                    int height = image.Height * 400 / image.Width;

                    System.Drawing.Image.GetThumbnailImageAbort abort = () => false;

                    System.Drawing.Image.GetThumbnailImageAbort callback = new System.Drawing.Image.GetThumbnailImageAbort(abort);

                    // Both files are written under the existing map Id before the database save,
                    // replacing the previous full image and thumbnail with a new 400-pixel-wide
                    // pair.
                    ImageHelper.SaveImage(image.GetThumbnailImage(400, height, callback, IntPtr.Zero), session, getMap.Id + "-thumb", "Maps");
                    ImageHelper.SaveImage(image, session, getMap.Id.ToString(), "Maps");

                    // Width and Height follow the new image, so they stay consistent with the
                    // files just written.
                    getMap.Width = image.Width;
                    getMap.Height = image.Height;

                    // Marking the entry Modified makes SaveChanges write the map row with the new
                    // size, even if the binder changes nothing else.
                    dbContext.Entry(getMap).State = EntityState.Modified;

                    // ImageData is removed from the property list and request.Properties is
                    // replaced with the shorter array. The binder then applies only the remaining
                    // properties.
                    List<PatchPropertyUpdate> updates = request.Properties.ToList();
                    updates.Remove(imageUpdate);

                    request.Properties = updates.ToArray();
                }

                //Bind them model...
                ModelBinder.Bind(getMap, request.Properties);

                // FindChanges collects the tracked changes for this map by Id for the Modify log
                // entry. It runs after binding and before SaveChanges, while the bound values are
                // still pending.
                AdminLogFactory.MapActivity(dbContext, ActivityType.Modify, session, getMap, FindChanges<Map, int>(dbContext, request.Id, a => a.Entity.Id ));

                int result = dbContext.SaveChanges();
                // Changes carries the count that SaveChanges returns for this save.
                return new GenericUpdateResponse { Changes = result, Id = getMap.Id };
            }
        }

        /// <summary>
        /// Deletes a map
        /// </summary>
        /// <param name="request">Delete map request</param>
        /// <returns>Generic Add Response</returns>
        [RequiresAccessToAnyPartition(Permissions.Manage_Maps)]
        [ServiceMethodDescription("Delete existing map")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Delete(DeleteMap request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext dbContext = new MainDatabaseContext(session))
            {
                // Uses the same access path as the update: non-deleted partitions with
                // Manage_Maps, then non-deleted maps with the requested Id.
                Map delete = dbContext.Partitions.FilterSoftDeleted().FilterPartitionByAccess(session, Permissions.Manage_Maps).SelectMany(e => e.Maps).FilterSoftDeleted().FirstOrDefault(e => e.Id == request.Id);
                if (delete == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Map Found", new[] { "Id" }));
                }

                // The map row is kept and only flagged as deleted, which hides it from the
                // FilterSoftDeleted queries in this service. Its objects are not touched here.
                delete.DoSoftDelete();

                // Both image files, the full image and the "-thumb" copy, are deleted right away,
                // before the deletion flag is saved.
                ImageHelper.DeleteImage(session, delete.Id, "Maps");
                ImageHelper.DeleteImage(session, delete.Id + "-thumb", "Maps");

                AdminLogFactory.MapActivity(dbContext, ActivityType.Delete, session, delete);

                dbContext.SaveChanges();

                // Returns the deleted map's Id in an add-style response.
                return new GenericAddResponse { Id = delete.Id };
            }
        }

        #endregion

        #region Request Handlers - Objects

        /// <summary>
        /// Retrieves all objects on a map
        /// </summary>
        /// <param name="request">Query map objects request</param>
        /// <returns>List of objects that are on the map</returns>
        [ServiceMethodDescription("Querys all objects placed on a given map")]
        [ServiceReturnType(typeof(GenericFindResponse<ObjectResult>))]
        public object Get(QueryMapObjects request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext dbContext = new MainDatabaseContext(session))
            {
                //Build query
                IQueryable<MapObject> query = dbContext.Maps.AsNoTracking().FilterByPartitionAccessWithFailover(session, Permissions.View_Maps, Permissions.Manage_Maps).FilterSoftDeleted().Where(e => e.Id == request.MapId).SelectMany(e => e.Objects).Select(o => o);

                // The query holds only the requested map's objects, and only when that map is
                // accessible and not soft-deleted; otherwise the page is empty.
                // BuildMapObjectQuery adds names, parents and status keys before paging, ordered
                // by Id ascending.
                return DefaultPagedResponse(BuildMapObjectQuery(dbContext, query), request, new OrderByDefinition(OrderByDirection.Asc, "Id"));
            }
        }

        /// <summary>
        /// Gets a specific object on a map
        /// </summary>
        /// <param name="request">Find map object request</param>
        /// <returns>Specific map object</returns>
        [ServiceMethodDescription("Finds specific object placed on a given map")]
        [ServiceReturnType(typeof(GenericFindResponse<ObjectResult>))]
        public object Get(FindMapObject request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext dbContext = new MainDatabaseContext(session))
            {
                //Build query
                IQueryable<MapObject> query = dbContext.Maps.AsNoTracking().FilterByPartitionAccessWithFailover(session, Permissions.View_Maps, Permissions.Manage_Maps).FilterSoftDeleted().Where(e => e.Id == request.MapId).SelectMany(e => e.Objects).Where(e => e.Id == request.Id).Select(o => o);

                // Both MapId and the object Id must match, so an object asked for on the wrong map
                // finds nothing and the response wraps null.
                return new GenericFindResponse<ObjectResult>(BuildMapObjectQuery(dbContext, query).FirstOrDefault());
            }
        }

        /// <summary>
        /// Adds a new object to a map
        /// </summary>
        /// <param name="request">Add map object request</param>
        /// <returns>Generic Add Response</returns>
        [RequiresAccessToAnyPartition(Permissions.Manage_Maps)]
        [ServiceMethodDescription("Adds new object to map")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddMapObject request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext dbContext = new MainDatabaseContext(session))
            {
                // The target map is looked up through non-deleted partitions where the session has
                // Manage_Maps.
                Map addTo = dbContext.Partitions.FilterSoftDeleted().FilterPartitionByAccess(session, Permissions.Manage_Maps).SelectMany(e => e.Maps).FirstOrDefault(e => e.Id == request.MapId);
                if (addTo == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Map Id specified", new[] { "MapId" }));
                }

                // X, Y, Z and Data are copied as sent. The reference Id fields are filled in only
                // by the matching case below, after the referenced item has been checked.
                MapObject make = new MapObject
                {
                    MapId = request.MapId,
                    Type = request.Type,
                    X = request.X,
                    Y = request.Y,
                    Z = request.Z,
                    Data = request.Data
                };

                // Each case requires the Id that fits the type and accepts it only if the item can
                // be reached through the session's Manage_Maps access. A type with no case here is
                // saved without a referenced item.
                switch (request.Type)
                {
                    // Unmanaged doors are looked up among the doors of IO panels, and their Id is
                    // stored in DoorId just like a managed door's. The object's Type tells the two
                    // apart later in BuildMapObjectQuery.
                    case MapObjectType.UnmanagedDoor:
                        if (!request.UnmanagedDoorId.HasValue)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Door Id Not Specified", new[] { "DoorId" }));
                        }

                        UnmanagedDoor unmanagedDoor = dbContext.Sites.FilterByPartitionAccess(session, Permissions.Manage_Maps).FilterSoftDeleted().SelectMany(e => e.Panels).FilterSoftDeleted().OfType<IOPanel>().SelectMany(e => e.Doors).FilterSoftDeleted().OfType<UnmanagedDoor>().FirstOrDefault(e => e.Id == request.UnmanagedDoorId.Value);
                        if (unmanagedDoor == null)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Door Id Specified", new[] { "DoorId" }));
                        }

                        make.DoorId = unmanagedDoor.Id;

                        break;
                    case MapObjectType.Door:
                        if (!request.DoorId.HasValue)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Door Id Not Specified", new[] { "DoorId" }));
                        }

                        // Managed doors come from door panels only, with sites, panels and doors
                        // each filtered for soft deletion.
                        Door door = dbContext.Sites.FilterByPartitionAccess(session, Permissions.Manage_Maps).FilterSoftDeleted().SelectMany(e => e.Panels).FilterSoftDeleted().OfType<DoorPanel>().SelectMany(e => e.Doors).FilterSoftDeleted().OfType<Door>().FirstOrDefault(e => e.Id == request.DoorId.Value);
                        if (door == null)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Door Id Specified", new[] { "DoorId" }));
                        }

                        make.DoorId = door.Id;

                        break;
                    case MapObjectType.Floor:
                        if (!request.FloorId.HasValue)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Elevator Id Not Specified", new[] { "ElevatorId" }));
                        }

                        // Floors are found through elevator panels and their elevators. Validation
                        // errors for floors point at the ElevatorId field.
                        Floor floor = dbContext.Sites.FilterByPartitionAccess(session, Permissions.Manage_Maps).SelectMany(e => e.Panels).FilterSoftDeleted().OfType<ElevatorPanel>().SelectMany(e => e.Elevators).FilterSoftDeleted().SelectMany(e => e.Floors).FirstOrDefault(f => f.Id == request.FloorId);
                        if (floor == null)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Floor Id Specified", new[] { "ElevatorId" }));
                        }

                        make.FloorId = floor.Id;

                        break;
                    case MapObjectType.Camera:
                        if (!request.CameraId.HasValue)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Camera Id Not Specified", new[] { "CameraId" }));
                        }

                        // Cameras belong to camera integrators under accessible partitions rather
                        // than to sites, so this lookup starts from Partitions.
                        Camera camera = dbContext.Partitions.FilterPartitionByAccess(session, Permissions.Manage_Maps).SelectMany(e => e.CameraIntegrators).SelectMany(e => e.Cameras).FirstOrDefault(e => e.Id == request.CameraId.Value);
                        if (camera == null)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Camera Id Specified", new[] { "CameraId" }));
                        }

                        make.CameraId = camera.Id;

                        break;
                    case MapObjectType.Input:
                        if (!request.InputId.HasValue)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Input Id Not Specified", new[] { "InputId" }));
                        }

                        // Inputs are the input configuration items of panels in accessible sites;
                        // outputs below use the relay configuration items in the same way.
                        PanelInputConfiguration input = dbContext.Sites.FilterByPartitionAccess(session, Permissions.Manage_Maps).SelectMany(e => e.Panels).FilterSoftDeleted().SelectMany(e => e.InputConfigurationItems).FirstOrDefault(e => e.Id == request.InputId.Value);
                        if (input == null)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Input Id Specified", new[] { "InputId" }));
                        }

                        make.InputId = input.Id;

                        break;
                    case MapObjectType.Output:
                        if (!request.OutputId.HasValue)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Output Id Not Specified", new[] { "OutputId" }));
                        }

                        PanelRelayConfiguration output = dbContext.Sites.FilterByPartitionAccess(session, Permissions.Manage_Maps).SelectMany(e => e.Panels).FilterSoftDeleted().SelectMany(e => e.RelayConfigurationItems).FirstOrDefault(e => e.Id == request.OutputId.Value);
                        if (output == null)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Output Id Specified", new[] { "OutputId" }));
                        }

                        make.OutputId = output.Id;

                        break;
                    case MapObjectType.Area:

                        if (!request.AreaId.HasValue)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Area Id Not Specified", new[] { "AreaId" }));
                        }

                        Area area = dbContext.Sites.FilterByPartitionAccess(session, Permissions.Manage_Maps).SelectMany(e => e.Areas).FilterSoftDeleted().FirstOrDefault(e => e.Id == request.AreaId.Value);
                        if (area == null)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Area Id Specified", new[] { "AreaId" }));
                        }

                        // Area objects also need Data, read as AreaDetails JSON. An empty Data
                        // string, or JSON that deserializes to null, is rejected. The Data string
                        // itself is what gets stored on the object.
                        AreaDetails areaDetails = string.IsNullOrEmpty(request.Data) ? null : JsonConvert.DeserializeObject<AreaDetails>(request.Data);

                        if (areaDetails == null)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Area Details Must Be Defined", new[] { "Data" }));
                        }

                        // Fewer than three points cannot enclose an area, so a list of two points
                        // is refused.
                        if (areaDetails.Points.Count < 3)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Area Must Have At Least Three Points", new[] { "Data" }));
                        }

                        // Only the area Id is stored as the reference; its outline stays in the
                        // object's Data.
                        make.AreaId = area.Id;

                        break;
                }

                // Adding through the map's Objects collection links the object to that map,
                // alongside the MapId already set.
                addTo.Objects.Add(make);

                // The log call receives the map, no change list, and the new object, ahead of the
                // same SaveChanges.
                AdminLogFactory.MapObjectActivity(dbContext, ActivityType.Add, session, addTo, null, make);

                dbContext.SaveChanges();

                // make.Id is returned as it stands after the save.
                return new GenericAddResponse { Id = make.Id };
            }
        }

        /// <summary>
        /// Updates a specific map object
        /// </summary>
        /// <param name="request">Update map object request</param>
        /// <returns>Generic Update Response</returns>
        [RequiresAccessToAnyPartition(Permissions.Manage_Maps)]
        [ServiceMethodDescription("Update existing objects parameters")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateMapObject request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext dbContext = new MainDatabaseContext(session))
            {
                // Finds the accessible, non-deleted map whose Objects contain the requested object
                // Id, so this request needs no MapId.
                Map updateOn = dbContext.Partitions.FilterPartitionByAccess(session, Permissions.Manage_Maps).SelectMany(e => e.Maps).FilterSoftDeleted().FirstOrDefault(e => e.Objects.FirstOrDefault(f => f.Id == request.Id) != null);
                if (updateOn == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Map Found", new[] { "Id" }));
                }

                // Takes the object from that map's Objects; the null check covers it not being
                // found there.
                MapObject update = updateOn.Objects.FirstOrDefault(e => e.Id == request.Id);
                if (update == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Map Object Found", new[] { "Id" }));
                }

                //Bind properties
                ModelBinder.Bind(update, request.Properties);

                // The change list is gathered after binding and before SaveChanges, and is logged
                // together with the map and the updated object.
                AdminLogFactory.MapObjectActivity(dbContext, ActivityType.Modify, session, updateOn, FindChanges<MapObject, int>(dbContext, request.Id, a => a.Entity.Id ), update);

                int result = dbContext.SaveChanges();
                // Changes is the count returned by SaveChanges.
                return new GenericUpdateResponse { Id = update.Id, Changes = result };
            }
        }

        /// <summary>
        /// Deletes a specific map object
        /// </summary>
        /// <param name="request">Remove map object request</param>
        /// <returns>Nothing</returns>
        [RequiresAccessToAnyPartition(Permissions.Manage_Maps)]
        [ServiceMethodDescription("Remove object from map")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(RemoveMapObject request)
        {
            IAdminSession session = AdminSession;
            using (MainDatabaseContext dbContext = new MainDatabaseContext(session))
            {
                // Here the request names the map and the object must belong to it. An object Id
                // from another map returns "No Map Object Found".
                Map getMap = dbContext.Partitions.FilterPartitionByAccess(session, Permissions.Manage_Maps).SelectMany(e => e.Maps).FilterSoftDeleted().FirstOrDefault(e => e.Id == request.MapId);
                if (getMap == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Map Found", new[] { "Id" }));
                }

                MapObject delete = getMap.Objects.FirstOrDefault(e => e.Id == request.Id);
                if (delete == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Map Object Found", new[] { "Id" }));
                }

                // The log entry is built while the object is still present, before it is marked
                // Deleted.
                AdminLogFactory.MapObjectActivity(dbContext, ActivityType.Delete, session, getMap, null, delete);

                // Map objects are removed outright, unlike maps, which are only flagged.
                dbContext.Entry(delete).State = EntityState.Deleted;

                dbContext.SaveChanges();

                return new GenericDeleteResponse();
            }
        }

        #endregion

        /// <summary>
        /// Each map object with the name, description, parent and live status key of the item it
        /// stands for; the status keys follow the status overview ("MAC::Door::index").
        /// </summary>
        private IQueryable<ObjectResult> BuildMapObjectQuery(MainDatabaseContext db, IQueryable<MapObject> query)
        {
            // The projection is translated by Entity Framework, so each lookup runs as a database
            // subquery. ObjectId is the first non-null reference (door, floor, camera, input,
            // output, area), or 0 if none is set. Name and ParentId fall back to the area branch,
            // Description exists only for doors and areas, and StatusId is null for cameras and
            // areas. A floor's index combines expander and relay: ExpanderIndex 2 and RelayIndex 3
            // give (2-1)*8+(3-1) = 10. StringConvert takes a double and pads its result, hence the
            // cast and the Trim.
            return query.Select(o => new ObjectResult
            {
                Id = o.Id,
                Type = o.Type,
                Data = o.Data,
                MapId = o.MapId,
                X = o.X,
                Y = o.Y,
                Z = o.Z,
                ObjectId = o.DoorId ?? o.FloorId ?? o.CameraId ?? o.InputId ?? o.OutputId ?? o.AreaId ?? 0,
                Name = o.DoorId != null ? db.AllDoors.Where(a => a.Id == o.DoorId).Select(a => a.Name).FirstOrDefault()
                    : o.FloorId != null ? db.Floors.Where(a => a.Id == o.FloorId).Select(a => a.Name).FirstOrDefault()
                    : o.CameraId != null ? db.Cameras.Where(a => a.Id == o.CameraId).Select(a => a.Name).FirstOrDefault()
                    : o.InputId != null ? db.InputConfigurationItems.Where(a => a.Id == o.InputId).Select(a => a.Name).FirstOrDefault()
                    : o.OutputId != null ? db.RelayConfigurationItems.Where(a => a.Id == o.OutputId).Select(a => a.Name).FirstOrDefault()
                    : db.Areas.Where(a => a.Id == o.AreaId).Select(a => a.Name).FirstOrDefault(),
                Description = o.DoorId != null ? db.AllDoors.Where(a => a.Id == o.DoorId).Select(a => a.Description).FirstOrDefault()
                    : o.AreaId != null ? db.Areas.Where(a => a.Id == o.AreaId).Select(a => a.Description).FirstOrDefault()
                    : null,
                ParentId = o.DoorId != null ? db.AllDoors.Where(a => a.Id == o.DoorId).Select(a => a.ParentPanelId).FirstOrDefault()
                    : o.FloorId != null ? db.Floors.Where(a => a.Id == o.FloorId).Select(a => a.Parent.ParentPanelId).FirstOrDefault()
                    : o.CameraId != null ? db.Cameras.Where(a => a.Id == o.CameraId).Select(a => a.CameraIntegratorId).FirstOrDefault()
                    : o.InputId != null ? db.InputConfigurationItems.Where(a => a.Id == o.InputId).Select(a => a.ParentPanelId).FirstOrDefault()
                    : o.OutputId != null ? db.RelayConfigurationItems.Where(a => a.Id == o.OutputId).Select(a => a.ParentPanelId).FirstOrDefault()
                    : db.Areas.Where(a => a.Id == o.AreaId).Select(a => a.SiteId).FirstOrDefault(),
                ParentName = o.DoorId != null ? db.AllDoors.Where(a => a.Id == o.DoorId).Select(a => a.ParentPanel.Name).FirstOrDefault()
                    : o.FloorId != null ? db.Floors.Where(a => a.Id == o.FloorId).Select(a => a.Parent.ParentPanel.Name).FirstOrDefault()
                    : o.CameraId != null ? db.CameraIntegrators.Where(b => db.Cameras.Any(a => a.Id == o.CameraId && a.CameraIntegratorId == b.Id)).Select(b => b.Name).FirstOrDefault()
                    : o.InputId != null ? db.InputConfigurationItems.Where(a => a.Id == o.InputId).Select(a => a.ParentPanel.Name).FirstOrDefault()
                    : o.OutputId != null ? db.RelayConfigurationItems.Where(a => a.Id == o.OutputId).Select(a => a.ParentPanel.Name).FirstOrDefault()
                    : db.Areas.Where(a => a.Id == o.AreaId).Select(a => a.Site.Name).FirstOrDefault(),
                StatusId = o.Type == MapObjectType.Door ? db.Doors.Where(a => a.Id == o.DoorId).Select(a => a.ParentPanel.PanelMacAddress + "::Door::" + System.Data.Entity.SqlServer.SqlFunctions.StringConvert((double)a.IndexOnPanel).Trim()).FirstOrDefault()
                    : o.Type == MapObjectType.UnmanagedDoor ? db.AllDoors.Where(a => a.Id == o.DoorId).Select(a => a.ParentPanel.PanelMacAddress + "::UnmanagedDoor::" + System.Data.Entity.SqlServer.SqlFunctions.StringConvert((double)a.Id).Trim()).FirstOrDefault()
                    : o.FloorId != null ? db.Floors.Where(a => a.Id == o.FloorId).Select(a => a.Parent.ParentPanel.PanelMacAddress + "::Floor::" + System.Data.Entity.SqlServer.SqlFunctions.StringConvert((double)((a.ExpanderIndex - 1) * 8 + (a.RelayIndex - 1))).Trim()).FirstOrDefault()
                    : o.InputId != null ? db.InputConfigurationItems.Where(a => a.Id == o.InputId).Select(a => a.ParentPanel.PanelMacAddress + "::Input::" + System.Data.Entity.SqlServer.SqlFunctions.StringConvert((double)a.IndexOnPanel).Trim()).FirstOrDefault()
                    : o.OutputId != null ? db.RelayConfigurationItems.Where(a => a.Id == o.OutputId).Select(a => a.ParentPanel.PanelMacAddress + "::Output::" + System.Data.Entity.SqlServer.SqlFunctions.StringConvert((double)a.IndexOnPanel).Trim()).FirstOrDefault()
                    : null
            });
        }
    }
}
