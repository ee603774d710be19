/*
 * Serves the web endpoints that list, find, add, update and delete doors and their readers, list
 * the triple swipe action codes, and report which schedule governs a door at a given moment. Each
 * handler reads the admin session, opens its own MainDatabaseContext for that one call, and
 * reaches doors or readers by walking sites to panels to doors or readers through
 * FilterByPartitionAccess and FilterSoftDeleted. Changes are staged on the context and written by
 * one SaveChanges at the end, so a handler that returns a validation error first writes nothing
 * through the context. The private checks at the end are handed to ModelBinder.Bind as
 * per-property validators or called directly, and each returns ValidationResult.Success when the
 * value is accepted.
 */
using log4net;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Licensing;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace ProtectorNet.WebServices.DoorsService
{
    /// <summary>
    /// Doors Service
    /// </summary>
    [Authenticate]
    [ServiceDescription("Doors Service", "Manage doors and readers")]
    public class DoorsService : HCServiceBase
    {
        /// <summary>
        /// Resolved from IOC once per service instance; both add handlers ask it for the current
        /// customer's license status before creating a door.
        /// </summary>
        readonly ILicenseManager licenseManager = IOC.R<ILicenseManager>(true);

        /// <summary>
        /// Get a list of doors
        /// </summary>
        /// <param name="request">Request Options</param>
        /// <returns>List of doors</returns>
        [ServiceMethodDescription("Query doors")]
        [ServiceReturnType(typeof(GenericPagedResponse<Door>))]
        public Object Get(QueryDoors request)
        {
            // The caller may name the permission that partition access is judged by; without one,
            // Manage_Doors is used.
            var session = AdminSession;
            var minPerm = request.Permission ?? Permissions.Manage_Doors;
            using (var db = new MainDatabaseContext(session))
            {
                // With lazy loading off, related entities are not fetched on access, so the doors
                // in the paged result carry only their own columns and whatever the paging helper
                // loads.
                db.Configuration.LazyLoadingEnabled = false;
                // Panel ids are materialized with ToList so the door query below can use Contains,
                // which Entity Framework turns into an IN list. If the user has access to no
                // panels, the list is empty and the query returns no doors.
                var panelIds = db.Sites
                    .FilterByPartitionAccess(session, minPerm)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .Select(a => a.Id)
                    .ToList();

                // AllDoors holds both managed and unmanaged doors, as the OfType branches below
                // show; request.Filter is applied through OptionalFilter after the soft-delete
                // filter.
                var resp = db.AllDoors
                    .Where(a => panelIds.Contains(a.ParentPanelId))
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);

                // Panel and partition filters are independent and may both apply. For example,
                // PanelId 4 with PartitionId 2 returns only doors on panel 4, and only if that
                // panel is in partition 2.
                if (request.PanelId != null) resp = resp.Where(a => a.ParentPanelId == request.PanelId.Value);
                if (request.PartitionId != null) resp = resp.Where(e => e.ParentPanel.PartitionId == request.PartitionId);

                // DoorType picks the element type of the page: Managed narrows to Door, Unmanaged
                // to UnmanagedDoor, and both are projected as DoorBase; any other value returns
                // both kinds through the plain paged response. All three sort by Name ascending
                // unless the request says otherwise.
                if (request.DoorType == DoorType.Managed)
                {
                    return DefaultProjectedPagedResponse<Door, DoorBase>(resp.OfType<Door>(), request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
                }

                if (request.DoorType == DoorType.Unmanaged)
                {
                    return DefaultProjectedPagedResponse<UnmanagedDoor, DoorBase>(resp.OfType<UnmanagedDoor>(), request, new OrderByDefinition(OrderByDirection.Asc, "Name"));                    
                }

                return DefaultPagedResponse(resp, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }
        

        /// <summary>
        /// Get a list of readers
        /// </summary>
        /// <param name="request">Request Options</param>
        /// <returns>List of readers</returns>
        [ServiceMethodDescription("Query readers")]
        [ServiceReturnType(typeof(GenericPagedResponse<Reader>))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Doors)]
        public Object Get(QueryReaders request)
        {
            // Readers come from panels the user can manage doors on; the request's ReaderSource
            // flags decide which panel types are searched.
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                IQueryable<Reader> resp = null;
                // With both flags set, readers come from every panel type; with only Doors or only
                // Elevators set, the panels are first narrowed with OfType to DoorPanel or
                // ElevatorPanel. The both-flags test must come first, because HasFlag would also
                // be true for each single flag.
                if (request.ReaderSource.HasFlag(QueryReaders.ReaderSourceType.Doors) && request.ReaderSource.HasFlag(QueryReaders.ReaderSourceType.Elevators))
                {
                    resp = db.Sites
                        .FilterByPartitionAccess(session, Permissions.Manage_Doors)
                        .FilterSoftDeleted()
                        .SelectMany(p => p.Panels)
                        .FilterSoftDeleted()
                        .SelectMany(p => p.Readers)
                        .FilterSoftDeleted()
                        .OptionalFilter(request.Filter);
                }
                else if (request.ReaderSource.HasFlag(QueryReaders.ReaderSourceType.Doors))
                {

                    resp = db.Sites
                        .FilterByPartitionAccess(session, Permissions.Manage_Doors)
                        .FilterSoftDeleted()
                        .SelectMany(p => p.Panels)
                        .FilterSoftDeleted()
                        .OfType<DoorPanel>()
                        .SelectMany(p => p.Readers)
                        .FilterSoftDeleted()
                        .OptionalFilter(request.Filter);
                }
                else if (request.ReaderSource.HasFlag(QueryReaders.ReaderSourceType.Elevators))
                {
                    resp = db.Sites
                        .FilterByPartitionAccess(session, Permissions.Manage_Doors)
                        .FilterSoftDeleted()
                        .SelectMany(p => p.Panels)
                        .FilterSoftDeleted()
                        .OfType<ElevatorPanel>()
                        .SelectMany(p => p.Readers)
                        .FilterSoftDeleted()
                        .OptionalFilter(request.Filter);
                }

                // ParentPanel is included so the partition filter can reach the panel's
                // PartitionId.
                if (request.PartitionId.HasValue)
                {
                    resp = resp.IncludeProperties("ParentPanel")
                        .Where(e => e.ParentPanel.PartitionId == request.PartitionId);
                }
                                
                return DefaultPagedResponse(resp, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Find a specific door
        /// </summary>
        /// <param name="request">Request Options</param>
        /// <returns>Single door</returns>
        [ServiceMethodDescription("Find a specific door")]
        [ServiceReturnType(typeof(GenericFindResponse<DoorBase>))]
        public Object Get(FindDoor request)
        {
            // Lookup uses FilterByPartitionAccess without a permission argument, unlike the write
            // handlers that pass Manage_Doors.
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Both reader navigations are loaded in the same query so the code below can test
                // them without further round trips.
                var result = db.Sites
                   .FilterByPartitionAccess(session)
                   .FilterSoftDeleted()
                   .SelectMany(p => p.Panels)
                   .FilterSoftDeleted()
                   .SelectMany(p => p.Doors)
                   .FilterSoftDeleted()
                   .Where(p => p.Id == request.Id)
                   .IncludeProperties(new string[]{"InsideReader", "OutsideReader"})
                   .FirstOrDefault();

                // A missing id, an id on a panel the user cannot see, and a soft-deleted door all
                // give the same error.
                if (result == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("No Door Found"));


                // The two door kinds return different response types: a Door with its two readers,
                // or an UnmanagedDoor with its input.
                if (result is Door)
                {
                    var doorRes = result as Door;

                    // A missing or soft-deleted reader is replaced by an empty Reader, so the
                    // response always carries both reader objects. No SaveChanges runs in this
                    // handler, so these placeholders are never stored.
                    if (doorRes.InsideReader == null || doorRes.InsideReader.DeletedOn.HasValue)
                        doorRes.InsideReader = new Reader();

                    if (doorRes.OutsideReader == null || doorRes.OutsideReader.DeletedOn.HasValue)
                        doorRes.OutsideReader = new Reader();

                    // Each reader is given the area id the door keeps for that side, so the client
                    // sees the inside and outside areas on the reader objects themselves.
                    doorRes.InsideReader.AreaId = doorRes.InsideAreaId;
                    doorRes.OutsideReader.AreaId = doorRes.OutsideAreaId;

                    return new GenericFindResponse<Door>(doorRes);
                }

                if (result is UnmanagedDoor)
                {
                    UnmanagedDoor ud = result as UnmanagedDoor;

                    // The input was not included in the door query, so it is loaded here with a
                    // separate query by InputId; if none matches, Input stays null.
                    ud.Input = db.InputConfigurationItems.OfType<IOInputConfiguration>().Where(a => a.Id == ud.InputId).FirstOrDefault();
                    
                    return new GenericFindResponse<UnmanagedDoor>(ud);
                }
                
                // A DoorBase that is neither a Door nor an UnmanagedDoor is reported the same way
                // as a door that was not found.
                return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("No Door Found"));
            }
        }

        /// <summary>
        /// Add an unmanaged door
        /// </summary>
        /// <param name="request">Request Options</param>
        /// <returns>Single door</returns>
        [ServiceMethodDescription("Add a unmanaged door")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Doors)]
        public Object Post(AddUnmanagedDoor request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // The customer comes from the session, not from the request, so doors are always
                // created for the signed-in customer.
                var customer = db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefault();
                if (customer == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("Invalid Customer Specified"));

                // The usage value an input must have to back an unmanaged door.
                // ValidateSelectedUnmanagedDoorInput tests the same value 2 when a door's input is
                // changed, so the two must stay equal.
                int input64InputVal = 2;

                // If 'true', input can be set for DoorContact usage
                var input = db.InputConfigurationItems.OfType<IOInputConfiguration>()
                    .Where(a => a.Id == request.InputId && a.ParentPanel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64 && a.InputUsageVal == input64InputVal).FirstOrDefault();

                // One message covers an unknown id, an input whose panel is not of the required
                // firmware device type, and an input whose usage value does not match.
                if (input == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("Invalid Input Specified", new[] { "InputId" }));

                // An input can back only one live unmanaged door; the error names the door that
                // already uses it.
                var alreadyUsed = db.UnmanagedDoors.FilterSoftDeleted().Where(a => a.InputId == input.Id).FirstOrDefault();
                if(alreadyUsed != null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult(String.Format("Input Already In Use By {0}", alreadyUsed.Name), new[] { "InputId" }));

                // Unmanaged doors are gated by a yes-or-no license flag, not by a count like
                // managed doors in Post(AddDoor).
                var status = licenseManager.Status(customer);
                if (!status.SupportsUnmanagedDoors)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult(String.Format("Your license does not support unmanaged doors. In order to add unmanaged doors your license will need to be upgraded.", status.NumberOfDoorsSupported)));

                // The input's panel is looked up again through partition access with Manage_Doors,
                // so an input on a panel the user may not manage gives the same error as an
                // invalid input.
                var parentPanel = db.Panels.OfType<IOPanel>()
                                   .FilterByPartitionAccess(session, new Permissions[] { Permissions.Manage_Doors })
                                   .Where(a => a.Id == input.ParentPanelId)
                                   .FirstOrDefault();

                if (parentPanel == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("Invalid Input Specified", new[] { "InputId" }));

                var newDoor = new UnmanagedDoor(customer, parentPanel, input,
                                                        request.Name,
                                                        request.Description);

                // SaveChanges assigns the new door's Id, which is read afterwards for the
                // response.
                db.AllDoors.Add(newDoor);
                db.SaveChanges();

                return new GenericAddResponse() { Id = newDoor.Id };
            }
        }

        /// <summary>
        /// Add a door
        /// </summary>
        /// <param name="request">Request Options</param>
        /// <returns>Single door</returns>
        [ServiceMethodDescription("Add a door")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Doors)]
        public Object Post(AddDoor request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // As in Post(AddUnmanagedDoor), the customer is taken from the session.
                var customer = db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefault();
                if (customer == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("Invalid Customer Specified"));

                // The limit counts this customer's doors in db.Doors that pass the soft-delete
                // filter. For example, with NumberOfDoorsSupported 10, nine existing doors allow
                // one more, and ten existing doors reject the request.
                var status = licenseManager.Status(customer);
                if (db.Doors.BindCustomer(customer.Id).FilterSoftDeleted().Count() >= status.NumberOfDoorsSupported)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult(String.Format("Your license is valid for {0} doors. This limit has been reached. In order to add additional doors your license will need to be upgraded.", status.NumberOfDoorsSupported)));

                // Panel model, customer, doors and readers are eager-loaded with the panel. OfType
                // runs after the id match, so a panel that exists but is not a DoorPanel also
                // gives the not-found error.
                var parentPanel = db.Panels
                                   .FilterByPartitionAccess(session, new Permissions[] { Permissions.Manage_Doors })
                                   .IncludeProperties(new string[] { "PanelModel", "Customer", "Doors", "Readers" })
                                   .FilterSoftDeleted()
                                   .BindCustomer(session.CustomerId)
                                   .Where(a => a.Id == request.ParentPanelId)
                                   .OfType<DoorPanel>()
                                   .FirstOrDefault();

                if (parentPanel == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("Unable to locate the Panel with the ID specified", new[] { "ParentPanelId" }));

                // DoorHelpers.AddDoor may throw ValidationErrorException, whose results are
                // returned as the error. The admin log entry is staged before SaveChanges, so the
                // door and its log entry are written together.
                try
                {
                    var newDoor = DoorHelpers.AddDoor(session, db, customer, parentPanel, request);

                    AdminLogFactory.DoorActivity(db, ActivityType.Add, session, newDoor);
                    db.SaveChanges();

                    return new GenericAddResponse() { Id = newDoor.Id };
                }
                catch (ValidationErrorException e)
                {
                    return ReturnValidationError(base.Request, base.Response, request, e.ValidationResults);
                }
            }
        }

        /// <summary>
        /// Update a door
        /// </summary>
        /// <param name="request">Request Options</param>
        /// <returns>Updated door</returns>
        [ServiceMethodDescription("Update a door")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Doors)]
        public Object Put(UpdateDoor request)
        {
            // Updates a managed or unmanaged door from a list of named property values; the door
            // must be reachable with Manage_Doors.
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // ParentPanel is loaded for the partition checks and validators below;
                // Associations is loaded so camera links can be removed when the camera integrator
                // changes.
                var result = db.Sites
                  .FilterByPartitionAccess(session, new Permissions[] { Permissions.Manage_Doors })
                  .FilterSoftDeleted()
                  .SelectMany(p => p.Panels)
                  .FilterSoftDeleted()
                  .SelectMany(p => p.Doors)
                  .FilterSoftDeleted()
                  .Where(p => p.Id == request.Id)
                  .IncludeProperties(new string[] { "ParentPanel", "Associations" })
                  .FirstOrDefault();

                if (result == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("No Door Found"));

                // Set when the requested camera integrator was overwritten with the stored value,
                // so the camera links are kept.
                var cameraIntegratorReset = false;
                try
                {
                    if (request.Properties.Where(a => a.Name == "CameraIntegratorId").Any())
                    {
                        //check if the user has permission to manage cameras, if they dont, reset the values
                        string permString = Permissions.Manage_Cameras_And_Integration.ToString();
                        // Only a system admin, or a user whose session partition matching the
                        // door's panel partition lists Manage_Cameras_And_Integration, may change
                        // the camera. Permissions are compared as strings, so the enum name is
                        // used. Anyone else has the request value overwritten with the current
                        // one, and the rest of the update goes ahead.
                        if (!session.IsSysAdmin && !session.Partitions.Where(a => result.ParentPanel.PartitionId == a.Id && a.Permissions.Where(b => b == permString).Any()).Any())
                        {
                            //reset the value back to its existing state
                            request.Properties.Where(a => a.Name == "CameraIntegratorId").First().Value = result.CameraIntegratorId;
                            cameraIntegratorReset = true;
                        }
                    }


                    // The door kind decides the binder checks: managed doors also validate the
                    // time zone and holiday group, unmanaged doors validate the input, and both
                    // validate the name and the camera integrator. A failed check throws
                    // InvalidPropertyValidationException, which is caught below.
                    if (result is Door)
                    {
                        ModelBinder.Bind(result as Door, request.Properties, db,
                            ModelBinderCustomCheck<Door>.Create(a => a.DoorTimeZoneId, ValidateDoorTimeZone),
                            ModelBinderCustomCheck<Door>.Create(a => a.HolidayTimeZoneGroupId, ValidateDoorHolidayGroup),
                            ModelBinderCustomCheck<Door>.Create(a => a.Name, ValidateUniqueDoorName),
                            ModelBinderCustomCheck<Door>.Create(a => a.CameraIntegratorId, ValidateCameraIntegrator)
                        );
                    }
                    else if (result is UnmanagedDoor)
                    {
                        ModelBinder.Bind(result as UnmanagedDoor, request.Properties, db,
                            ModelBinderCustomCheck<UnmanagedDoor>.Create(a => a.Name, ValidateUniqueDoorName),
                            ModelBinderCustomCheck<UnmanagedDoor>.Create(a => a.CameraIntegratorId, ValidateCameraIntegrator),
                            ModelBinderCustomCheck<UnmanagedDoor>.Create(a => a.InputId, ValidateSelectedUnmanagedDoorInput)
                        );
                    }

                }
                catch (InvalidPropertyValidationException e)
                {
                    return ReturnValidationError(base.Request, base.Response, request, e.ValidationResult);
                }

                //remove any camera links if we are unlinking or relinking the camera during an update
                if (!cameraIntegratorReset && request.Properties.Where(a => a.Name == "CameraIntegratorId").Any())
                {
                    foreach (var cameraAssoc in result.Associations.ToList())
                    {
                        db.CameraAssociations.Remove(cameraAssoc);
                    }
                }

                // The change list for the log entry is built after binding and before SaveChanges,
                // while the pending edits are still on the context.
                if (result is Door)
                {
                    AdminLogFactory.DoorActivity(db, ActivityType.Modify, session, result as Door, FindChanges<Door, int>(db, result.Id, a => a.Entity.Id));
                }
                else if (result is UnmanagedDoor)
                {
                    AdminLogFactory.DoorActivity(db, ActivityType.Modify, session, result as UnmanagedDoor, FindChanges<UnmanagedDoor, int>(db, result.Id, a => a.Entity.Id));
                }


                // If Validate returns false, nothing is saved and the handler returns null.
                if (Validate(result))
                {
                    var changes = db.SaveChanges();

                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
                }

                return null;
            }
        }

        /// <summary>
        /// Delete a door
        /// </summary>
        /// <param name="request">Request Options</param>
        /// <returns>Deleted Door</returns>
        [ServiceMethodDescription("Delete a door")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Doors)]
        public Object Delete(DeleteDoor request)
        {
            // Soft-deletes a door and removes what hangs off it; the door must be reachable with
            // Manage_Doors.
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {

                var result = db.Sites
                    .FilterByPartitionAccess(session, Permissions.Manage_Doors)
                    .FilterSoftDeleted()
                    .SelectMany(p => p.Panels)
                    .FilterSoftDeleted()
                    .SelectMany(p => p.Doors)
                    .FilterSoftDeleted()
                    .Where(p => p.Id == request.Id)
                    .IncludeProperties(new string[]{"Associations"})
                    .FirstOrDefault();

                if (result == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("No Door Found"));

                // The door row is kept and marked deleted rather than removed.
                result.DoSoftDelete();

                //Clean up mapobjects and camera associations
                db.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE DoorId = @p0", new object[] { result.Id });

                // Removal works on a copy of the collection, because removing an association from
                // the context can change the navigation collection while it is being enumerated.
                foreach (var cameraAssoc in result.Associations.ToList())
                {
                    db.CameraAssociations.Remove(cameraAssoc);
                }


                // One-time run schedules and inside and outside readers exist only on managed
                // doors.
                if (result is Door)
                {
                    var doorResult = result as Door;

                    //Clean up any one time run timezones
                    foreach (var a in db.DoorOneTimeRunTimeZones.Where(a => a.DoorId == result.Id).ToList())
                    {
                        db.DoorOneTimeRunTimeZones.Remove(a);
                    }

                    if (doorResult.InsideReaderId != null)
                    {
                        // The reader is fetched by id with First, which throws if no row matches;
                        // it is soft-deleted along with the door.
                        db.Readers.Where(a => a.Id == doorResult.InsideReaderId).First().DoSoftDelete();
                    }

                    if (doorResult.OutsideReaderId != null)
                    {
                        db.Readers.Where(a => a.Id == doorResult.OutsideReaderId).First().DoSoftDelete();
                    }
                }

                // The log entry is staged on the context and written by the same SaveChanges as
                // the deletion.
                AdminLogFactory.DoorActivity(db, ActivityType.Delete, session, result);

                db.SaveChanges();
                return new GenericDeleteResponse();
            }
        }

        /// <summary>
        /// Delete a reader
        /// </summary>
        /// <param name="request">Request Options</param>
        /// <returns>Deleted Reader</returns>
        [ServiceMethodDescription("Delete a reader")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Doors)]
        public Object Delete(DeleteReader request)
        {
            // The request path decides which reader slot is meant: a path ending in InsideReader
            // targets the inside reader, and any other path targets the outside reader.
            var insideReader = base.Request.PathInfo.EndsWith("InsideReader");

            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {

                // Only managed doors on door panels have reader slots, hence the two OfType steps.
                var result = db.Sites
                    .FilterByPartitionAccess(session, Permissions.Manage_Doors)
                    .FilterSoftDeleted()
                    .SelectMany(p => p.Panels)
                    .FilterSoftDeleted()
                    .OfType<DoorPanel>()
                    .SelectMany(p => p.Doors)
                    .FilterSoftDeleted()
                    .OfType<Door>() //Must be a managed door
                    .Where(p => p.Id == request.Id)
                    .IncludeProperties(new string[] { "InsideReader", "OutsideReader" })
                    .FirstOrDefault();

                if (result == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("No Door Found"));

                Reader reader = insideReader ? result.InsideReader : result.OutsideReader;
                // An empty slot gives an error; a reader that is already soft-deleted is still
                // found here and deleted again.
                if (reader == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("No Reader Found"));

                // The log entry is written from the reader before it is marked deleted.
                AdminLogFactory.ReaderActivity(db, ActivityType.Delete, session, reader);
                
                reader.DoSoftDelete();
                // The reader's group assignments are removed outright; a copy is iterated because
                // each removal can change AssignedToGroups.
                foreach (var c in reader.AssignedToGroups.ToList())
                {
                    db.APGReaderAssignments.Remove(c);
                }

                db.SaveChanges();
                return new GenericDeleteResponse();
            }
        }

        /// <summary>
        /// Update a reader
        /// </summary>
        /// <param name="request">Request Options</param>
        /// <returns>Updated reader</returns>
        [ServiceMethodDescription("Update a reader")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Doors)]
        public Object Put(UpdateReader request)
        {
            // The same path rule as Delete(DeleteReader) picks the inside or outside slot; if the
            // slot is empty, a new reader is created there.
            var insideReader = base.Request.PathInfo.EndsWith("InsideReader");

            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {

                var result = db.Sites
                    .FilterByPartitionAccess(session, Permissions.Manage_Doors)
                    .FilterSoftDeleted()
                    .SelectMany(p => p.Panels)
                    .FilterSoftDeleted()
                    .OfType<DoorPanel>()
                    .SelectMany(p => p.Doors)
                    .FilterSoftDeleted()
                    .OfType<Door>() //Must be a managed door
                    .Where(p => p.Id == request.Id)
                    .IncludeProperties(new string[] { "InsideReader", "OutsideReader", "ParentPanel", "ParentPanel.PanelModel", })
                    .FirstOrDefault();

                if (result == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("No Door Found"));



                // This door's own reader ids are collected so that current counts only live
                // readers on the panel that belong to something else.
                var existingIds = new List<int>();
                if (result.InsideReaderId != null) existingIds.Add(result.InsideReaderId.Value);
                if (result.OutsideReaderId != null) existingIds.Add(result.OutsideReaderId.Value);
                // If this door's two readers are the only live readers on the panel, current is 0.
                var current = result.ParentPanel.Readers.Where(a => a.DeletedOn == null && existingIds.Contains(a.Id) == false).Count();
                // On an ODM door panel with integrated motion enabled, at most one reader may exist
                // besides this door's own. For example, if one other door on the panel already has
                // a reader, current is 1 and the request is refused.
                if (result.ParentPanel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ODM &&
                    result.ParentPanel is DoorPanel)
                {
                    // Declared uint; the int count is converted for the comparison, so a count of
                    // 0 passes and 1 or more fails.
                    const uint max = 1;
                    if (result.ParentPanel.IntegratedMotionEnabled && current >= max)
                        return ReturnValidationError(base.Request, base.Response, request, new ValidationResult(String.Format("A maximum of {0} readers is available when integrated motion is enabled", max)));
                }

                // An empty slot gets a new reader tied to the door's customer and panel, added to
                // the context, logged as an Add and placed in the slot. A soft-deleted reader is
                // revived instead: SetDefaults runs before DeletedOn is cleared.
                Reader reader = insideReader ? result.InsideReader : result.OutsideReader;
                if (reader == null)
                {
                    reader = new Reader() { CustomerId = result.CustomerId, ParentPanelId = result.ParentPanelId };
                    db.Readers.Add(reader);

                    AdminLogFactory.ReaderActivity(db, ActivityType.Add, session, reader);

                    if (insideReader)
                    {
                        result.InsideReader = reader;
                    }
                    else
                    {
                        result.OutsideReader = reader; 
                    }

                    
                }
                else if (reader.DeletedOn != null)
                {
                    reader.SetDefaults();
                    reader.DeletedOn = null;
                }

                // The fallback area is the reader's site area whose AreaNumber is 0; it is used
                // only when the request sends Area with a null value.
                var defArea = db.Areas
                        .Where(a => a.SiteId == reader.ParentPanel.SiteId && (a.AreaNumber == 0)) //0 is the virtual probox area
                        .FirstOrDefault();

                try
                {
                    // Area belongs to the door (InsideAreaId or OutsideAreaId), not to the reader,
                    // so it is handled here and left out of the binder call below.
                    var areaPropUpdate = request.Properties.Where(a => a.Name == "Area").FirstOrDefault();
                    if (areaPropUpdate != null)
                    {
                        if (areaPropUpdate.Value == null)
                        {
                            if (insideReader)
                            {
                                result.InsideAreaId = defArea.Id;
                            }
                            else
                            {
                                result.OutsideAreaId = defArea.Id;
                            }
                        }
                        else
                        {
                            int n;
                            // The value is parsed from its string form, so numbers and numeric
                            // strings are both accepted. A value that does not parse gives Invalid
                            // Area Specified, and an id outside the user's Manage_Doors partitions
                            // gives Area Not Found.
                            if (int.TryParse(areaPropUpdate.Value.ToString(), out n))
                            {
                                var areaRes = db.Areas
                                    .FilterByPartitionAccess(session, Permissions.Manage_Doors)
                                    .FilterSoftDeleted()
                                    .Where(a => a.Id == n).FirstOrDefault();

                                if (areaRes == null)
                                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("Area Not Found", new[] { "Area" }));


                                if (insideReader)
                                {
                                    result.InsideAreaId = areaRes.Id;
                                }
                                else
                                {
                                    result.OutsideAreaId = areaRes.Id;
                                }
                            }
                            else
                            {
                                return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("Invalid Area Specified", new[] { "Area" }));
                            }
                        }
                    }

                    // Every property except Area is bound onto the reader, checking port and name
                    // uniqueness for those properties when they are present.
                    ModelBinder.Bind(reader, request.Properties.Where(a => a.Name != "Area").ToArray(), db,
                        ModelBinderCustomCheck<Reader>.Create(a => a.IndexOnPanel, ValidateUniqueReaderIndex),
                        ModelBinderCustomCheck<Reader>.Create(a => a.Name, ValidateUniqueReaderName)
                    );
                    // Passing a null value makes the check use the reader's current index. This
                    // covers new or revived readers whose index did not appear in the request.
                    var indexCheck = ValidateUniqueReaderIndex(db, reader, null, null);
                    if (indexCheck != ValidationResult.Success)
                        return ReturnValidationError(base.Request, base.Response, request, indexCheck);

                    // A reader with Id 0 is the new one created above, whose Add was already
                    // logged; only an existing reader gets a Modify entry with its changes.
                    if (reader.Id != 0)
                    {
                        AdminLogFactory.ReaderActivity(db, ActivityType.Modify, session, reader, FindChanges<Reader, int>(db, reader.Id, a => a.Entity.Id));
                    }

                }
                catch (InvalidPropertyValidationException e)
                {
                    return ReturnValidationError(base.Request, base.Response, request, e.ValidationResult);
                }

                //make sure we dont have non alarm tripleswipe actions on readers without keypads
                var specialActions = new[] { "VAX-APERIO-2", "VAX-APERIO-4", "VAX-APERIO-8" };
                // Panel models on this list skip the keypad rule below, so all five action codes
                // stay in effect on them.
                var isSpecialPanelModel = false;
                if (specialActions.Contains(reader.ParentPanel.PanelModel.Name))
                    isSpecialPanelModel = true;

                // With triple swipe off, all five action codes are cleared. With it on but no
                // keypad on a model not on the list, codes 1 to 4 are cleared and only code 0 is
                // kept and checked. Otherwise all five are checked, and the first failure is
                // returned.
                if (!reader.TripleSwipeEnabled)
                {
                    reader.SpecialActionCode0 = ReaderSpecialActionCode.Do_nothing;
                    reader.SpecialActionCode1 = ReaderSpecialActionCode.Do_nothing;
                    reader.SpecialActionCode2 = ReaderSpecialActionCode.Do_nothing;
                    reader.SpecialActionCode3 = ReaderSpecialActionCode.Do_nothing;
                    reader.SpecialActionCode4 = ReaderSpecialActionCode.Do_nothing;
                }
                else if (!reader.KeypadEnabled && !isSpecialPanelModel)
                {
                    reader.SpecialActionCode1 = ReaderSpecialActionCode.Do_nothing;
                    reader.SpecialActionCode2 = ReaderSpecialActionCode.Do_nothing;
                    reader.SpecialActionCode3 = ReaderSpecialActionCode.Do_nothing;
                    reader.SpecialActionCode4 = ReaderSpecialActionCode.Do_nothing;

                    var specialActionCode0Check = ValidateReaderSpecialActionCode(db, reader, a => a.SpecialActionCode0);
                    if (specialActionCode0Check != ValidationResult.Success)
                        return ReturnValidationError(base.Request, base.Response, request, specialActionCode0Check);
                }
                else
                {
                    var specialActionCode0Check = ValidateReaderSpecialActionCode(db, reader, a => a.SpecialActionCode0);
                    if (specialActionCode0Check != ValidationResult.Success)
                        return ReturnValidationError(base.Request, base.Response, request, specialActionCode0Check);

                    var specialActionCode1Check = ValidateReaderSpecialActionCode(db, reader, a => a.SpecialActionCode1);
                    if (specialActionCode1Check != ValidationResult.Success)
                        return ReturnValidationError(base.Request, base.Response, request, specialActionCode1Check);

                    var specialActionCode2Check = ValidateReaderSpecialActionCode(db, reader, a => a.SpecialActionCode2);
                    if (specialActionCode2Check != ValidationResult.Success)
                        return ReturnValidationError(base.Request, base.Response, request, specialActionCode2Check);

                    var specialActionCode3Check = ValidateReaderSpecialActionCode(db, reader, a => a.SpecialActionCode3);
                    if (specialActionCode3Check != ValidationResult.Success)
                        return ReturnValidationError(base.Request, base.Response, request, specialActionCode3Check);

                    var specialActionCode4Check = ValidateReaderSpecialActionCode(db, reader, a => a.SpecialActionCode4);
                    if (specialActionCode4Check != ValidationResult.Success)
                        return ReturnValidationError(base.Request, base.Response, request, specialActionCode4Check);
                }



                // Reader ports are checked against the panel model's count. With
                // NumOfReadersSupported 2, an index of 2 passes and an index of 3 is rejected.
                if (reader.IndexOnPanel > result.ParentPanel.PanelModel.NumOfReadersSupported)
                {
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("Exceeds Maximum Reader Ports on Panel", new[] { "InsideReaderIndexOnPanel" }));
                }


                // As in Put(UpdateDoor), a false result from Validate saves nothing and returns
                // null.
                if (Validate(result))
                {
                    var changes = db.SaveChanges();

                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
                }

                return null;
            }
        }

        /// <summary>
        /// Get a list of available triple swipe actions
        /// </summary>
        /// <param name="request">Query Options</param>
        /// <returns>List of available actions</returns>
        [ServiceMethodDescription("Get a list of available triple swipe actions")]
        [ServiceReturnType(typeof(EnumResponse<ReaderSpecialActionCode>))]
        public Object Get(QuerySpecialActionCodes request)
        {
            // The response holds no data from the request; its contents come entirely from
            // EnumResponse for the action code enum.
            return new EnumResponse<ReaderSpecialActionCode>();
        }

        /// <summary>
        /// Gets the timespan information for a door
        /// </summary>
        /// <param name="request">Request Options</param>
        /// <returns>The current timespan</returns>
        public Object Get(GetDoorTimespan request)
        {
            // Resolves the schedule in order of precedence: a one-time run schedule covering the
            // moment, then a holiday schedule for the door's holiday group, then the door's weekly
            // time zone.
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var door = db.Sites
                    .FilterByPartitionAccess(session)
                    .FilterSoftDeleted()
                    .SelectMany(p => p.Panels)
                    .FilterSoftDeleted()
                    .OfType<DoorPanel>()
                    .SelectMany(p => p.Doors)
                    .FilterSoftDeleted()
                    .OfType<Door>()
                    .IncludeProperties("ParentPanel")
                    .Where(a => a.Id == request.Id).FirstOrDefault();

                if (door == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("No Door Found"));

                // request.Date, or the current time, is taken as UTC and converted into the site's
                // time zone. mins is the number of minutes since local midnight: 14:30:30 local
                // gives 870.5.
                var timezone = SystemTimeZoneHelper.FindTimeZoneByStandardName(db.Sites.Where(e => e.Id == door.ParentPanel.SiteId).FirstOrDefault().TimeZone);
                var date = TimeZoneInfo.ConvertTimeFromUtc(request.Date ?? DateTime.UtcNow, timezone);
                var mins = (date - date.Date).TotalMinutes;

                // One-time schedules are compared with the local time, with both ends inclusive;
                // the first match wins over any holiday or weekly schedule.
                var oneTime = db.DoorOneTimeRunTimeZones.FilterSoftDeleted()
                    .Where(e => e.StartTime <= date && e.StopTime >= date && e.DoorId == door.Id).FirstOrDefault();

                if (oneTime != null)
                {
                    return new GetDoorTimespanResponse()
                    {
                        ScheduleType = "OTR",
                        ScheduleName = oneTime.Name,
                        ScheduleDescription = oneTime.Description,
                        ScheduleId = oneTime.Id,
                        StartTime = oneTime.StartTime,
                        EndTime = oneTime.StopTime,
                        Mode = oneTime.TimeSpanState
                    };
                }

                // A holiday matches on day and month; a recurring holiday matches in any year, and
                // any other holiday only in its own year. Only the first match is used.
                var holiday = db.Holidays.IncludeProperties("HolidayDoorGroups").FilterSoftDeleted()
                    .Where(e => e.InitialDate.Day == date.Day && e.InitialDate.Month == date.Month && (e.WillReoccur || e.InitialDate.Year == date.Year)).FirstOrDefault();

                if (holiday != null)
                {
                    // The holiday applies only if it lists the door's holiday group; if it does
                    // not, or no span matches, the weekly schedule below is used.
                    var holGroup = holiday.HolidayDoorGroups.Where(e => e.DoorGroupId == door.HolidayTimeZoneGroupId).FirstOrDefault();

                    if (holGroup != null)
                    {
                        var holTimezone = db.HolidayDoorGroupTimeZones.IncludeProperties("TimeSpans")
                            .Where(e => e.Id == holGroup.TimeZoneId).FirstOrDefault();

                        // Holiday spans use strict bounds on both ends: with mins 870, a span from
                        // 480 to 870 does not match, but one from 480 to 871 does.
                        var holTimeSpan = holTimezone.TimeSpans
                            .Where(e => e.StartMinFromMidnight < mins && e.StopMinFromMidnight > mins).FirstOrDefault();

                        if (holTimeSpan != null)
                        {
                            return new GetDoorTimespanResponse()
                            {
                                ScheduleType = "Holiday",
                                ScheduleName = holiday.Name,
                                ScheduleDescription = holiday.Description,
                                ScheduleId = holiday.Id,
                                StartTime = date.Date.AddMinutes(holTimeSpan.StartMinFromMidnight),
                                EndTime = date.Date.AddMinutes(holTimeSpan.StopMinFromMidnight),
                                Mode = holTimeSpan.TimeSpanState
                            };
                        }
                    }
                }

                // The door's weekly time zone is loaded with its spans. In the filter below, a
                // local time of 17:00:30 (mins 1020.5) on a Monday matches a Monday span that
                // stops at minute 1020, because 1021 is greater than 1020.5.
                var doorTimezone = db.DoorTimeZones.IncludeProperties("TimeSpans")
                    .Where(e => e.Id == door.DoorTimeZoneId).FirstOrDefault();

                // The weekly span must match the local weekday. A span covers its start minute up to
                // the end of its stop minute, so a moment on a span boundary still finds its span.
                var timespan = doorTimezone.TimeSpans
                    .Where(e => e.DayOfWeek == date.DayOfWeek && e.StartMinFromMidnight <= mins && e.StopMinFromMidnight + 1 > mins).FirstOrDefault();

                // With no matching weekly span, the handler returns an error rather than an empty
                // schedule.
                if (timespan == null)
                    return ReturnValidationError(base.Request, base.Response, request, new ValidationResult("No Timespan Found"));

                // Start and end are built from the local date plus the span's minutes, so they are
                // local times for the site, not UTC.
                return new GetDoorTimespanResponse()
                {
                    ScheduleType = "Timezone",
                    ScheduleName = doorTimezone.Name,
                    ScheduleDescription = doorTimezone.Description,
                    ScheduleId = doorTimezone.Id,
                    StartTime = date.Date.AddMinutes(timespan.StartMinFromMidnight),
                    EndTime = date.Date.AddMinutes(timespan.StopMinFromMidnight),
                    Mode = timespan.TimeSpanState
                };
            }
        }



        #region Model Binder custom checks

        /// <summary>
        /// Check if the name change is for a unique door
        /// </summary>
        private ValidationResult ValidateUniqueDoorName(MainDatabaseContext db, DoorBase record, System.Reflection.PropertyInfo property, Object value)
        {
            // Only string values are checked; a null name passes. The comparison lowercases both
            // sides, so Front Door clashes with an existing front door among live doors of the
            // same customer on the same site, excluding the door being edited.
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                if (db.Doors.Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId &&
                    a.Name.ToLower() == newName).Any())
                    return new ValidationResult("The Name specified is already in use by another door", new[] { "Name" });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Check if the input change is for an input that is assigned to a different unmanaged door
        /// </summary>
        private ValidationResult ValidateSelectedUnmanagedDoorInput(MainDatabaseContext db, UnmanagedDoor record, System.Reflection.PropertyInfo property, Object value)
        {
            // Rejects a null value and any value that does not parse as an integer, each with the
            // same message.
            var session = AdminSession;

            //are they specifying an input?
            if (value == null)
                return new ValidationResult("Invalid Input specified", new[] { "InputId" });

            //did they specify anything
            int newId;
            if (!int.TryParse(value.ToString(), out newId))
                return new ValidationResult("Invalid Input specified", new[] { "InputId" });

            //get the existing input we are switching from. We use this to verify they are on the same panel and the new input is in 'door contact' mode
            var currentInput = db.InputConfigurationItems.Where(a => a.Id == record.InputId).First();

            var newInput = db.InputConfigurationItems.Where(a => a.Id == newId).FirstOrDefault();
            if (newInput == null || currentInput.ParentPanelId != newInput.ParentPanelId || newInput.InputUsageVal != 2) //The input needs to be a Door Contact assigned input
            {
                return new ValidationResult("Invalid Input specified", new[] { "InputId" }); //Enter generic error.. if they try and hack us its not beneficial to provide a friendly error message
            }

            //check if the input is already assigned to an existing unmanaged door
            var existingUnmanagedDoor = db.UnmanagedDoors.FilterSoftDeleted().Where(a => a.InputId == newInput.Id).FirstOrDefault();
            // The error names the unmanaged door that already uses the chosen input.
            if (existingUnmanagedDoor != null)
                return new ValidationResult("Invalid Input specified. Input already in use by " + existingUnmanagedDoor.Name, new[] { "InputId" });

            //made it this far, no errors
            return ValidationResult.Success;
        }

        /// <summary>
        /// Check if the camera integrator change is for a valid camera, or if its unlinked
        /// </summary>
        private ValidationResult ValidateCameraIntegrator(MainDatabaseContext db, DoorBase record, System.Reflection.PropertyInfo property, Object value)
        {
            // A null value means the camera is being unlinked and always passes.
            var session = AdminSession;

            //if the camera has been unlinked there is no validation to do
            if (value == null)
                return ValidationResult.Success;

            // The value is parsed with int.Parse, which throws on text that is not a number. The
            // integrator must be reachable with Manage_Cameras_And_Integration and sit in the same
            // partition as the door's panel.
            var newId = int.Parse(value.ToString());
            if (!db.CameraIntegrators.FilterByPartitionAccess(session, Permissions.Manage_Cameras_And_Integration).Where(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId).Any())
                return new ValidationResult("Camera Integrator Not Found", new[] { "CameraIntegratorId" });

            return ValidationResult.Success;
        }

        /// <summary>
        /// Check if the name change is for a unique reader
        /// </summary>
        private ValidationResult ValidateUniqueReaderName(MainDatabaseContext db, Reader record, System.Reflection.PropertyInfo property, Object value)
        {
            // Same rule as for doors: a case-insensitive name match among live readers of the same
            // customer on the same site, excluding this reader; a null name passes.
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                if (db.Readers.Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).Any())
                    return new ValidationResult("The Name specified is already in use by another reader", new[] { "Name" });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Check if the index change is for a unique reader
        /// </summary>
        private ValidationResult ValidateUniqueReaderIndex(MainDatabaseContext db, Reader record, System.Reflection.PropertyInfo property, Object value)
        {
            // A null value means the reader's current index is checked, as the direct call in
            // Put(UpdateReader) relies on. For example, port 2 is refused if another live reader
            // of the same customer on the same panel already uses port 2.
            var newIndex = value == null ? record.IndexOnPanel : int.Parse(value.ToString());
            if (db.Readers.Where(a => a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.IndexOnPanel == newIndex && a.ParentPanelId == record.ParentPanelId).Any())
                return new ValidationResult("The Port specified is already in use by another reader", new[] { "Name" });

            return ValidationResult.Success;
        }

        /// <summary>
        /// Check if the value provided is a valid time zone id
        /// </summary>
        private ValidationResult ValidateDoorTimeZone(MainDatabaseContext db, Door record, System.Reflection.PropertyInfo property, Object value)
        {
            var session = AdminSession;

            // The value is parsed with int.Parse, so text that is not a number throws instead of
            // returning a result. The time zone must be reachable with Manage_Doors and belong to
            // the door panel's partition.
            var newId = int.Parse(value.ToString());
            if (!db.DoorTimeZones.FilterByPartitionAccess(session, Permissions.Manage_Doors).FilterSoftDeleted().Where(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId).Any())
                return new ValidationResult("Door Time Zone Not Found", new[] { "DoorTimeZoneId" });
            return ValidationResult.Success;
        }

        /// <summary>
        /// Check if the value provided is a valid holiday id
        /// </summary>
        private ValidationResult ValidateDoorHolidayGroup(MainDatabaseContext db, Door record, System.Reflection.PropertyInfo property, Object value)
        {
            var session = AdminSession;

            // The holiday group is checked the same way as the time zone: int.Parse of the value,
            // Manage_Doors access, and the same partition as the door's panel.
            var newId = int.Parse(value.ToString());
            if (!db.HolidayDoorGroups.FilterByPartitionAccess(session, Permissions.Manage_Doors).FilterSoftDeleted().Where(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId).Any())
                return new ValidationResult("Holiday Group Not Found", new[] { "HolidayTimeZoneGroupId" });
            return ValidationResult.Success;
        }

        /// <summary>
        /// Check if the value provided is a valid reader special action code
        /// </summary>
        private ValidationResult ValidateReaderSpecialActionCode(MainDatabaseContext db, Reader reader, params System.Linq.Expressions.Expression<Func<Reader, ReaderSpecialActionCode>>[] props)
        {
            // Each expression must be a property access on Reader; its current value is read by
            // reflection. The first failing code returns its error, and codes not listed in the
            // switch always pass.
            foreach (var property in props)
            {
                var prop = (System.Reflection.PropertyInfo)((System.Linq.Expressions.MemberExpression)property.Body).Member;
                var val = (ReaderSpecialActionCode)prop.GetValue(reader, null);

                // The aux output actions need a relay whose usage is AuxRelayOutput at a
                // particular index on the reader's panel: Out0 checks the index equal to
                // RelayType.AUX1, and Out1, Out2 and Out3 check indexes 0, 1 and 2.
                int relayUsageVal = (int)ProtectorNet.Db.PanelRelayConfiguration.RelayUsage.AuxRelayOutput;

                switch (val)
                {
                    case ReaderSpecialActionCode.Relay_off_Aux_Out0:
                    case ReaderSpecialActionCode.Relay_on_Aux_Out0:
                    case ReaderSpecialActionCode.Relay_toggle_Aux_Out0:
                    case ReaderSpecialActionCode.Relay_pulse_Aux_Out0:
                        {
                            // Each DoorPanel is paired with its relay items so one query can
                            // filter on the panel id and the relay fields together. A reader whose
                            // panel is not a DoorPanel finds no rows and is refused.
                            if (db.Panels.OfType<DoorPanel>().SelectMany(p => p.RelayConfigurationItems.Cast<PanelRelayConfiguration>(), (p, r) => new { p = p, r = r }).Where(a => a.p.Id == reader.ParentPanelId && a.r.RelayUsageVal == relayUsageVal && a.r.IndexOnPanel == (int)PanelRelayConfiguration.RelayType.AUX1).Select(a => a.r).Any() == false)
                                return new ValidationResult("No aux output is configured on this panel. The aux action may not be used", new[] { prop.Name });
                            break;
                        }
                    case ReaderSpecialActionCode.Relay_off_Aux_Out1:
                    case ReaderSpecialActionCode.Relay_on_Aux_Out1:
                    case ReaderSpecialActionCode.Relay_toggle_Aux_Out1:
                    case ReaderSpecialActionCode.Relay_pulse_Aux_Out1:
                        {
                            int auxVal1 = (int)ProtectorNet.Db.PanelRelayConfiguration.RelayUsage.AuxRelayOutput;

                            if (db.Panels.OfType<DoorPanel>().SelectMany(p => p.RelayConfigurationItems.Cast<PanelRelayConfiguration>(), (p, r) => new { p = p, r = r }).Where(a => a.p.Id == reader.ParentPanelId && a.r.RelayUsageVal == auxVal1 && a.r.IndexOnPanel == 0).Select(a => a.r).Any() == false)
                                return new ValidationResult("No aux output is configured on port 1 an aux action may not be used", new[] { prop.Name });
                            break;
                        }
                    case ReaderSpecialActionCode.Relay_off_Aux_Out2:
                    case ReaderSpecialActionCode.Relay_on_Aux_Out2:
                    case ReaderSpecialActionCode.Relay_toggle_Aux_Out2:
                    case ReaderSpecialActionCode.Relay_pulse_Aux_Out2:
                        {
                            int auxVal2 = (int)ProtectorNet.Db.PanelRelayConfiguration.RelayUsage.AuxRelayOutput;

                            if (db.Panels.OfType<DoorPanel>().SelectMany(p => p.RelayConfigurationItems.Cast<PanelRelayConfiguration>(), (p, r) => new { p = p, r = r }).Where(a => a.p.Id == reader.ParentPanelId && a.r.RelayUsageVal == auxVal2 && a.r.IndexOnPanel == 1).Select(a => a.r).Any() == false)
                                return new ValidationResult("No aux output is configured on port 2 an aux action may not be used", new[] { prop.Name });
                            break;
                        }
                    case ReaderSpecialActionCode.Relay_off_Aux_Out3:
                    case ReaderSpecialActionCode.Relay_on_Aux_Out3:
                    case ReaderSpecialActionCode.Relay_toggle_Aux_Out3:
                    case ReaderSpecialActionCode.Relay_pulse_Aux_Out3:
                        {
                            int auxVal3 = (int)ProtectorNet.Db.PanelRelayConfiguration.RelayUsage.AuxRelayOutput;

                            if (db.Panels.OfType<DoorPanel>().SelectMany(p => p.RelayConfigurationItems.Cast<PanelRelayConfiguration>(), (p, r) => new { p = p, r = r }).Where(a => a.p.Id == reader.ParentPanelId && a.r.RelayUsageVal == auxVal3 && a.r.IndexOnPanel == 2).Select(a => a.r).Any() == false)
                                return new ValidationResult("No aux output is configured on port 3 an aux action may not be used", new[] { prop.Name });

                            break;
                        }
                    case ReaderSpecialActionCode.Alarm_Interface_TurnOn:
                    case ReaderSpecialActionCode.Alarm_Interface_TurnOff:
                    case ReaderSpecialActionCode.Alarm_Interface_Toggle:
                        {
                            // Alarm interface actions need at least one relay on the panel with
                            // usage AlarmDynamic, at any index.
                            int alarmUsageVal = (int)ProtectorNet.Db.PanelRelayConfiguration.RelayUsage.AlarmDynamic;

                            if (db.Panels.OfType<DoorPanel>().SelectMany(p => p.RelayConfigurationItems.Cast<PanelRelayConfiguration>(), (p, r) => new { p = p, r = r }).Where(a => a.p.Id == reader.ParentPanelId && a.r.RelayUsageVal == alarmUsageVal).Select(a => a.r).Any() == false)
                                return new ValidationResult("No alarm output is configured on this panel. The alarm action may not be used", new[] { prop.Name });

                            break;
                        }
                }
            }

            // Reached when every listed property passed, including when no properties were given.
            return ValidationResult.Success;
        }

        #endregion
    }
}
