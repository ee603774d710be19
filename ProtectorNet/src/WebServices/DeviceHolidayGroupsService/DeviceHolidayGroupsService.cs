/*
 * Implements add, query, find, update and delete for holiday device groups, opening one
 * MainDatabaseContext per request bound to the admin session. Find, update and delete first fetch
 * the group by Id within partitions where the session holds Manage_Device_Holiday_Groups, skipping
 * soft-deleted rows, so an inaccessible group looks missing. Deletes are soft and are refused
 * while a live panel's relay uses the group. Changes are logged through AdminLogFactory on the
 * same context before SaveChanges.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System.Data.Entity;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    [ServiceDescription("Device Holiday Group Service", "Manage Device holiday groups")]
    [Authenticate]
    public class DeviceHolidayGroupsService : HCServiceBase
    {
        /// <summary>
        /// Per-partition cap on live groups, checked in Post with &gt;=. A partition holding 7
        /// accepts one more; a partition holding 8 rejects the request.
        /// </summary>
        private const uint MaxDeviceHolidayGroupsPerPartition = 8;

        [ServiceMethodDescription("Query Device holiday groups")]
        [ServiceReturnType(typeof(GenericPagedResponse<HolidayIOGroup>))]
        public object Get(QueryDeviceHolidayGroups request)
        {
            IAdminSession session = this.AdminSession;
            // With no permission in the route, Manage_Device_Holiday_Groups is required.
            var requiredPermissions = request.Permission ?? Permissions.Manage_Device_Holiday_Groups;

            using (var db = new MainDatabaseContext(session))
            {
                // Partition access uses the resolved permission, so the ByPerm route changes which
                // groups are visible. Soft-deleted groups are dropped before the caller's optional
                // filter applies.
                var query = db.HolidayDeviceGroups
                            .FilterByPartitionAccess(session, requiredPermissions)
                            .FilterSoftDeleted()
                            .OptionalFilter(request.Filter);

                // Paging is delegated to DefaultPagedResponse, with ascending Name as the default
                // order.
                return this.DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Device_Holiday_Groups)]
        [ServiceMethodDescription("Find a Device holiday group")]
        [ServiceReturnType(typeof(GenericFindResponse<HolidayIOGroup>))]
        public object Get(FindDeviceHolidayGroups request)
        {
            IAdminSession session = this.AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Id match, partition access and the soft-delete filter form one query, so
                // FirstOrDefault returns null for any of the three failures.
                var group = db.HolidayDeviceGroups
                            .Where(a => a.Id == request.Id)
                            .FilterByPartitionAccess(session, Permissions.Manage_Device_Holiday_Groups)
                            .FilterSoftDeleted()
                            .FirstOrDefault();

                if (group == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Device Holiday Group Found", new[] { "Id" }));
                }

                return new GenericFindResponse<HolidayIOGroup>(group);
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Device_Holiday_Groups)]
        [ServiceMethodDescription("Delete a Device holiday group")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteDeviceHolidayGroups request)
        {
            IAdminSession session = this.AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var group = db.HolidayDeviceGroups
                            .Where(a => a.Id == request.Id)
                            .FilterByPartitionAccess(session, Permissions.Manage_Device_Holiday_Groups)
                            .FilterSoftDeleted()
                            .FirstOrDefault();

                if (group == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Device Holiday Group Found", new[] { "Id" }));
                }

                // A group is in use when any of the customer's relay configuration items points at
                // it and that item's parent panel is not deleted. Relays on deleted panels do not
                // block deletion.
                if (db.IORelayConfigurationItems
                      .BindCustomer(session.CustomerId)
                      .Where(a => a.HolidayGroupId == group.Id && a.ParentPanel.DeletedOn == null)
                      .Any())
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Cannot delete a Device Holiday Group that is in use", new[] { "Id" }));
                }

                // The row stays in the table and is only marked deleted, which is why the lookups
                // here filter on deletion.
                group.DoSoftDelete();
                // Logging runs on the same context before SaveChanges, so anything the log call
                // adds to db is committed together with the delete.
                AdminLogFactory.HolidayDeviceGroupActivity(db, ActivityType.Delete, session, group, null);
                db.SaveChanges();

                return new GenericDeleteResponse();
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Device_Holiday_Groups)]
        [ServiceMethodDescription("Update a Device holiday group")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateDeviceHolidayGroups request)
        {
            IAdminSession session = this.AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var group = db.HolidayDeviceGroups
                            .Where(a => a.Id == request.Id)
                            .FilterByPartitionAccess(session, Permissions.Manage_Device_Holiday_Groups)
                            .FilterSoftDeleted()
                            .FirstOrDefault();

                if (group == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Device Holiday Group Found", new[] { "Id" }));
                }

                // Applies the client's property bindings to the tracked entity and registers
                // ValidateUniqueName as the custom check for the Name property.
                ProtectorNet.Db.ModelBinder.ModelBinder.Bind(group, request.Properties, db,
                    ModelBinderCustomCheck<HolidayIOGroup>.Create(a => a.Name, ValidateUniqueName));

                // Runs after Bind and before SaveChanges, while the edits are still pending on the
                // context.
                AdminLogFactory.HolidayDeviceGroupActivity(db, ActivityType.Modify, session, group,
                    this.FindChanges<HolidayIOGroup, int>(db, group.Id, a => a.Entity.Id));

                // Only a group that passes Validate is saved. The response carries the count
                // SaveChanges returns and echoes the request Id.
                if (this.Validate(group))
                {
                    int changes = db.SaveChanges();
                    return new GenericUpdateResponse { Changes = changes, Id = request.Id };
                }

                // When validation fails, nothing is saved and the method returns null.
                return null;
            }
        }

        /// <summary>
        /// Custom Name check used during update. A null or non-string value passes. Otherwise the
        /// name must not equal, ignoring case, that of any other live group in the record's
        /// partition.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, HolidayIOGroup record, PropertyInfo property, object value)
        {
            string newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // The record's own Id is excluded, so renaming a group from Lobby to LOBBY
                // succeeds, while taking a name held by another live group in that partition
                // fails.
                if (db.HolidayDeviceGroups.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).Any())
                {
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }

            return ValidationResult.Success;
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Device_Holiday_Groups)]
        [ServiceMethodDescription("Add a Device holiday group")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddDeviceHolidayGroup request)
        {
            IAdminSession session = this.AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Post proceeds only when ValidatePartitionSelection accepts the chosen partitions
                // for Manage_Device_Holiday_Groups; otherwise it returns null.
                if (ValidatePartitionSelection(db, request, session, request.PartitionIds, Permissions.Manage_Device_Holiday_Groups))
                {
                    // Each partition is checked and gets its own group. An error in any iteration
                    // returns before SaveChanges, so groups added for earlier partitions are never
                    // written.
                    foreach (int partId in request.PartitionIds)
                    {
                        // The name clash check is case-insensitive and covers live groups of this
                        // partition only, so the same name may exist in other partitions.
                        if (db.HolidayDeviceGroups.Where(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).Any())
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("A Holiday Device Group with this name already exists. Name must be unique", new[] { "Name" }));
                        }

                        if (db.HolidayDeviceGroups.Where(a => a.PartitionId == partId && a.DeletedOn == null).Count() >= MaxDeviceHolidayGroupsPerPartition)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("A maximum of {0} Device holiday groups is allowed per partition", MaxDeviceHolidayGroupsPerPartition)));
                        }

                        var group = new HolidayIOGroup(request.Name, request.Description) { PartitionId = partId };
                        db.HolidayDeviceGroups.Add(group);
                        AdminLogFactory.HolidayDeviceGroupActivity(db, ActivityType.Add, session, group, null);
                    }

                    // A single SaveChanges commits every group added in the loop.
                    db.SaveChanges();
                    return new GenericAddResponse();
                }

                return null;
            }
        }
    }
}
