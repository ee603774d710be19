/*
 * Manages holiday door groups through query, find, add, update and delete endpoints. Every lookup
 * chains FilterByPartitionAccess for the session and a permission, then FilterSoftDeleted, so a
 * group in a partition the caller cannot manage behaves exactly like a missing or deleted one.
 * Writes pass the same context to AdminLogFactory before calling SaveChanges. Deletion is soft and
 * is refused while a non-deleted door of the session's customer still points at the group. Names
 * must be unique, ignoring case, among non-deleted groups of one partition; Post checks this per
 * partition and Put checks it through ValidateUniqueName.
 */
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.WebServices.DoorHolidayGroupsService
{
    [ServiceDescription("Door Holiday Group Service", "Manage door holiday groups")]
    [Authenticate]
    public class DoorHolidayGroupsService : HCServiceBase
    {
        [ServiceReturnType(typeof(GenericPagedResponse<HolidayDoorGroup>))]
        [ServiceMethodDescription("Query door holiday groups")]
        public object Get(QueryDoorHolidayGroups request)
        {
            var session = AdminSession;
            // Callers may pick which permission gates the listing. With none given,
            // Manage_Door_Holiday_Groups is required, as on the other endpoints.
            var permission = request.Permission == null ? Permissions.Manage_Door_Holiday_Groups : (Permissions)request.Permission;
            using (var db = new MainDatabaseContext(session))
            {
                // The request's own filter narrows the rows only after partition access and
                // soft-delete filtering, so it cannot widen what the caller may see.
                var q = db.HolidayDoorGroups
                    .FilterByPartitionAccess(session, permission)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);
                // Name ascending is the ordering handed to DefaultPagedResponse together with the
                // request.
                return DefaultPagedResponse(q, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Holiday_Groups)]
        [ServiceReturnType(typeof(GenericFindResponse<HolidayDoorGroup>))]
        [ServiceMethodDescription("Find a door holiday group")]
        public object Get(FindDoorHolidayGroups request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Because the Id match comes before the access filter, a group that exists in
                // another partition returns the same "not found" error as a missing Id.
                var result = db.HolidayDoorGroups
                    .Where(a=>a.Id==request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Door_Holiday_Groups)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Door Holiday Group Found", new[]
													{
														"Id"
													}));
                }
                return new GenericFindResponse<HolidayDoorGroup>(result);
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Holiday_Groups)]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [ServiceMethodDescription("Delete a door holiday group")]
        public object Delete(DeleteDoorHolidayGroups request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var result = db
                    .HolidayDoorGroups.Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Door_Holiday_Groups)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Door Holiday Group Found", new[]
													{
														"Id"
													}));
                }

                // The in-use check covers every non-deleted door of the customer, whatever its
                // partition, so a door the caller cannot manage can still block the delete.
                var inUse = db.Doors
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Any(a => a.HolidayTimeZoneGroupId == result.Id);
                if (inUse)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Cannot delete a Door Holiday Group that is in use", new[]
													{
														"Id"
													}));
                }

                // The row stays in the table. FilterSoftDeleted hides it afterwards, and the name
                // checks in this service skip rows with a DeletedOn value.
                result.DoSoftDelete();
                AdminLogFactory.HolidayDoorGroupActivity(db, ActivityType.Delete, session, result);
                db.SaveChanges();
                return new GenericDeleteResponse();
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Holiday_Groups)]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [ServiceMethodDescription("Update a door holiday group")]
        public object Put(UpdateDoorHolidayGroups request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var result = db
                    .HolidayDoorGroups.Where(a => a.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Door_Holiday_Groups)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Door Holiday Group Found", new[]
													{
														"Id"
													}));
                }

                // Bind applies the submitted property values to the tracked entity and attaches
                // ValidateUniqueName as an extra check on Name.
                result.Bind(request.Properties, db, ModelBinderCustomCheck<HolidayDoorGroup>.Create(a => a.Name, ValidateUniqueName));

                // FindChanges runs after Bind has altered the tracked entity and before saving, so
                // the log entry is built from the pending edits.
                AdminLogFactory.HolidayDoorGroupActivity(db, ActivityType.Modify, session, result, FindChanges<HolidayDoorGroup, int>(db, result.Id, a => a.Entity.Id));
                // When validation fails nothing is saved: null is returned and disposing the
                // context discards both the bound values and the log entry.
                if (Validate(result))
                {
                    // EF's SaveChanges returns the number of state entries written, and that
                    // number is what Changes reports.
                    var changes = db.SaveChanges();

                    return new GenericUpdateResponse()
                    {
                        Changes = changes,
                        Id = request.Id
                    };
                }
                return null;
            }
        }

        /// <summary>
        /// The match ignores case: renaming to "Main" collides with an existing "MAIN" in the same
        /// partition. The group's own row is excluded, so re-submitting the name it already has
        /// passes.
        /// </summary>
        ValidationResult ValidateUniqueName(MainDatabaseContext db, HolidayDoorGroup record, PropertyInfo property, Object value)
        {
            // A value that is null or not a string skips the check and passes.
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // The check uses the partition of the stored group, so a rename is compared only
                // with groups of that same partition.
                var alreadyExists = db.HolidayDoorGroups.Any(a=>a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName);
                if (alreadyExists)
                {
                    return new ValidationResult("The Name specified is already in use",
                     new[]
                                        {
                                          "Name"
                                        });
                }
            }
            return ValidationResult.Success;
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Door_Holiday_Groups)]
        [ServiceReturnType(typeof(GenericAddResponse))]
        [ServiceMethodDescription("Add a door holiday group")]
        public object Post(AddDoorHolidayGroup request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // When the partition selection fails, the method returns null without adding
                // anything.
                if (ValidatePartitionSelection(db, request, session, request.PartitionIds, Permissions.Manage_Door_Holiday_Groups))
                {
                    // One group is created per partition id, each with the same name and
                    // description.
                    foreach (var partId in request.PartitionIds)
                    {
                        var alreadyExists = db.HolidayDoorGroups.Any(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower());
                        if (alreadyExists)
                        {
                            // Returning here skips SaveChanges, so groups added in earlier
                            // iterations are discarded. For example, with PartitionIds [1, 2] and
                            // the name already used in partition 2, the group added for partition
                            // 1 is never stored.
                            return ReturnValidationError(Request, Response, request, new ValidationResult("A Holiday User Group with this name already exists. Name must be unique",
                             new[]
                                        {
                                          "Name"
                                        }));
                        }
                        var model = new HolidayDoorGroup(request.Name, request.Description)
                        {
                            PartitionId = partId
                        };
                        db.HolidayDoorGroups.Add(model);
                        AdminLogFactory.HolidayDoorGroupActivity(db, ActivityType.Add, session, model);
                    }

                    // A single save writes every new group and its log entry together.
                    db.SaveChanges();
                    return new GenericAddResponse();
                }
                return null;
            }
        }
    }

    [Route("/api/DoorHolidayGroups/{Id}", "GET")]
    public class FindDoorHolidayGroups : GenericFindRequest
    {

    }

    /// <summary>
    /// Standard pagination fields
    /// </summary>
    [Route("/api/DoorHolidayGroups", "GET")]
    [Route("/api/DoorHolidayGroups/ByPrivilege/{Permission}", "GET")]
    public class QueryDoorHolidayGroups : PermissionBasedGenericPagedRequest<HolidayDoorGroup>
    {
        /// <summary>
        /// The ByPrivilege route fills Permission from the path, and Get then uses it in place of
        /// Manage_Door_Holiday_Groups when gating the listing.
        /// </summary>
        public QueryDoorHolidayGroups() : base(Permissions.Manage_Door_Holiday_Groups)
        {

        }
    }

    /// <summary>
    /// The route without {Id} leaves Id to be supplied outside the path.
    /// </summary>
    [Route("/api/DoorHolidayGroups", "DELETE")]
    [Route("/api/DoorHolidayGroups/{Id}", "DELETE")]
    public class DeleteDoorHolidayGroups : GenericDeleteRequest
    {
    }

    [Route("/api/DoorHolidayGroups/{Id}", "PUT")]
    public class UpdateDoorHolidayGroups : GenericUpdateRequest
    {
    }

    [Route("/api/DoorHolidayGroups", "POST")]
    public class AddDoorHolidayGroup
    {
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("DoorHolidayGroup_Name_Description")]
        [PlaceHolder("DoorHolidayGroup_Name_PlaceHolder")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(ModelFieldDescriptions), Name = "DoorHolidayGroup_Name_Label")]
		[System.ComponentModel.Description("Unique name of door holiday group")]
        public string Name { get; set; }

        [StringLength(255)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("DoorHolidayGroup_Description_Description")]
        [PlaceHolder("DoorHolidayGroup_Description_PlaceHolder")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(ModelFieldDescriptions), Name = "DoorHolidayGroup_Description_Label")]
        [System.ComponentModel.Description("Optional description of door holiday group")]
        public string Description { get; set; }

        /// <summary>
        /// Each listed partition must pass ValidatePartitionSelection in Post, and each one
        /// receives its own copy of the group.
        /// </summary>
        [Required]
        [System.ComponentModel.Description("Associated Partition Ids")]
        public int[] PartitionIds { get; set; }
    }

}
