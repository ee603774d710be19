/*
 * Exposes ServiceStack endpoints for administrators to list, create, change and delete access
 * privilege groups, and to manage each group's reader, floor and user assignments. Every handler
 * reads the current admin session and opens its own MainDatabaseContext, so no database state is
 * shared between calls. Queries are scoped by partition-access and soft-delete filters and then
 * handed to DefaultPagedResponse with fixed sort orders. Mutating handlers validate in a fixed
 * order, return a validation error on the first failure, and only call SaveChanges once every
 * check has passed. Reader, floor and user additions first go through APGHelpers conflict checks,
 * and user changes are followed by a linking-manager trigger.
 */
using DataAnnotationsExtensions;
using ProtectorNet.AD;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Linking.Server;
using ProtectorNet.Linking.Triggers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.Common.Web;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    /// <summary>
    /// Requires an authenticated caller. Each handler overload is chosen by its request DTO type
    /// and returns either a response object or the result of ReturnValidationError.
    /// </summary>
    [ServiceDescription("Access Privilege Group Service", "Manage access privilege groups and assignments")]
    [Authenticate]
    public class AccessPrivilegeGroupsService : HCServiceBase
    {
        public AccessPrivilegeGroupsService()
            : base()
        {
        }

        /// <summary>
        /// Lists groups visible to the caller. The caller may supply the permission used for
        /// partition scoping, and may narrow the list to a single partition.
        /// </summary>
        [ServiceMethodDescription("Query access privilege groups")]
        [ServiceReturnType(typeof(GenericPagedResponse<AccessPrivilegeGroup>))]
        public object Get(QueryAccessPrivilegeGroups request)
        {
            var session = AdminSession;
            // A request without a permission is scoped by Manage_Access_Privilege_Groups. A
            // request that supplies one, for example Manage_Users, is scoped by that permission
            // instead.
            var permission = request.Permission ?? Permissions.Manage_Access_Privilege_Groups;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // The filters are chained in this order: partition access, then soft deletion,
                // then the caller's optional filter. The query is not run until
                // DefaultPagedResponse pages it.
                var qry = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, permission).FilterSoftDeleted().OptionalFilter(request.Filter);

                // When PartitionId is null no partition condition is added, so groups from every
                // accessible partition are returned.
                if (request.PartitionId.HasValue)
                {
                    qry = qry.Where(e => e.PartitionId == request.PartitionId);
                }

                // Results are sorted by Name in ascending order unless the request asks for
                // another order.
                return DefaultPagedResponse(qry, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Lists the groups a given user belongs to. The user must first be reachable through a
        /// partition where the admin holds Manage_Users, or the admin must be a system
        /// administrator.
        /// </summary>
        [ServiceMethodDescription("Query access privilege groups by user")]
        [ServiceReturnType(typeof(GenericPagedResponse<AccessPrivilegeGroup>))]
        public object Get(QueryAccessPrivilegeGroupsByUser request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // The permission is turned into a string because partition privileges store it in
                // AvailablePermissionId as text.
                var perm = Permissions.Manage_Users.ToString();
                // The user is found by walking through partitions. An id that exists but sits only
                // in partitions the admin cannot manage is therefore treated the same as a missing
                // id.
                var user = dc.Partitions
                    .BindCustomer(session.CustomerId).FilterSoftDeleted()
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Any(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm))
                    .SelectMany(a => a.Users).FilterSoftDeleted()
                    .Where(a => a.Id == request.UserId)
                    .FirstOrDefault();
                // The error names the UserId field, so the client can attach the message to that
                // input.
                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Found", new[] { "UserId" }));
                }

                // Groups are scoped by Manage_Users rather than the group permission, to match the
                // check made on the user. Distinct removes any duplicate rows produced by the
                // Users join.
                var qry = dc.AccessPrivilegeGroups
                    .FilterByPartitionAccess(session, Permissions.Manage_Users).FilterSoftDeleted()
                    .Where(a => a.Users.Any(b => b.Id == user.Id))
                    .OptionalFilter(request.Filter)
                    .Distinct();

                return DefaultPagedResponse(qry, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Lists elevator floors in one partition, together with their elevator and panel, so a
        /// client can pick floors to assign.
        /// </summary>
        [ServiceMethodDescription("Query floors available in a partition")]
        [ServiceReturnType(typeof(GenericPagedResponse<FloorInfo>))]
        public object Get(QueryFloorsByPartition request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // FilterSoftDeleted is applied again after each SelectMany, because a filter on
                // sites does not reach the panels, elevators or floors that are navigated to
                // later. OfType keeps only ElevatorPanel rows, since only those have Elevators.
                // Each floor's Parent is its elevator, so ElevatorId and ParentName describe the
                // elevator, and ParentPanelId is the elevator's panel.
                var qry = dc.Sites.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups).Where(a => a.PartitionId == request.PartitionId).FilterSoftDeleted()
                    .SelectMany(a => a.Panels).FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
                    .SelectMany(a => a.Elevators).FilterSoftDeleted()
                    .SelectMany(a => a.Floors).FilterSoftDeleted()
                    .OptionalFilter(request.Filter)
                    .Select(r => new FloorInfo
                        {
                            Name = r.Name,
                            Id = r.Id,
                            ParentPanelId = r.Parent.ParentPanelId,
                            ParentName = r.Parent.Name,
                            FloorNumber = r.FloorNumber,
                            ElevatorId = r.Parent.Id,
                        });

                // Rows are sorted by elevator name and then by floor number. For example, floors
                // 1, 2 and 10 of "Lift A" come before floor 1 of "Lift B".
                return DefaultPagedResponse(qry, request, new OrderByDefinition(OrderByDirection.Asc, "ParentName"), new OrderByDefinition(OrderByDirection.Asc, "FloorNumber"));
            }
        }

        /// <summary>
        /// Lists readers in one partition, each paired with the door it serves, for use when
        /// choosing readers to assign.
        /// </summary>
        [ServiceMethodDescription("Query readers available in a partition")]
        [ServiceReturnType(typeof(GenericPagedResponse<ReaderInfo>))]
        public object Get(QueryReadersByPartition request)
        {
            var session = AdminSession;

            // The reader-to-door join is an inner join, so a reader that no undeleted door on its
            // panel uses produces no row at all.
            using (var dc = new MainDatabaseContext(session, -1))
            {
                // A reader's door is the door on its panel that has it as inside or outside reader.
                var qry = dc.Sites.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups).Where(a => a.PartitionId == request.PartitionId).FilterSoftDeleted()
                    .SelectMany(a => a.Panels).FilterSoftDeleted()
                    .SelectMany(a => a.Readers).FilterSoftDeleted()
                    .OptionalFilter(request.Filter)
                    .SelectMany(r => r.ParentPanel.Doors.Where(d => d.DeletedOn == null && (d.InsideReaderId == r.Id || d.OutsideReaderId == r.Id)), (r, d) => new ReaderInfo
                        {
                            Name = r.Name,
                            Id = r.Id,
                            ParentPanelId = r.ParentPanelId,
                            ParentName = d.Name,
                            DoorId = d.Id,
                        });

                // A reader that is the inside reader of one door and the outside reader of another
                // produces two rows, one per door. The sort by door name and then reader name
                // keeps those rows apart.
                return DefaultPagedResponse(qry, request, new OrderByDefinition(OrderByDirection.Asc, "ParentName"), new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Returns a single group by id, within the caller's partition access.
        /// </summary>
        [ServiceMethodDescription("Find a specific access privilege group")]
        [ServiceReturnType(typeof(GenericFindResponse<AccessPrivilegeGroup>))]
        public object Get(FindAccessPrivilegeGroup request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                var rec = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups).FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();

                // A group that is missing, soft-deleted or outside the admin's partitions returns
                // this same not-found error.
                if (rec == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Access Privilege Group Found"));
                }

                return new GenericFindResponse<AccessPrivilegeGroup>(rec);
            }
        }

        /// <summary>
        /// Lists the floor assignments of one group, each with the user time zone attached to it.
        /// </summary>
        [ServiceMethodDescription("Find floors assigned to an access privilege group")]
        [ServiceReturnType(typeof(GenericPagedResponse<FloorAssignmentInfo>))]
        public object Get(QueryAssignedFloors request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // The group is located through the access and soft-delete filters first, so a
                // group that is not visible yields an empty page instead of an error.
                var qry = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups).FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .SelectMany(a => a.FloorsAssigned)
                    .Select(a => new FloorAssignmentInfo
                        {
                            Id = a.FloorId,
                            Name = a.Floor.Name,
                            TimeZoneId = a.UserTimeZoneId,
                            ParentName = a.Floor.Parent.Name,
                            ElevatorId = a.Floor.Parent.Id,
                        }).Distinct();

                // Distinct compares whole projected rows. Two assignments of the same floor with
                // time zones 3 and 4 would therefore still appear as two rows.
                return DefaultPagedResponse(qry, request, new OrderByDefinition(OrderByDirection.Asc, "ParentName"), new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Lists the reader assignments of one group, with each reader's door and assigned time
        /// zone.
        /// </summary>
        [ServiceMethodDescription("Find readers assigned to an access privilege group")]
        [ServiceReturnType(typeof(GenericPagedResponse<ReaderAssignmentInfo>))]
        public object Get(QueryAssignedReaders request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // A reader appears once for each door on its panel that uses it as the inside or
                // outside reader. A reader that no door uses does not appear at all.
                var qry = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups).FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .SelectMany(a => a.ReadersAssigned)
                    .SelectMany(a => a.Reader.ParentPanel.Doors.Where(d => d.InsideReaderId == a.ReaderId || d.OutsideReaderId == a.ReaderId), (a, d) => new ReaderAssignmentInfo
                        {
                            Id = a.ReaderId,
                            Name = a.Reader.Name,
                            TimeZoneId = a.UserTimeZoneId,
                            ParentName = d.Name,
                            DoorId = d.Id,
                        }).Distinct();

                // Rows are sorted by door name and then reader name, the same order used when
                // listing a partition's readers.
                return DefaultPagedResponse(qry, request, new OrderByDefinition(OrderByDirection.Asc, "ParentName"), new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Lists the users who are members of one group.
        /// </summary>
        [ServiceMethodDescription("Find users assigned to an access privilege group")]
        [ServiceReturnType(typeof(GenericPagedResponse<User>))]
        public object Get(QueryAssignedUsers request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // Users are filtered for soft deletion after the SelectMany, so deleted members
                // are left out even while their membership rows remain.
                var qry = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups).FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .SelectMany(a => a.Users).FilterSoftDeleted()
                    .OptionalFilter(request.Filter).Distinct();

                // Rows are sorted by first name and then last name.
                return DefaultPagedResponse(qry, request, new OrderByDefinition(OrderByDirection.Asc, "FirstName"), new OrderByDefinition(OrderByDirection.Asc, "LastName"));
            }
        }

        /// <summary>
        /// Lists users in the group's partition who are not members of the group, as candidates to
        /// add.
        /// </summary>
        [ServiceMethodDescription("Find users not assigned to an access privilege group")]
        [ServiceReturnType(typeof(GenericPagedResponse<User>))]
        public object Get(QueryUnassignedUsers request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // This set is not filtered for soft deletion. That does not matter here, because
                // it is only subtracted from the partition set, which is already filtered.
                var assigned = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups).FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .SelectMany(a => a.Users)
                    .OptionalFilter(request.Filter)
                    .Distinct();

                // Despite its name, this variable holds the users of the group's partition, not
                // partition ids. It passes through the same optional filter as the assigned set.
                var partitionIds = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups).FilterSoftDeleted()
                    .Where(e => e.Id == request.Id)
                    .Select(e => e.Partition)
                    .SelectMany(e => e.Users)
                    .OptionalFilter(request.Filter)
                    .FilterSoftDeleted();

                // Set difference example: partition users {1, 2, 3} minus assigned users {2}
                // leaves {1, 3}. A missing or inaccessible group id makes both sets empty, so the
                // result is empty.
                var qry2 = partitionIds.Except(assigned).Distinct();

                // The result is sorted by first name and then last name, the same order as the
                // assigned-users list.
                return DefaultPagedResponse(qry2.Distinct(), request, new OrderByDefinition(OrderByDirection.Asc, "FirstName"), new OrderByDefinition(OrderByDirection.Asc, "LastName"));
            }
        }

        /// <summary>
        /// The field initializer resolves an IADManager each time the service instance is
        /// constructed.
        /// </summary>
        private IADManager adManager = IOC.R<IADManager>(true);

        /// <summary>
        /// Creates a group together with its initial readers, floors and users in one save. Each
        /// check below returns on its first failure, before anything is saved.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Access_Privilege_Groups)]
        [ServiceMethodDescription("Add a access privilege group")]
        [ServiceReturnType(typeof(AddAccessPrivilegeGroupResponse))]
        public object Post(AddAccessPrivilegeGroup request)
        {
            var session = AdminSession;
            using (var dc = new MainDatabaseContext(session, -1))
            {
                // Partition privileges store the permission as a string, so it is converted here
                // for the later comparison.
                var perm = Permissions.Manage_Access_Privilege_Groups.ToString();
                // Names are compared without regard to case, and only among undeleted groups in
                // the same partition. For example, "Lobby" conflicts with an existing "lobby".
                if (dc.AccessPrivilegeGroups.Where(a => a.PartitionId == request.PartitionId && a.Name.ToLower() == request.Name.ToLower()).FilterSoftDeleted().Any())
                {
                    // The same duplicate check applies to LDAP groups; only the wording of the
                    // message differs.
                    return ReturnValidationError(Request, Response, request, new ValidationResult(request.GroupType == ObjectSource.LDAP ? "An LDAP group with this name already exists in the database" : "Duplicate Name Exists", new[] { "Name" }));
                }
                else if (request.GroupType == ObjectSource.LDAP && !session.IsSysAdmin)
                {
                    // This branch is reached only when the name is unique, so a non-system
                    // administrator adding a duplicate LDAP name gets the duplicate-name error
                    // instead.
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Only System Administrators are able to add LDAP Access Privilege Groups"));
                }

                // The holiday group must be visible under Manage_Access_Privilege_Groups and must
                // not be soft-deleted.
                var holidayUserGroup = dc.HolidayUserGroups.FilterByPartitionAccess(session, Permissions.Manage_Access_Privilege_Groups).Where(a => a.Id == request.HolidayTimeZoneGroupId).FilterSoftDeleted().FirstOrDefault();


                if (holidayUserGroup == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Holiday Group Not Found", new[] { "HolidayTimeZoneGroupId" }));
                }

                // The target partition must belong to the session's customer. The admin must also
                // hold Manage_Access_Privilege_Groups on it, unless they are a system
                // administrator.
                var partition = dc.Partitions
                   .BindCustomer(session.CustomerId)
                   .FilterSoftDeleted()
                   .Where(p => p.Id == request.PartitionId && (session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any()))
                   .FirstOrDefault();
                // A partition the admin cannot manage is reported the same way as a missing one.
                if (partition == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition Specified", new[] { "PartitionId" }));
                }

                // Adding users also needs Manage_Users on that partition, taken from the session's
                // own partition list. A request with an empty Users list skips this check.
                if (request.Users.Count > 0 && !session.IsSysAdmin && !session.Partitions.Any(a => a.Id == request.PartitionId && a.Permissions.Where(b => b == Permissions.Manage_Users.ToString()).Any()))
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No access to add users to an access privilege group", new[] { "Users" }));
                }

                // Reader and floor ids are de-duplicated here, but user ids are kept in request
                // order as they arrived.
                List<int> userIds = request.Users.ToList();
                List<int> readerIds = request.Readers.Select(a => a.ReaderId).Distinct().ToList();
                List<int> floorIds = request.Floors.Select(a => a.FloorId).Distinct().ToList();

                // LDAP groups skip the conflict check before creation.
                if (request.GroupType != ObjectSource.LDAP)
                {
                    var conflicts = new List<APGHelpers.APGConflict>();
                    // On a conflict the helper fills the list with the groups that clash.
                    if(APGHelpers.WillNewAPGConflict(dc, userIds, readerIds, floorIds, out conflicts))
                    {
                        // The clashing group names are joined with commas, for example "Main
                        // Doors,Night Shift".
                        var apgConflicts = string.Join(",", conflicts.Select(a => a.Name));
                        return ReturnValidationError(Request, Response, request, new ValidationResult($"Unable to create Access Group. One or more readers, floors or users conflict with the following access groups: {apgConflicts}"));
                    }
                }

                // The group is built from the partition and holiday group loaded above. It is not
                // added to the context until every remaining check has passed.
                var grp = new AccessPrivilegeGroup(partition, holidayUserGroup, request.Name, request.Description);
                grp.GroupSource = request.GroupType;

                // For LDAP groups, the LDAP id and path are copied from the request, and a second
                // uniqueness check is made against LDAP ids within the partition.
                if (grp.GroupSource == ObjectSource.LDAP)
                {
                    grp.LDAPId = request.LDAPGroupId;
                    grp.LDAPPath = request.LDAPGroupPath;
                    // This check matches on either the same name or the same LDAP id, among
                    // undeleted groups the admin can see in the same partition.
                    var otherSid = dc.AccessPrivilegeGroups.FilterSoftDeleted().FilterByPartitionAccess(session, Permissions.Manage_Access_Privilege_Groups)
                         .Where(a => (a.Name == grp.Name || a.LDAPId == grp.LDAPId) && a.PartitionId == grp.PartitionId).FirstOrDefault();
                    if (otherSid != null)
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult($"A group with this LDAP name or id is already in use"));
                    }
                }

                // Time zone ids from readers and floors are gathered into one list. The list may
                // hold repeats across the two sources, for example [5, 5] when a reader and a
                // floor both use zone 5.
                var utzIds = (from x in request.Readers where true select x.TimeZoneId).Distinct().ToList();
                utzIds.AddRange((from x in request.Floors select x.TimeZoneId).Distinct().ToList());
                // A single query returns the requested time zones that exist, are not deleted and
                // are accessible. For the example above this gives [5].
                var timeIds = (from t in dc.UserTimeZones.FilterSoftDeleted().FilterByPartitionAccess(session, Permissions.Manage_Access_Privilege_Groups)
                               where utzIds.Contains(t.Id)
                               select t.Id).ToList();

                // Every requested time zone id must be in the result from the database, otherwise
                // the first missing id is named in the error.
                foreach (var utzId in utzIds)
                {
                    if (!timeIds.Where(a => a == utzId).Any())
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Invalid User Time Zone Specified: {0}", utzId), new[] { "TimeZoneId" }));
                    }
                }

                // The ids of all accessible, undeleted readers are loaded into memory once, and
                // each requested reader is checked against that list.
                var readerDbIds = dc.Sites.FilterSoftDeleted().FilterByPartitionAccess(session, Permissions.Manage_Access_Privilege_Groups)
                    .SelectMany(a => a.Panels).FilterSoftDeleted()
                    .SelectMany(a => a.Readers).FilterSoftDeleted()
                    .Select(a => a.Id).ToList();
                // Each new assignment is added to the context as soon as it is built. If a later
                // reader or floor fails validation, the method returns without SaveChanges, and
                // disposing the context discards those additions.
                foreach (var rId in readerIds)
                {
                    if (!readerDbIds.Where(a => a == rId).Any())
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Invalid Reader Specified: {0}", rId), new[] { "ReaderId" }));
                    }

                    // When the request lists the same reader twice, the time zone from its first
                    // entry is used. For example, reader 3 with zones 5 and then 6 gets zone 5.
                    var rUserTimeZoneId = request.Readers.Where(a => a.ReaderId == rId).Select(a => a.TimeZoneId).First();
                    var asg = new APGReaderAssignment
                    {
                        ReaderId = rId,
                        UserTimeZoneId = rUserTimeZoneId,
                    };
                    // The assignment is added both to its set and to the group's collection, so it
                    // is saved linked to the new group.
                    dc.APGReaderAssignments.Add(asg);
                    grp.ReadersAssigned.Add(asg);
                }

                // Floors are validated the same way as readers: through elevator panels and
                // elevators, with soft-delete filtering after each step.
                var floorDbIds = dc.Sites.FilterSoftDeleted().FilterByPartitionAccess(session, Permissions.Manage_Access_Privilege_Groups)
                    .SelectMany(a => a.Panels)
                    .OfType<ElevatorPanel>().FilterSoftDeleted()
                    .SelectMany(a => a.Elevators).FilterSoftDeleted()
                    .SelectMany(a => a.Floors).FilterSoftDeleted()
                    .Select(a => a.Id).ToList();

                foreach (var fId in floorIds)
                {
                    if (!floorDbIds.Where(a => a == fId).Any())
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Invalid Floor Specified: {0}", fId), new[] { "FloorId" }));
                    }
                    // For a floor listed more than once, the time zone of its first entry is used.
                    var fUserTimeZoneId = request.Floors.Where(a => a.FloorId == fId).Select(a => a.TimeZoneId).First();
                    var asg = new APGFloorAssignment
                    {
                        FloorId = fId,
                        UserTimeZoneId = fUserTimeZoneId,
                    };
                    dc.APGFloorAssignments.Add(asg);
                    grp.FloorsAssigned.Add(asg);
                }

                // Only undeleted users of the chosen partition whose ids were requested are
                // loaded, in a single query.
                var users = dc.Partitions.Where(p => p.Id == partition.Id).SelectMany(p => p.Users, (p, u) => new { p = p, u = u }).Where(h => h.p.Id == partition.Id && h.u.DeletedOn == null && userIds.Contains(h.u.Id)).Select(h => h.u).ToList();

                // Each requested id must match a loaded user, so a user from another partition is
                // rejected by id.
                foreach (var user in userIds)
                {
                    if (!users.Where(a => a.Id == user).Any())
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult(string.Format("Invalid User Specified: {0}", user), new[] { "UserId" }));
                    }

                    grp.Users.Add(users.Where(a => a.Id == user).First());
                }

                // The group is added to the context only after every check has passed.
                dc.AccessPrivilegeGroups.Add(grp);
                // The activity log entry is recorded on the same context before SaveChanges.
                AdminLogFactory.AccessPrivilegeGroupActivity(dc, ActivityType.Add, session, grp);
                // Calling SaveChanges assigns grp.Id, which is then returned in the response.
                dc.SaveChanges();

                var resp = new AddAccessPrivilegeGroupResponse();
                resp.Id = grp.Id;
                // LDAPRefreshNeeded is true only for an LDAP group whose customer has a recorded
                // LastLDAPSync; in every other case it is false.
                resp.LDAPRefreshNeeded = grp.GroupSource == ObjectSource.LDAP && dc.Customers.Where(a => a.Id == session.CustomerId && a.LastLDAPSync != null).Any();

                return resp;
            }
        }

        /// <summary>
        /// Soft-deletes a group and then removes its user memberships directly in SQL.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Access_Privilege_Groups)]
        [ServiceMethodDescription("Delete a access privilege group")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteAccessPrivilegeGroup request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // Only a group that is not already deleted and is inside the admin's partitions
                // can be deleted. Any other id gets the not-found error.
                var group = dc.AccessPrivilegeGroups
                    .FilterSoftDeleted().FilterByPartitionAccess(session, Permissions.Manage_Access_Privilege_Groups)
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();

                if (group == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Access Privilege Group Found"));
                }
                else
                {
                    // The soft delete and the log entry are saved first. The raw SQL statements
                    // below run afterwards, outside that SaveChanges.
                    group.DoSoftDelete();
                    AdminLogFactory.AccessPrivilegeGroupActivity(dc, ActivityType.Delete, session, group);
                    dc.SaveChanges();
                    // Membership rows are removed with a parameterized statement keyed by the
                    // requested id. The group row itself stays, marked as deleted.
                    dc.Database.ExecuteSqlCommand("DELETE FROM dbo.AccessPrivilegeGroupUsers WHERE AccessPrivilegeGroup_Id = @accessGroupId", new SqlParameter("@accessGroupId", request.Id));

                    // LDAP groups need two extra steps: a cleanup SQL statement run after the
                    // memberships are gone, and a refresh of the AD manager configuration.
                    if (group.GroupSource == ObjectSource.LDAP)
                    {
                        dc.Database.ExecuteSqlCommand(SQL.cCleanupLDAPUsersWithNoGroups);
                        var adManager = IOC.R<IADManager>(true);
                        adManager.UpdateConfiguration(false);
                    }
                }

                return new GenericDeleteResponse();
            }
        }

        /// <summary>
        /// Applies partial property updates to a group through the model binder, with extra checks
        /// for the name and the holiday group.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Access_Privilege_Groups)]
        [ServiceMethodDescription("Update a access privilege group")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateAccessPrivilegeGroup request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                var rec = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();
                if (rec == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Access Privilege Group Found"));
                }

                // LDAP Group Rules
                if (request.Properties.Where(a => a.Name == "Name").Any() && rec.GroupSource == ObjectSource.LDAP)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("LDAP Group Names may not be changed", new[] { "Name" }));
                }

                // The LDAP name rule above runs before binding, so an LDAP group's Name is never
                // bound. The custom checks run only for the Name and HolidayTimeZoneGroupId
                // properties.
                ModelBinder.Bind<AccessPrivilegeGroup>(rec, request.Properties, dc,
                    ModelBinderCustomCheck<AccessPrivilegeGroup>.Create(a => a.Name, ValidateUniqueName),
                    ModelBinderCustomCheck<AccessPrivilegeGroup>.Create(a => a.HolidayTimeZoneGroupId, ValidationHolidayTimeZoneSelection)
                    );

                // Changes are collected and logged before SaveChanges, on the same context that
                // holds the bound values.
                AdminLogFactory.AccessPrivilegeGroupActivity(dc, ActivityType.Modify, session, rec, this.FindChanges<AccessPrivilegeGroup, int>(dc, rec.Id, a => a.Entity.Id));


                // SaveChanges runs only when the bound record passes Validate.
                if (Validate(rec))
                {
                    // Changes reports how many rows SaveChanges wrote.
                    int rc = dc.SaveChanges();
                    return new GenericUpdateResponse
                    {
                        Changes = rc,
                        Id = request.Id,
                    };
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reports readers that appear in more than one of the listed groups. It is reached with
        /// the Manage_Users permission.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Checks if given groups have conflicting reader / floor assignments")]
        public object Post(CheckAccessPrivilegeGroupCollision request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // All requested groups are loaded in one query with their Partition and
                // ReadersAssigned included. Because the query uses Contains, a group id repeated
                // in the request is still loaded only once.
                var apgs = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Users)
                    .IncludeProperties("Partition", "ReadersAssigned")
                    .FilterSoftDeleted().Where(a => request.AccessPrivilegeGroups.Contains(a.Id))
                    .ToList();

                // Ids are checked in request order. An unknown id returns a ValidationResult, but
                // only if no conflict was returned for an earlier id.
                foreach (var accessGroupId in request.AccessPrivilegeGroups)
                {
                    var accessGroup = apgs.Where(a => a.Id == accessGroupId).FirstOrDefault();

                    if (accessGroup == null)
                    {
                        return new ValidationResult($"Invalid Access Privilege Group Specified: {accessGroupId}");
                    }

                    //some reader in added accessgroup has conflicts with readers in exisiting accessgroups
                    var problematicReaders = (from apg in apgs
                                              from reader in apg.ReadersAssigned
                                              group reader by reader.ReaderId into rgrouped
                                              select new { Id = rgrouped.Key, ReaderCount = rgrouped.Count() } into e
                                              where e.ReaderCount > 1
                                              select e.Id
                                              ).ToList();

                    // The reader count does not depend on the current id, so the first id that is
                    // found decides the result. Example: group A has readers 1 and 2, group B has
                    // readers 2 and 3, counts are 1:1, 2:2, 3:1, so reader 2 is returned.
                    if (problematicReaders.Count > 0)
                    {
                        return new CheckAccessPrivilegeGroupCollisionResponse
                        {
                            ReaderId = problematicReaders,
                            Message = $"There are {problematicReaders.Count} conflicting readers in provided APGs"
                        };
                    }
                }

                // This response is returned only when every id was found and no reader appears
                // twice. An empty request also reaches it.
                return new CheckAccessPrivilegeGroupCollisionResponse
                {
                    ReaderId = new List<int>(),
                    Message = "No conflicts"
                };
            }
        }

        /// <summary>
        /// Custom binder check for Name. It returns an error when another undeleted group in the
        /// record's partition already uses the name, ignoring case.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, AccessPrivilegeGroup record, PropertyInfo property, object value)
        {
            // A null value, or a value that is not a string, skips the check and returns Success.
            string newName = value as string;
            if (newName != null)
            {
                // Both sides are lowered to lower case, so "LOBBY" and "lobby" count as the same
                // name.
                newName = newName.ToLower();
                // The uniqueness check excludes the record itself, so setting a group's name to
                // its current name, even in different case, passes.
                if (db.AccessPrivilegeGroups.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).Any())
                {
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }

            return ValidationResult.Success;
        }


        /// <summary>
        /// Removes one floor assignment from a group. The call is idempotent: removing a floor that
        /// is not assigned reports zero changes instead of an error.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Access_Privilege_Groups)]
        [ServiceMethodDescription("Remove a floor from access privilege group")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Delete(RemoveFloorAssignment request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // The assigned floors are loaded together with each floor, so the log entry can
                // name the floor.
                var rec = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups)
                    .FilterSoftDeleted()
                    .IncludeProperties("FloorsAssigned", "FloorsAssigned.Floor")
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();
                if (rec == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Access Privilege Group Found"));
                }

                var floor = rec.FloorsAssigned.Where(a => a.FloorId == request.FloorId).FirstOrDefault();
                // A floor that is not assigned to this group returns zero changes, with no log
                // entry and no save.
                if (floor == null)
                {
                    return new GenericUpdateResponse
                    {
                        Changes = 0,
                        Id = request.Id,
                    };
                }

                // The entry is logged while the assignment is still attached, because floor.Floor
                // is passed to the log.
                AdminLogFactory.AccessPrivilegeGroupFloorAssignmentActivity(dc, ActivityType.RemoveFloor, session, rec, floor: floor.Floor, changes: null);
                dc.APGFloorAssignments.Remove(floor);
                // Changes reports the rows written, which covers the removed assignment and the
                // log entry.
                int rc = dc.SaveChanges();
                return new GenericUpdateResponse
                {
                    Changes = rc,
                    Id = request.Id,
                };
            }
        }

        /// <summary>
        /// Removes one reader assignment from a group, following the same pattern as floor removal:
        /// a no-op when the reader is absent, otherwise log, remove and save.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Access_Privilege_Groups)]
        [ServiceMethodDescription("Remove a reader from access privilege group")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Delete(RemoveReaderAssignment request)
        {
            var session = AdminSession;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // Each assigned reader is included, so its Reader can be passed to the log before
                // the assignment is removed.
                var rec = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups)
                    .FilterSoftDeleted()
                    .IncludeProperties("ReadersAssigned", "ReadersAssigned.Reader")
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();
                if (rec == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Access Privilege Group Found"));
                }

                var reader = rec.ReadersAssigned.Where(a => a.ReaderId == request.ReaderId).FirstOrDefault();
                if (reader == null)
                {
                    return new GenericUpdateResponse
                    {
                        Changes = 0,
                        Id = request.Id,
                    };
                }

                AdminLogFactory.AccessPrivilegeGroupReaderAssignmentActivity(dc, ActivityType.RemoveReader, session, rec, reader: reader.Reader, changes: null);
                dc.APGReaderAssignments.Remove(reader);
                int rc = dc.SaveChanges();
                return new GenericUpdateResponse
                {
                    Changes = rc,
                    Id = request.Id,
                };
            }
        }

        /// <summary>
        /// Adds a floor to a group, or changes the time zone of a floor it already has, depending
        /// on whether the floor is assigned already.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Access_Privilege_Groups)]
        [ServiceMethodDescription("Modify a floor in an access privilege group")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(ModifyFloorAssignment request)
        {
            var session = AdminSession;

            // These two variables keep the old floor and the old time zone name for the log after
            // the existing assignment is removed.
            string oldTimeZone = null;
            Floor oldFloor = null;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // The included Floor and UserTimeZone of each assignment supply the old values
                // that are logged in the modify branch.
                var rec = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups)
                    .FilterSoftDeleted()
                    .IncludeProperties("FloorsAssigned", "Users", "FloorsAssigned.UserTimeZone", "FloorsAssigned.Floor")
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();
                if (rec == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Access Privilege Group Found"));
                }

                // The time zone is checked before either branch runs, so both adding and modifying
                // require a valid, accessible, undeleted time zone.
                var timeZone = dc.UserTimeZones
                    .FilterSoftDeleted().FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups).Where(a => a.Id == request.TimeZoneId)
                    .FirstOrDefault();

                if (timeZone == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Time Zone Found", new String[] { "TimeZoneId" }));
                }

                //  if we are adding a new floor verify this new floor will not conflict with an existing floor assignment
                var rf = rec.FloorsAssigned.Where(a => a.FloorId == request.FloorId).FirstOrDefault();
                if (rf == null)
                {
                    // A new floor must be reachable through an undeleted elevator panel and
                    // elevator in a site the admin can access.
                    var floor = dc.Sites.FilterSoftDeleted().FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups)
                        .SelectMany(a => a.Panels).FilterSoftDeleted()
                        .OfType<ElevatorPanel>()
                        .SelectMany(a => a.Elevators).FilterSoftDeleted()
                        .SelectMany(a => a.Floors).FilterSoftDeleted()
                        .Where(a => a.Id == request.FloorId).FirstOrDefault();

                    if (floor == null)
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult("No Floor Found", new string[] { "FloorId" }));
                    }

                    var conflicts = new List<APGHelpers.APGConflict>();
                    // Only a newly added floor is checked for conflicts. Changing the time zone of
                    // a floor that is already assigned is not checked again.
                    if(APGHelpers.WillFloorConflictWith(dc, floor.Id, rec.Id, out conflicts))
                    {
                        var apgConflicts = string.Join(",", conflicts.Select(a => a.Name));
                        return ReturnValidationError(Request, Response, request, new ValidationResult($"Unable to add floor to Access Group as it would cause a conflict with the following access groups: {apgConflicts}"));
                    }

                    // The assignment is linked through navigation properties, so its keys are
                    // filled in when it is saved.
                    rec.FloorsAssigned.Add(
                        new APGFloorAssignment
                        {
                            Floor = floor,
                            UserTimeZone = timeZone,
                            AccessPrivilegeGroup = rec
                        }
                        );
                    AdminLogFactory.AccessPrivilegeGroupFloorAssignmentActivity(dc, ActivityType.AddFloorWithUserTimeZone, session, rec, floor: floor, newTimeZoneName: timeZone.Name, changes: null);
                    int ch = dc.SaveChanges();
                    return new GenericUpdateResponse
                    {
                        Changes = ch,
                        Id = request.Id,
                    };
                }
                else
                {
                    // The old values are read before Remove, while the assignment is still loaded.
                    oldFloor = rf.Floor;
                    oldTimeZone = rf.UserTimeZone.Name;

                    // The existing assignment is replaced with a new one carrying the new time
                    // zone, in the same SaveChanges. For example, floor 7 moves from zone 2 to
                    // zone 4 by removing one row and adding another.
                    dc.APGFloorAssignments.Remove(rf);
                    //  no good way to reuse this instance, but fortunately it's just a junction table
                    //  and there is no (currently defined) business logic that's going to be broken
                    dc.APGFloorAssignments.Add(new APGFloorAssignment
                    {
                        FloorId = rf.FloorId,
                        UserTimeZone = timeZone,
                        AccessPrivilegeGroup = rec
                    });
                    // The log entry receives the old floor, the old time zone name and the new
                    // time zone name.
                    AdminLogFactory.AccessPrivilegeGroupFloorAssignmentActivity(dc, ActivityType.ModifyFloorUserTimeZone, session, rec, null, oldFloor, oldTimeZone, timeZone.Name);

                    int rc = dc.SaveChanges();
                    return new GenericUpdateResponse
                    {
                        Changes = rc,
                        Id = request.Id,
                    };
                }
            }
        }

        /// <summary>
        /// Adds a reader to a group, or changes the time zone of a reader it already has. It works
        /// the same way as the floor version.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Access_Privilege_Groups)]
        [ServiceMethodDescription("Modify a reader in an access privilege group")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(ModifyReaderAssignment request)
        {
            var session = AdminSession;
            string oldTimeZone = null;
            ProtectorNet.Db.Reader oldReader = null;

            using (var dc = new MainDatabaseContext(session, -1))
            {
                // Turning off proxy creation also turns off lazy loading, so related data used
                // here has to come from the IncludeProperties paths below.
                dc.Configuration.ProxyCreationEnabled = false;
                var rec = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups)
                    .FilterSoftDeleted()
                    .IncludeProperties("ReadersAssigned", "ReadersAssigned.UserTimeZone", "ReadersAssigned.Reader")
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();
                if (rec == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Access Privilege Group Found"));
                }

                var timeZone = dc.UserTimeZones
                   .FilterSoftDeleted().FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups).Where(a => a.Id == request.TimeZoneId)
                   .FirstOrDefault();
                if (timeZone == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Time Zone Found", new String[] { "TimeZoneId" }));
                }

                // A reader that is not yet assigned takes the add branch; one that is already
                // assigned takes the time-zone change branch.
                var rf = rec.ReadersAssigned.Where(a => a.ReaderId == request.ReaderId).FirstOrDefault();
                if (rf == null)
                {
                    // A new reader must be undeleted and sit on an undeleted panel in an undeleted
                    // site the admin can access.
                    var reader = dc.Sites.FilterSoftDeleted().FilterByPartitionAccess(session, ProtectorNet.Db.Permissions.Manage_Access_Privilege_Groups)
                        .SelectMany(a => a.Panels).FilterSoftDeleted()
                        .SelectMany(a => a.Readers).FilterSoftDeleted()
                        .Where(a => a.Id == request.ReaderId).FirstOrDefault();

                    if (reader == null)
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult("No Reader Found", new string[] { "ReaderId" }));
                    }

                    var conflicts = new List<APGHelpers.APGConflict>();
                    // On a conflict, the error message names the clashing groups and the reader.
                    if(APGHelpers.WillReaderConflictWith(dc, reader.Id, rec.Id, out conflicts))
                    {
                        var apgConflicts = string.Join(",", conflicts.Select(a => a.Name));
                        return ReturnValidationError(Request, Response, request, new ValidationResult($"Unable to add reader to Access Group as it would cause a conflict with the following access groups: {apgConflicts}. One or more users are in both groups, and {apgConflicts} already defines access to {reader.Name}."));
                    }

                    // The assignment is attached through the group's collection using navigation
                    // properties, so the keys come from those objects when saved.
                    rec.ReadersAssigned.Add(
                        new APGReaderAssignment
                        {
                            Reader = reader,
                            UserTimeZone = timeZone,
                            AccessPrivilegeGroup = rec
                        }
                        );

                    AdminLogFactory.AccessPrivilegeGroupReaderAssignmentActivity(dc, ActivityType.AddReaderWithUserTimeZone, session, rec, reader: reader, newTimeZoneName: timeZone.Name, changes: null);
                    int ch = dc.SaveChanges();
                    return new GenericUpdateResponse
                    {
                        Changes = ch,
                        Id = request.Id,
                    };
                }
                else
                {
                    // The old time zone name and reader are captured before Remove, for the log
                    // entry below.
                    oldTimeZone = rf.UserTimeZone.Name;
                    oldReader = rf.Reader;

                    // The existing row is replaced by a new one that keeps the same ReaderId but
                    // has the new time zone. Both changes are saved by a single SaveChanges.
                    dc.APGReaderAssignments.Remove(rf);
                    //  no good way to reuse this instance, but fortunately it's just a junction table
                    //  and there is no (currently defined) business logic that's going to be broken
                    dc.APGReaderAssignments.Add(new APGReaderAssignment
                    {
                        ReaderId = rf.ReaderId,
                        UserTimeZone = timeZone,
                        AccessPrivilegeGroup = rec
                    });
                    // The removed assignment's Reader is logged as the reader, together with the
                    // old and new time zone names.
                    AdminLogFactory.AccessPrivilegeGroupReaderAssignmentActivity(dc, ActivityType.ModifyReaderUserTimeZone, session, rec, reader: oldReader, oldTimeZoneName: oldTimeZone, newTimeZoneName: timeZone.Name, changes: null);

                    int rc = dc.SaveChanges();
                    return new GenericUpdateResponse
                    {
                        Changes = rc,
                        Id = request.Id,
                    };
                }
            }
        }

        /// <summary>
        /// Adds one user to a locally managed group, checks for conflicts, and notifies the linking
        /// manager once the change is saved.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Add user to an access privilege group")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(AddUserAssignment request)
        {
            // Partition privileges store the permission as text, so it is converted for the
            // comparison in the user lookup.
            string perm = Permissions.Manage_Users.ToString();

            IAdminSession session = AdminSession;
            using (var dc = new MainDatabaseContext(session, -1))
            {
                // The group is loaded under Manage_Users with its users, their partitions, and its
                // reader and floor assignments included.
                var rec = dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, Permissions.Manage_Users).FilterSoftDeleted()
                    .IncludeProperties("Users", "Users.Partitions", "ReadersAssigned", "FloorsAssigned")
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();

                if (rec == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Access Privilege Group Found"));
                }

                // Membership of an LDAP group cannot be changed through this call.
                if (rec.GroupSource == ObjectSource.LDAP)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("User assignment cannot be changed locally for LDAP groups."));
                }

                // A user who is already a member returns zero changes, with no log entry and no
                // trigger.
                var useratt = rec.Users.Where(a => a.Id == request.UserId).FirstOrDefault();
                if (useratt != null)
                {
                    return new GenericUpdateResponse
                    {
                        Changes = 0,
                        Id = request.Id,
                    };
                }

                // The user must be undeleted, reachable through a partition where the admin holds
                // Manage_Users, and in some partition whose AccessGroups include this group.
                var user = dc.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                   .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Any(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm))
                   .SelectMany(a => a.Users)
                   .IncludeProperties("Partitions")
                   .FilterSoftDeleted()
                   .Where(a => a.Id == request.UserId && a.Partitions.SelectMany(b => b.AccessGroups).Where(b => b.Id == request.Id).Any())
                   .FirstOrDefault();

                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Found", new[] { "UserId" }));
                }

                var conflicts = new List<APGHelpers.APGConflict>();
                // The helper checks whether the group's readers and floors conflict with groups
                // the user already belongs to. It fills the list with the groups that clash.
                if(APGHelpers.WillUserConflictWith(dc, user, rec.Id, out conflicts))
                {
                    var apgConflicts = string.Join(",", conflicts.Select(a => a.Name));
                    return ReturnValidationError(Request, Response, request, new ValidationResult($"Unable to add user to Access Group as it would cause a conflict with the following access groups: {apgConflicts}"));
                }

                // The user is added, logged and saved first. The linking trigger then fires only
                // after SaveChanges has succeeded.
                rec.Users.Add(user);
                AdminLogFactory.AccessGroupAssignmentActivity(dc, ActivityType.AddUser, session, user, rec);
                int rc = dc.SaveChanges();
                var lm = IOC.R<ILinkingManager>(true);
                // The trigger is sent for the group's partition and the updated user.
                lm.TriggerDbUser(session, dc, rec.PartitionId, user, UserDbTriggers.Updated);
                return new GenericUpdateResponse
                {
                    Changes = rc,
                    Id = request.Id,
                };
            }
        }

        /// <summary>
        /// Removes one user from a locally managed group and notifies the linking manager after
        /// saving.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Remove user from an access privilege group")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Delete(RemoveUserAssignment request)
        {
            var session = AdminSession;
            using (var dc = new MainDatabaseContext(session, -1))
            {
                string perm = Permissions.Manage_Users.ToString();
                // The user is looked up first, with their groups included, under the same
                // partition rule as adding a user.
                var user = dc.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                   .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Any(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm))
                   .SelectMany(a => a.Users).FilterSoftDeleted()
                   .Where(a => a.Id == request.UserId)
                   .Include(a => a.AccessPrivillegeGroups)
                   .IncludeProperties("Partitions")
                   .FirstOrDefault();
                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Found"));
                }

                // Only an undeleted group that the user currently belongs to is considered.
                var rec = user.AccessPrivillegeGroups.Where(a => a.Id == request.Id && a.DeletedOn == null).FirstOrDefault();

                // When the user belongs to the group, the group must also be visible under
                // Manage_Users, otherwise the not-found error is returned.
                if (rec != null && !dc.AccessPrivilegeGroups.FilterByPartitionAccess(session, Permissions.Manage_Users).Any(a => a.Id == request.Id))
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Access Privilege Group Found"));
                }

                // When the user does not belong to the group, or the group is deleted, zero
                // changes are returned. That case never reaches the LDAP check.
                if (rec == null)
                {
                    return new GenericUpdateResponse
                    {
                        Changes = 0,
                        Id = request.Id,
                    };
                }

                // As with adding users, membership of an LDAP group cannot be changed locally.
                if (rec.GroupSource == ObjectSource.LDAP)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("User assignment cannot be changed locally for LDAP groups."));
                }


                // The membership is removed from the group's side. The log entry is added before
                // SaveChanges, and the linking trigger runs after it.
                rec.Users.Remove(user);
                AdminLogFactory.AccessGroupAssignmentActivity(dc, ActivityType.RemoveUser, session, user, rec);
                int rc = dc.SaveChanges();
                var lm = IOC.R<ILinkingManager>(true);
                lm.TriggerDbUser(session, dc, rec.PartitionId, user, UserDbTriggers.Updated);
                return new GenericUpdateResponse
                {
                    Changes = rc,
                    Id = request.Id,
                };
            }
        }

        /// <summary>
        /// Custom binder check for HolidayTimeZoneGroupId. The new holiday group must exist, must
        /// not be deleted, and must be in the same partition as the group being edited.
        /// </summary>
        private ValidationResult ValidationHolidayTimeZoneSelection(MainDatabaseContext db, AccessPrivilegeGroup apg, PropertyInfo property, object value)
        {
            // Convert.ToInt32 turns a null value into 0 and throws FormatException for a string
            // that is not numeric.
            int newId = Convert.ToInt32(value);
            // Unlike the lookup used when creating a group, this one checks the partition directly
            // rather than going through the admin's partition access.
            var holidayUserGroup = db.HolidayUserGroups.Where(a => a.Id == newId && a.PartitionId == apg.PartitionId && a.DeletedOn == null).FilterSoftDeleted().FirstOrDefault();
            if (holidayUserGroup == null)
            {
                return new ValidationResult("No User Holiday Group Found", new[] { "HolidayTimeZoneGroupId" });
            }

            return ValidationResult.Success;
        }

        private void EnsureAddingReaderToGroupWontConfilict(MainDatabaseContext db, int? apgId, int partitionId, int readerId)
        {
            int[] usersInGroup = new int[] { };
            if (apgId.HasValue)
            {
            }
        }
    }
}
