/*
 * Serves REST operations that query, find, add, update and soft-delete floor holiday groups for an
 * authenticated admin session. Each handler opens its own MainDatabaseContext for the session.
 * Single-record handlers look the group up by Id through the same partition-access and soft-delete
 * filters, so a missing, hidden or deleted group gives the same not-found error. Delete, update
 * and add write their admin log entry through that context before one SaveChanges call, so the log
 * and the data change are saved together.
 */
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Resources;
using ServiceStack.ServiceInterface;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;

namespace ProtectorNet.WebServices.FloorHolidayGroupsService
{
    [ServiceDescription("Floor Holiday Group Service", "Manage floor holiday groups")]
    [Authenticate]
    public class FloorHolidayGroupsService : HCServiceBase
    {
        [ServiceMethodDescription("Query floor holiday groups")]
        [ServiceReturnType(typeof(GenericPagedResponse<HolidayFloorGroup>))]
        public object Get(QueryFloorHolidayGroups request)
        {
            var session = AdminSession;

            // When the request carries no permission, visibility is judged by the manage
            // permission; the ByPrivilege route lets a client ask for a different one.
            var permission = request.Permission ?? Permissions.Manage_Floor_Holiday_Groups;

            using (var db = new MainDatabaseContext(session))
            {
                // Partition filtering comes before the soft-delete filter and the client's
                // optional filter, so a client filter can only narrow the groups the session may
                // already see.
                var query = db.HolidayFloorGroups
                    .FilterByPartitionAccess(session, permission)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);

                // Name ascending is handed over as the default ordering for the page.
                return DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_Holiday_Groups)]
        [ServiceMethodDescription("Find a floor holiday group")]
        [ServiceReturnType(typeof(GenericFindResponse<HolidayFloorGroup>))]
        public object Get(FindFloorHolidayGroups request)
        {
            var session = AdminSession;
            
            using (var db = new MainDatabaseContext(session))
            {
                var result = db.HolidayFloorGroups
                    .Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Floor_Holiday_Groups)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Holiday Group Found", new[] { "Id" }));
                }

                return new GenericFindResponse<HolidayFloorGroup>(result);
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_Holiday_Groups)]
        [ServiceMethodDescription("Delete a floor holiday group")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteFloorHolidayGroups request)
        {
            var session = AdminSession;
            
            using (var db = new MainDatabaseContext(session))
            {
                var result = db.HolidayFloorGroups
                    .Where(a=>a.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Floor_Holiday_Groups)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Holiday Group Found", new[] { "Id" }));
                }

                // Is this in use?
                if (db.Floors.BindCustomer(session.CustomerId).FilterSoftDeleted().Any(a => a.HolidayTimeZoneGroupId == result.Id))
                {
                    // Any live floor of the session's customer that points at this group through
                    // HolidayTimeZoneGroupId blocks the delete, so no floor is left referring to a
                    // deleted group.
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Cannot delete a Floor Holiday Group that is in use", new[] { "Id" }));
                }

                // The row is kept and only marked deleted; every lookup in this service leaves it
                // out afterwards through FilterSoftDeleted.
                result.DoSoftDelete();

                // log the delete
                AdminLogFactory.HolidayFloorGroupActivity(db, ActivityType.Delete, session, result);

                // save
                db.SaveChanges();

                return new GenericDeleteResponse();
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_Holiday_Groups)]
        [ServiceMethodDescription("Update a floor holiday group")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateFloorHolidayGroups request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var @record = db.HolidayFloorGroups.Where(a => a.Id == request.Id)
                            .FilterByPartitionAccess(session, Permissions.Manage_Floor_Holiday_Groups)
                            .FilterSoftDeleted()
                            .FirstOrDefault();
                if (@record == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Holiday Group Found", new[] { "Id" }));
                }

                // Bind applies request.Properties to the tracked entity and sends Name through
                // ValidateUniqueName as a custom check. The log call that follows runs before
                // SaveChanges, while the bound edits are still pending in the context.
                ModelBinder.Bind(@record, request.Properties, db, ModelBinderCustomCheck<HolidayFloorGroup>.Create(a => a.Name, ValidateUniqueName));

                // log it
                AdminLogFactory.HolidayFloorGroupActivity(db, ActivityType.Modify, session, @record, FindChanges<HolidayFloorGroup, int>(db, @record.Id, a => a.Entity.Id));

                // On failed validation nothing is saved: the context is disposed with the bound
                // edits and the log entry still pending, and null is returned.
                if (Validate(@record))
                {
                    // save
                    var changes = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Names are unique per partition, case-insensitively, among groups not deleted; the check
        /// compares against every other live group in the partition.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, HolidayFloorGroup @record, System.Reflection.PropertyInfo property, object value)
        {
            // A null or non-string value skips the check and passes.
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // The record's own Id is excluded, so saving an unchanged name passes. Renaming to
                // "Lobby" fails if another live group in the same partition is named "LOBBY".
                if (db.HolidayFloorGroups.Any(a => a.Id != @record.Id && a.PartitionId == @record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName))
                {
                    // cannot rename because it already exists
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }

            return ValidationResult.Success;
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Floor_Holiday_Groups)]
        [ServiceMethodDescription("Add a floor holiday group")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddFloorHolidayGroup request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // does the user have permission to add to one of these partitions as specified?
                if (ValidatePartitionSelection(db, request, session, request.PartitionIds, Permissions.Manage_Floor_Holiday_Groups))
                {
                    // Each listed partition gets its own group. Any early return comes before
                    // SaveChanges, so nothing from the request is stored unless every partition
                    // passes.
                    foreach (var partId in request.PartitionIds)
                    {
                        // Same case-insensitive comparison as on update, against live groups of
                        // this partition only.
                        if (db.HolidayFloorGroups.Any(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                        {
                            // name's already in use
                            return ReturnValidationError(Request, Response, request, new ValidationResult("A Holiday Floor Group with this name already exists. Name must be unique", new[] { "Name" }));
                        }

                        // check the count against the max limit
                        if (db.HolidayFloorGroups.Where(a => a.PartitionId == partId && a.DeletedOn == null).Count() >= 8)
                        {
                            // The limit is 8 live groups per partition. With 7 present the count
                            // check passes and an eighth is added; with 8 present the request is
                            // rejected.
                            return ReturnValidationError(Request, Response, request, new ValidationResult(String.Format("A maximum of {0} floor holiday groups is allowed per partition", 8)));
                        }

                        // Description may be null, since the request marks only Name and
                        // PartitionIds as required.
                        var newGroup = new HolidayFloorGroup(request.Name, request.Description)
                        {
                            PartitionId = partId
                        };

                        // add it
                        db.HolidayFloorGroups.Add(newGroup);

                        // log it
                        AdminLogFactory.HolidayFloorGroupActivity(db, ActivityType.Add, session, newGroup);
                    }

                    // save
                    db.SaveChanges();

                    return new GenericAddResponse();
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
