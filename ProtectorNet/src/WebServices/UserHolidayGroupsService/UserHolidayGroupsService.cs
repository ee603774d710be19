/*
 * Exposes list, find, update, delete and add operations for holiday user groups. Each handler
 * opens a MainDatabaseContext for the admin session. Reads and edits only see rows in partitions
 * where the session holds the Manage_User_Holiday_Groups permission, or the permission given in
 * the query route, and they skip soft-deleted rows. Delete refuses groups still referenced by a
 * live access privilege group. Add never inserts; it reclaims a soft-deleted row in each chosen
 * partition. Every change is logged through AdminLogFactory on the same context before a single
 * SaveChanges.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.UserHolidayGroupsService
{
    [Route("/api/UserHolidayGroups/{Id}", "GET")]
    public class FindUserHolidayGroups : GenericFindRequest
    {

    }

    [Route("/api/UserHolidayGroups", "GET")]
    [Route("/api/UserHolidayGroups/ByPrivilege/{Permission}", "GET")]
    public class QueryUserHolidayGroups : PermissionBasedGenericPagedRequest<HolidayUserGroup>
    {
        /// <summary>
        /// Passes the default permission to the base request; the ByPrivilege route can supply a
        /// different one.
        /// </summary>
        public QueryUserHolidayGroups()
            : base(Permissions.Manage_User_Holiday_Groups)
        {
        }
    }

    [Route("/api/UserHolidayGroups", "DELETE")]
    [Route("/api/UserHolidayGroups/{Id}", "DELETE")]
    public class DeleteUserHolidayGroups : GenericDeleteRequest
    {
    }

    [Route("/api/UserHolidayGroups/{Id}", "PUT")]
    public class UpdateUserHolidayGroups : GenericUpdateRequest
    {

    }

    [Route("/api/UserHolidayGroups", "POST")]
    public class AddUserHolidayGroup
    {
        /// <summary>
        /// Name must be 2 to 60 characters long and free of every character in the list.
        /// </summary>
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("UserHolidayGroup_Name_Description")]
        [PlaceHolder("UserHolidayGroup_Name_PlaceHolder")]
        [Display(Name = "UserHolidayGroup_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Name { get; set; }

        [StringLength(255)]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription("UserHolidayGroup_Description_Description")]
        [PlaceHolder("UserHolidayGroup_Description_PlaceHolder")]
        [Display(Name = "UserHolidayGroup_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Description { get; set; }

        /// <summary>
        /// One group is set up per listed partition, all with the same name and description.
        /// </summary>
        [Required]
        [Description("Associated Partition Ids")]
        public int[] PartitionIds { get; set; }
    }

    [ServiceDescription("User Holiday Group Service", "Manage user holiday groups")]
    [AuthenticateAttribute]
    public class UserHolidayGroupsService : HCServiceBase
    {
        [ServiceMethodDescription("Query user holiday groups")]
        [ServiceReturnType(typeof(GenericPagedResponse<HolidayUserGroup>))]
        public object Get(QueryUserHolidayGroups request)
        {
            var session = AdminSession;
            // A permission from the ByPrivilege route replaces the default when choosing which
            // partitions are visible.
            var perm = request.Permission ?? Permissions.Manage_User_Holiday_Groups;

            using (var db = new MainDatabaseContext(session))
            {
                var results = db.HolidayUserGroups
                    .FilterByPartitionAccess(session, new[] { perm })
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);
                // Name ascending is passed as the default ordering for paging.
                return DefaultPagedResponse(results, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_User_Holiday_Groups)]
        [ServiceMethodDescription("Find a user holiday group")]
        [ServiceReturnType(typeof(GenericFindResponse<HolidayUserGroup>))]
        public object Get(FindUserHolidayGroups request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // A group in a partition the session cannot manage yields the same "not found"
                // error as a missing Id.
                var result = db.HolidayUserGroups.Where(a => a.Id == request.Id).FilterByPartitionAccess(session, new[] { Permissions.Manage_User_Holiday_Groups }).FilterSoftDeleted().FirstOrDefault();
                if (result == null) return ReturnValidationError(Request, Response, request, new ValidationResult("No User Holiday Group Found", new[] { "Id" }));

                return new GenericFindResponse<HolidayUserGroup>(result);
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_User_Holiday_Groups)]
        [ServiceMethodDescription("Delete a user holiday group")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteUserHolidayGroups request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var result = db.HolidayUserGroups.Where(a => a.Id == request.Id).FilterByPartitionAccess(session, new[] { Permissions.Manage_User_Holiday_Groups }).FilterSoftDeleted().FirstOrDefault();
                if (result == null) return ReturnValidationError(Request, Response, request, new ValidationResult("No User Holiday Group Found", new[] { "Id" }));
                
                // Check for Privilege Groups Using This Holiday Group
                if (db.AccessPrivilegeGroups.Any(apg => apg.DeletedOn == null && apg.HolidayTimeZoneGroupId == result.Id))
                   return ReturnValidationError(Request, Response, request, new ValidationResult("Cannot delete a User Holiday Group that is in use", new[] { "Id" }));
 
                // The row stays in the table, and Post looks for rows whose DeletedOn is set to
                // reuse.
                result.DoSoftDelete();

                AdminLogFactory.HolidayUserGroupActivity(db, ActivityType.Delete, session, result);
                // One SaveChanges commits both the deletion and its log entry.
                db.SaveChanges();

                return new GenericDeleteResponse();
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_User_Holiday_Groups)]
        [ServiceMethodDescription("Update a user holiday group")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateUserHolidayGroups request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var result = db.HolidayUserGroups.Where(a => a.Id == request.Id).FilterByPartitionAccess(session, new[] { Permissions.Manage_User_Holiday_Groups }).FilterSoftDeleted().FirstOrDefault();
                if (result == null) return ReturnValidationError(Request, Response, request, new ValidationResult("No User Holiday Group Found", new[] { "Id" }));

                // Bind applies the submitted properties and runs ValidateUniqueName when Name is
                // among them.
                result.Bind(request.Properties, db, ModelBinderCustomCheck<HolidayUserGroup>.Create(a => a.Name, ValidateUniqueName));

                // The change set is gathered from the context before saving, so the log entry
                // records the pending edits.
                AdminLogFactory.HolidayUserGroupActivity(db, ActivityType.Modify, session, result, this.FindChanges<HolidayUserGroup, int>(db, result.Id, a => a.Entity.Id));

                // If validation fails, nothing is saved and the method returns null.
                if (Validate(result))
                {
                    int changes = db.SaveChanges();
                    return new GenericUpdateResponse() { Changes = changes, Id = request.Id };
                }
                return null;
            }
        }

        /// <summary>
        /// Checks names without regard to case, only within the record's partition and only against
        /// rows that are not deleted. For example, renaming to "staff" fails when another live row
        /// in that partition is named "Staff", but passes if that row is in another partition. A
        /// value that is not a string always passes.
        /// </summary>
        ValidationResult ValidateUniqueName(MainDatabaseContext db, HolidayUserGroup record, System.Reflection.PropertyInfo property, object value)
        {
            if (value is string)
            {
                string newName = (value as string);
                if (newName != null)
                    newName = newName.ToLower();

                // The record being renamed is excluded, so its own name in any case passes.
                if (db.HolidayUserGroups.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).Any())
                {
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }
            return ValidationResult.Success;
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_User_Holiday_Groups)]
        [ServiceMethodDescription("Add a user holiday group")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddUserHolidayGroup request)
        {
            var opPerm = Permissions.Manage_User_Holiday_Groups.ToString();

            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // A failed partition check ends the request before anything is touched.
                if (!ValidatePartitionSelection(db, request, session, request.PartitionIds, Permissions.Manage_User_Holiday_Groups)) return null;

                // Returning an error partway through this loop leaves SaveChanges uncalled. Rows
                // already reclaimed for earlier partitions are then dropped with the context, not
                // stored.
                foreach (int partId in request.PartitionIds)
                {
                    // Uniqueness is enforced per partition without regard to case, matching the
                    // rule in ValidateUniqueName.
                    if (db.HolidayUserGroups.Where(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).Any())
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult("A Holiday User Group with this name already exists. Name must be unique", new[] { "Name" }));
                    }

                    // Takes the first soft-deleted row in the partition and revives it. A
                    // partition with no such row fails the whole request, even when earlier
                    // partitions had one.
                    var item = db.HolidayUserGroups.Where(a => a.DeletedOn != null && a.PartitionId == partId).FirstOrDefault();
                    if (item == null) return ReturnValidationError(Request, Response, request, new ValidationResult("No Holiday User Groups are available"));
                    item.DeletedOn = null;

                    item.Name = request.Name;
                    item.Description = request.Description;

                    // Each partition gets its own log entry.
                    AdminLogFactory.HolidayUserGroupActivity(db, ActivityType.Add, session, item);
                }

                // Commits every revived row and log entry together.
                db.SaveChanges();

                return new GenericAddResponse();
            }
        }
    }
}
