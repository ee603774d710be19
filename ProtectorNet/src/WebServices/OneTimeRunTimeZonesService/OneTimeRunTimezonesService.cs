/*
 * Serves web requests that list, fetch, add, update and soft-delete one-time-run time zones
 * attached either to doors or to floors. Each door handler is mirrored by a floor handler of the
 * same shape. Every handler opens its own MainDatabaseContext from the current AdminSession,
 * narrows its query with the partition-access filter for Manage_OneTimeRun_TimeZones, and disposes
 * the context before returning. Writes follow a fixed order: change the tracked entities, pass the
 * same context to AdminLogFactory, then call SaveChanges once, so a handler that returns a
 * validation error first saves nothing. The two ValidateUniqueName overloads are not called
 * directly; they are handed to ModelBinder during updates.
 */
using ProtectorNet.Db;
using DataAnnotationsExtensions;
using ProtectorNet.Data;
using ProtectorNet.Db.ModelBinder;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity.Infrastructure;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    /// <summary>
    /// ServiceStack's Authenticate attribute turns away unauthenticated callers before any handler
    /// here runs, so AdminSession is only read on authenticated requests.
    /// </summary>
    [ServiceDescription( "One Time Run TimeZones Service", "Manage one time run time zones" )]
    [ServiceStack.ServiceInterface.Authenticate]
    public class OneTimeRunTimeZonesService : HCServiceBase
    {
        /// <summary>
        /// Lists door time zones as flat view-model rows. The Select is part of the database query,
        /// so door and site names come from joins rather than from loading each Door entity.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Query one time run timezones" )]
        [ServiceReturnType( typeof( GenericPagedResponse<DoorOneTimeRunViewModel> ) )]
        public Object Get(QueryDoorOneTimeRunHolidayTimeZones request)
        {
            // The session is read once into a local and reused for both the context and the
            // partition filter, so both work with the same admin.
            var adminSession = AdminSession;
            using (var db = new MainDatabaseContext(adminSession))
            {
                // Filters run before the projection so they still act on DoorOneTimeRunTimeZone
                // entities; request.Filter is applied through OptionalFilter, and nothing has
                // executed yet.
                var query = db.DoorOneTimeRunTimeZones
                    .FilterSoftDeleted()
                    .FilterByPartitionAccess(adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones })
                    .OptionalFilter(request.Filter)
                    .Select(a => new DoorOneTimeRunViewModel()
                        {
                            Id = a.Id,
                            DoorName = a.Door.Name,
                            SiteName = a.Door.ParentPanel.Site.Name,
                            Description = a.Description,
                            TimeSpanStateVal = a.TimeSpanStateVal,
                            StartTime = a.StartTime,
                            StopTime = a.StopTime,
                            Name = a.Name,
                            PartitionId = a.PartitionId
                        } );
                // Paging and execution happen inside DefaultProjectedPagedResponse, which must run
                // before the using block disposes db; the OrderByDefinition passed here asks for
                // Name ascending.
                return DefaultProjectedPagedResponse( query, request, new OrderByDefinition( OrderByDirection.Asc, "Name" ));
            }
        }

        /// <summary>
        /// Floor counterpart of the door listing. The site is reached through Floor.Parent and that
        /// parent's panel, and ParentName carries the parent's name.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Query one time run timezones" )]
        [ServiceReturnType( typeof( GenericPagedResponse<FloorOneTimeRunViewModel> ) )]
        public Object Get(QueryFloorOneTimeRunHolidayTimeZones request)
        {
            var adminSession = AdminSession;
            using (var db = new MainDatabaseContext(adminSession))
            {
                var query = db.FloorOneTimeRunTimeZones
                    .FilterSoftDeleted()
                    .FilterByPartitionAccess(adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones })
                    .OptionalFilter(request.Filter)
                    .Select(a => new FloorOneTimeRunViewModel()
                    {
                        Id = a.Id,
                        FloorName = a.Floor.Name,
                        SiteName = a.Floor.Parent.ParentPanel.Site.Name,
                        Description = a.Description,
                        TimeSpanStateVal = a.TimeSpanStateVal,
                        StartTime = a.StartTime,
                        StopTime = a.StopTime,
                        Name = a.Name,
                        PartitionId = a.PartitionId,
                        ParentName = a.Floor.Parent.Name,
                    } );
                // Uses the same ascending Name ordering as the door listing.
                return DefaultProjectedPagedResponse( query, request, new OrderByDefinition( OrderByDirection.Asc, "Name" ));
            }
        }

        /// <summary>
        /// Returns the full DoorOneTimeRunTimeZone entity rather than a view model, after the same
        /// soft-delete and partition filters used by the listing.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Find a specific one time run timezone" )]
        [ServiceReturnType( typeof( GenericFindResponse<DoorOneTimeRunTimeZone> ) )]
        public Object Get(FindDoorOneTimeRunHolidayTimeZones request)
        {
            var adminSession = AdminSession;
            using (var db = new MainDatabaseContext(adminSession))
            {
                // FirstOrDefault yields null both when no row has this Id and when the filters
                // exclude it, so the caller cannot tell the two cases apart.
                var record = db.DoorOneTimeRunTimeZones
                    .FilterSoftDeleted()
                    .Where( a=> a.Id == request.Id)
                    .FilterByPartitionAccess(adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones })
                    .FirstOrDefault();
                // A missing or filtered-out record becomes a validation error keyed to the Id
                // field instead of an exception.
                if (record == null)
                {
                    return ReturnValidationError( Request, Response, request, new ValidationResult( "No One Time Run Time Zone Found", new string[] { "Id" } ) );
                }
                return new GenericFindResponse<DoorOneTimeRunTimeZone>( record );
            }
        }

        /// <summary>
        /// Floor counterpart of the door lookup, with identical filters and the same error.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Find a specific one time run timezone" )]
        [ServiceReturnType( typeof( GenericFindResponse<FloorOneTimeRunTimeZone> ) )]
        public Object Get(FindFloorOneTimeRunHolidayTimeZones request)
        {
            var adminSession = AdminSession;
            using (var db = new MainDatabaseContext(adminSession))
            {
                var record = db.FloorOneTimeRunTimeZones
                    .FilterSoftDeleted()
                    .Where( a => a.Id == request.Id )
                    .FilterByPartitionAccess(adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones })
                    .FirstOrDefault();
                if (record == null)
                {
                    return ReturnValidationError( Request, Response, request, new ValidationResult( "No One Time Run Time Zone Found", new string[] { "Id" } ) );
                }
                return new GenericFindResponse<FloorOneTimeRunTimeZone>( record );
            }
        }

        /// <summary>
        /// Lists every floor the admin can target. It walks from the customer's sites through their
        /// panels, keeps only ElevatorPanel instances, then follows their elevators and floors,
        /// applying FilterSoftDeleted at each level.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Get available floors for a one time run timezone" )]
        [ServiceReturnType( typeof( GetAvailableDoorsResponse ) )]
        public Object Get(GetAvailableFloors request)
        {
            var adminSession = AdminSession;
            var response = new GetAvailableFloorsResponse();

            using (var db = new MainDatabaseContext(adminSession))
            {
                // Distinct drops a floor that is reached along more than one path. The later
                // OrderBy resets the sort, so rows come back ordered by ParentName and then
                // FloorNumber. For example, floors 3, 1 and 2 under one parent are returned as 1,
                // 2, 3.
                var query = db.Sites
                    .FilterSoftDeleted()
                    .BindCustomer( adminSession.CustomerId )
                    .FilterByPartitionAccess(adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones })
                    .SelectMany( b => b.Panels )
                    .FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
                    .SelectMany( a => a.Elevators )
                    .FilterSoftDeleted()
                    .SelectMany( a => a.Floors )
                    .FilterSoftDeleted()
                    .Distinct()
                    .OrderBy(a=>a.Name)
                    .Select( a => new AvailableFloorInfo()
                    {
                        Id = a.Id,
                        PartitionId = a.Parent.ParentPanel.Site.PartitionId,
                        Name = a.Name,
                        SiteName = a.Parent.ParentPanel.Site.Name,
                        ParentName = a.Parent.Name,
                        FloorNumber = a.FloorNumber
                    } )
                    .OrderBy( c => c.ParentName )
                    .ThenBy( a=>a.FloorNumber );

                // ToList runs the query while db is still open; an IQueryable returned unexecuted
                // would be enumerated only after the using block had disposed the context.
                response.Results = query.ToList();
            }

            return response;
        }
        
        /// <summary>
        /// Door counterpart of the floor list. It keeps only DoorPanel instances, and door rows are
        /// ordered by Name alone.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Get available doors for a one time run timezone" )]
        [ServiceReturnType( typeof( GetAvailableDoorsResponse ) )]
        public Object Get(GetAvailableDoors request)
        {
            var adminSession = AdminSession;
            var response = new GetAvailableDoorsResponse();

            using (var db = new MainDatabaseContext(adminSession))
            {
                // PartitionId comes from the site that owns the door's panel, which is the same
                // source Post uses when it stamps new door records.
                var query = db.Sites
                    .FilterSoftDeleted()
                    .BindCustomer( adminSession.CustomerId )
                    .FilterByPartitionAccess(adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones })
                    .SelectMany( b => b.Panels )
                    .FilterSoftDeleted()
                    .OfType<DoorPanel>()
                    .SelectMany( a => a.Doors )
                    .FilterSoftDeleted()
                    .Distinct()
                    .OrderBy( a => a.Name )
                    .Select( a => new AvailableDoorInfo()
                    {
                        Id = a.Id,
                        PartitionId = a.ParentPanel.Site.PartitionId,
                        Name = a.Name,
                        SiteName = a.ParentPanel.Site.Name,
                    } );

                response.Results = query.ToList();
            }

            return response;
        }
        
        /// <summary>
        /// Deletes by stamping DeletedOn and leaving the row in place. The uniqueness checks and
        /// the add-time limit and overlap tests all ignore rows whose DeletedOn has a value.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Delete a one time run timezone" )]
        [ServiceReturnType( typeof( GenericDeleteResponse ) )]
        public Object Delete(DeleteFloorOneTimeRunHolidayTimeZones request)
        {
            var adminSession = AdminSession;
            using (var db = new MainDatabaseContext(adminSession))
            {
                var record = db.FloorOneTimeRunTimeZones
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones })
                    .FirstOrDefault();
                if (record == null)
                {
                    return ReturnValidationError( Request, Response, request, new ValidationResult( "No One Time Run Time Zone Found", new string[] { "Id" } ) );
                }

                // A UTC timestamp is stored, matching the DateTime.UtcNow comparisons used when
                // adding zones.
                record.DeletedOn = DateTime.UtcNow;

                // The log call receives the same context before SaveChanges, so anything it adds
                // to db is written in the same save as the DeletedOn stamp.
                AdminLogFactory.OneTimeRunTimeZoneActivity( db, ActivityType.Delete, adminSession, record );
                db.SaveChanges();
                return new GenericDeleteResponse();
            }
        }

        /// <summary>
        /// Door counterpart of the floor delete, with the same soft-delete stamp, log and single
        /// save.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Delete a one time run timezone" )]
        [ServiceReturnType( typeof( GenericDeleteResponse ) )]
        public Object Delete(DeleteDoorOneTimeRunHolidayTimeZones request)
        {
            var adminSession = AdminSession;
            using (var db = new MainDatabaseContext(adminSession))
            {
                var record = db.DoorOneTimeRunTimeZones
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones })
                    .FirstOrDefault();
                if (record == null)
                {
                    return ReturnValidationError( Request, Response, request, new ValidationResult( "No One Time Run Time Zone Found", new string[] { "Id" } ) );
                }

                record.DeletedOn = DateTime.UtcNow;

                AdminLogFactory.OneTimeRunTimeZoneActivity( db, ActivityType.Delete, adminSession, record );
                db.SaveChanges();
                return new GenericDeleteResponse();
            }
        }

        /// <summary>
        /// Applies a partial update. request.Properties is bound onto the tracked record, and Name
        /// is checked for uniqueness during binding. A Modify log entry is then recorded, and the
        /// changes are saved only when Validate accepts the record.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Update a one time run timezone" )]
        [ServiceReturnType( typeof( GenericUpdateResponse ) )]
        public Object Put(UpdateFloorOneTimeRunHolidayTimeZones request)
        {
            var adminSession = AdminSession;
            using (var db = new MainDatabaseContext(adminSession))
            {
                var record = db.FloorOneTimeRunTimeZones
                    .Where( a => a.Id == request.Id )
                    .FilterSoftDeleted()
                    .FilterByPartitionAccess(adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones })
                    .FirstOrDefault();
                if (record == null)
                {
                    return ReturnValidationError( Request, Response, request, new ValidationResult( "No One Time Run Time Time Zone Found", new string[] { "Id" } ) );
                }

                // Perform action
                ModelBinder.Bind<FloorOneTimeRunTimeZone>(record, request.Properties, db, 
                    ModelBinderCustomCheck<FloorOneTimeRunTimeZone>.Create( a=>a.Name, ValidateUniqueName ));
                // FindChanges runs after ModelBinder.Bind has modified the record, so it sees the
                // bound values. Its result goes into the Modify log entry, which, like the edits,
                // is saved only if Validate passes.
                AdminLogFactory.OneTimeRunTimeZoneActivity(db, ActivityType.Modify, adminSession, record, FindChanges<FloorOneTimeRunTimeZone, int>( db, record.Id, a => a.Entity.Id ));

                // Validate is the gate for persisting anything. The count that SaveChanges returns
                // (entries written) is passed back to the caller as Changes.
                if (Validate( record ))
                {
                    // Save changes
                    var changes = db.SaveChanges();
                    return new GenericUpdateResponse() { Changes = changes, Id = request.Id };
                }

                // When validation fails the handler returns null, and the context is disposed with
                // the bound edits and the log entry still unsaved.
                return null;
            }
        }

        /// <summary>
        /// Door counterpart of the floor update: same binding, uniqueness check, logging and
        /// validation gate.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Update a one time run timezone" )]
        [ServiceReturnType( typeof( GenericUpdateResponse ) )]
        public Object Put(UpdateDoorOneTimeRunHolidayTimeZones request)
        {
            var adminSession = AdminSession;
            using (var db = new MainDatabaseContext(adminSession))
            {
                var record = db.DoorOneTimeRunTimeZones
                    .FilterSoftDeleted()
                    .Where( a => a.Id == request.Id )
                    .FilterByPartitionAccess(adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones })
                    .FirstOrDefault();
                if (record == null)
                {
                    return ReturnValidationError( Request, Response, request, new ValidationResult( "No One Time Run Time Time Zone Found", new string[] { "Id" } ) );
                }

                // Perform action
                ModelBinder.Bind<DoorOneTimeRunTimeZone>(record, request.Properties, db,
                    ModelBinderCustomCheck<DoorOneTimeRunTimeZone>.Create(a => a.Name, ValidateUniqueName) );
                AdminLogFactory.OneTimeRunTimeZoneActivity(db, ActivityType.Modify, adminSession, record, FindChanges<DoorOneTimeRunTimeZone, int>( db, record.Id, a => a.Entity.Id ));

                if (Validate( record ))
                {
                    // Save changes
                    var changes = db.SaveChanges();
                    return new GenericUpdateResponse() { Changes = changes, Id = request.Id };
                }

                return null;
            }
        }

        /// <summary>
        /// ModelBinder calls this for the Name property of a floor zone during Put. The new value
        /// is lowercased and compared with lowercased names in the same partition, excluding the
        /// record's own Id and soft-deleted rows. For example, an active "Lobby" in partition 3
        /// makes renaming another partition-3 zone to "LOBBY" fail. The same name passes in
        /// partition 4, and it also passes when the only "Lobby" is soft-deleted.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, FloorOneTimeRunTimeZone record, System.Reflection.PropertyInfo property, Object value)
        {
            // A value that is not a string, including null, skips the query and falls through to
            // Success.
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // See if an object already exists with this name
                if (
                    db.FloorOneTimeRunTimeZones
                        .Where( a => a.PartitionId == record.PartitionId && a.Id != record.Id && !a.DeletedOn.HasValue && a.Name.ToLower() == newName )
                        .Any() )
                {
                    // The error is keyed to the Name field so it can be shown against that input.
                    return new ValidationResult( "The Name specified is already in use", new string[] { "Name" } );
                }
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Door overload, chosen by overload resolution when
        /// ModelBinderCustomCheck&lt;DoorOneTimeRunTimeZone&gt;.Create is given ValidateUniqueName.
        /// It applies the same partition, self-exclusion and soft-delete rules against
        /// DoorOneTimeRunTimeZones.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, DoorOneTimeRunTimeZone record, System.Reflection.PropertyInfo property, Object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // See if an object already exists with this name
                if (
                    db.DoorOneTimeRunTimeZones
                        .Where( a => a.PartitionId == record.PartitionId && a.Id != record.Id && !a.DeletedOn.HasValue && a.Name.ToLower() == newName )
                        .Any() )
                {
                    return new ValidationResult( "The Name specified is already in use", new string[] { "Name" } );
                }
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Creates one DoorOneTimeRunTimeZone per entry in request.Doors. Name, Description,
        /// StartTime and StopTime are shared from the request, while Mode is taken per door. Every
        /// entry is checked and added in one loop, and a single SaveChanges follows the loop, so a
        /// failure on any door returns before saving and no zones are created.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Add a one time run timezone" )]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddDoorOTRTimeZone request)
        {
            var adminSession = AdminSession;
            using (var db = new MainDatabaseContext(adminSession, -1))
            {
                // A null or empty Doors list is rejected up front with a message that is not tied
                // to any field.
                if ( request.Doors == null || request.Doors.Count == 0 )
                {
                    return ReturnValidationError( Request, Response, request, new ValidationResult( "No Doors Specified") );
                }

                foreach ( var doorEntry in request.Doors )
                {
                    // The door is found only through the admin's customer-bound,
                    // partition-filtered sites and their DoorPanel panels, so an Id outside that
                    // scope fails the same way as an unknown Id.
                    var doorQry = db.Sites
                        .FilterSoftDeleted()
                        .BindCustomer( adminSession.CustomerId )
                        .FilterByPartitionAccess( adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones } )
                        .SelectMany( b => b.Panels )
                        .FilterSoftDeleted()
                        .OfType<DoorPanel>()
                        .SelectMany( a => a.Doors )
                        .OfType<Door>()
                        .FilterSoftDeleted()
                        .Distinct()
                        .Where( a => a.Id == doorEntry.Id );

                    // Loads the door and its site's PartitionId in one query; the new record takes
                    // that partition rather than any value from the request.
                    var door = doorQry
                        .Select( c => new
                        {
                            door = c,
                            partitionId = c.ParentPanel.Site.PartitionId
                        } )
                        .FirstOrDefault();

                    // The first invalid door ends the whole request, discarding records already
                    // added for earlier doors in the loop.
                    if ( door == null )
                    { return ReturnValidationError( Request, Response, request, new ValidationResult( "Invalid Door Specified" ) ); }

                    var doorRec = door.door;
                    // The limit counts only zones that are not deleted and whose StopTime is at or
                    // after now, so expired zones do not count. A door that already has
                    // MAX_PER_DOOR such zones is refused.
                    if ( doorRec.OTRTimeZones
                        .Where( a => a.StopTime >= DateTime.UtcNow && !a.DeletedOn.HasValue )
                        .Count() >= DoorOneTimeRunTimeZone.MAX_PER_DOOR )
                    { return ReturnValidationError( Request, Response, request, new ValidationResult( string.Format( "Maximum Number of One Time Run Time Zones Per Door is {0}", DoorOneTimeRunTimeZone.MAX_PER_DOOR ) ) ); }
                    // Overlap uses inclusive bounds. An existing 10:00–12:00 zone and a new
                    // 12:00–13:00 zone give 10:00 <= 13:00 and 12:00 <= 12:00, so touching ends
                    // count as overlapping. Unlike the limit, this test also considers expired
                    // zones that are not deleted.
                    if ( doorRec.OTRTimeZones
                        .Where( a => a.StartTime <= request.StopTime && request.StartTime <= a.StopTime && !a.DeletedOn.HasValue )
                        .Count() > 0 )
                    { return ReturnValidationError( Request, Response, request, new ValidationResult( string.Format( "One Time Run Time Zone overlaps with another Time Zone on Door {0}", doorRec.Name ) ) ); }

                    // Each door gets its own record, with its TimeSpanState taken from that door
                    // entry's Mode.
                    var record = new DoorOneTimeRunTimeZone()
                    {
                        Description = request.Description,
                        Door = doorRec,
                        Name = request.Name,
                        StartTime = request.StartTime,
                        StopTime = request.StopTime,
                        TimeSpanState = doorEntry.Mode,
                        PartitionId = door.partitionId,
                    };
                    // Add only tracks the record; nothing reaches the database until the
                    // SaveChanges after the loop.
                    db.DoorOneTimeRunTimeZones.Add( record );
                    // Logged with the same context before saving, so each Add log entry is written
                    // in the single save together with its record.
                    AdminLogFactory.OneTimeRunTimeZoneActivity( db, ActivityType.Add, adminSession, record );
                }

                // The single save for all doors; it is reached only after every entry has passed
                // its checks.
                db.SaveChanges();
                return new GenericAddResponse();
            }
        }
        
        /// <summary>
        /// Floor counterpart of the door add. It finds each floor through ElevatorPanel elevators,
        /// applies MAX_PER_FLOOR, and keeps the same all-or-nothing save.
        /// </summary>
        [ProtectorNet.WebServices.RequiresAccessToAnyPartition( Permissions.Manage_OneTimeRun_TimeZones )]
        [ServiceMethodDescription( "Add a one time run timezone" )]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddFloorOTRTimeZone request)
        {
            var adminSession = AdminSession;
            using (var db = new MainDatabaseContext(adminSession, -1))
            {
                // A null or empty Floors list is rejected before any query runs.
                if ( request.Floors == null || request.Floors.Count == 0 )
                {
                    return ReturnValidationError( Request, Response, request, new ValidationResult( "No Floors Specified") );
                }

                foreach ( var floorEntry in request.Floors )
                {
                    // Uses the same site, panel, elevator and floor path as the available-floors
                    // list, so only floors that list could offer are accepted.
                    var floorQry = db.Sites
                        .FilterSoftDeleted()
                        .BindCustomer( adminSession.CustomerId )
                        .FilterByPartitionAccess( adminSession, new Permissions[] { Permissions.Manage_OneTimeRun_TimeZones } )
                        .SelectMany( b => b.Panels )
                        .FilterSoftDeleted()
                        .OfType<ElevatorPanel>()
                        .SelectMany( a => a.Elevators )
                        .FilterSoftDeleted()
                        .SelectMany( a => a.Floors )
                        .FilterSoftDeleted()
                        .Distinct()
                        .Where( a => a.Id == floorEntry.Id );
                    // The partition comes from the site reached through the floor's parent and
                    // that parent's panel.
                    var floor = floorQry
                        .Select( c => new
                        {
                            floor = c,
                            partitionId = c.Parent.ParentPanel.Site.PartitionId
                        } )
                        .FirstOrDefault();
                    if ( floor == null )
                    { return ReturnValidationError( Request, Response, request, new ValidationResult( "Invalid Floor Specified" ) ); }

                    var floorRec = floor.floor;

                    // Same active-zone limit as for doors: zones that are not deleted and have
                    // StopTime at or after now count toward MAX_PER_FLOOR.
                    if ( floorRec.OTRTimeZones
                        .Where( a => a.StopTime >= DateTime.UtcNow && !a.DeletedOn.HasValue )
                        .Count() >= FloorOneTimeRunTimeZone.MAX_PER_FLOOR )
                    { return ReturnValidationError( Request, Response, request, new ValidationResult( string.Format( "Maximum Number of One Time Run Time Zones Per Floor is {0}", FloorOneTimeRunTimeZone.MAX_PER_FLOOR ) ) ); }
                    // Same inclusive overlap test as for doors, so a zone ending exactly when the
                    // new one starts is rejected.
                    if ( floorRec.OTRTimeZones
                        .Where( a => a.StartTime <= request.StopTime && request.StartTime <= a.StopTime && !a.DeletedOn.HasValue )
                        .Count() > 0 )
                    { return ReturnValidationError( Request, Response, request, new ValidationResult( string.Format( "One Time Run Time Zone overlaps with another Time Zone on Floor {0}", floorRec.Name ) ) ); }

                    var record = new FloorOneTimeRunTimeZone()
                    {
                        Description = request.Description,
                        Floor = floorRec,
                        Name = request.Name,
                        StartTime = request.StartTime,
                        StopTime = request.StopTime,
                        TimeSpanState = floorEntry.Mode,
                        PartitionId = floor.partitionId,
                    };
                    // Tracked only; it is saved by the single SaveChanges after the loop.
                    db.FloorOneTimeRunTimeZones.Add( record );
                    AdminLogFactory.OneTimeRunTimeZoneActivity( db, ActivityType.Add, adminSession, record );
                }

                // Reached only when every floor entry has passed its checks, so all floor records
                // and their log entries are saved together.
                db.SaveChanges();
                return new GenericAddResponse();
            }
        }
    }
}
