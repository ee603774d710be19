/*
 * Serves the HTTP endpoints that list, find, add, update and delete partitions, and that add or
 * remove a user's membership in a partition. Each public handler opens its own MainDatabaseContext
 * for the current admin session, narrows its queries with helpers such as BindCustomer,
 * FilterSoftDeleted and privilege checks, logs changes through AdminLogFactory and then saves.
 * Deleting a partition is the longest path: it marks the partition and its dependent groups,
 * schedules, maps, sites, panels, doors, elevators, floors and single-partition users as deleted,
 * removes camera, privilege, trigger and one-time-run rows outright, and clears panel, linking and
 * task state outside the database. Partition names are kept unique per customer, ignoring case, on
 * both add and update.
 */
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using ProtectorNet.ByteTable;
using ProtectorNet.TaskManager;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.CommServer;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.BiDirectionalLink;
using ServiceStack.ServiceInterface;
using ProtectorNet.Licensing;
using System.Reflection;

namespace ProtectorNet.WebServices.PartitionsService
{
    [Authenticate]
    [ServiceDescription("Partitions Service", "Manage partitions within your system")]
    public class PartitionsService : HCServiceBase
    {
        /// <summary>
        /// The license manager is used only by Post; the web link, panel data manager and byte
        /// table manager are used only by CleanupDeletedPanel.
        /// </summary>
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>();
        private IWebServerLink webLink = IOC.R<IWebServerLink>();
        private IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>();
        private IByteTableManager byteTableManager = IOC.R<IByteTableManager>();
        /// <summary>
        /// Used once, after a successful delete, to drop tracked panel changes for the removed
        /// partition.
        /// </summary>
        private IPanelChangeTracker panelChangeTracker = IOC.R<IPanelChangeTracker>(false);

        [ServiceMethodDescription("Query partitions")]
        [ServiceReturnType(typeof(GenericPagedResponse<Partition>))]
        public object Get(QueryPartitions request)
        {
            // The session is read once into a local so the query lambdas below capture a single
            // object.
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Sites are projected inside the query so deleted sites (DeletedOn set) are
                // dropped and the rest come back sorted by name, all in the same round trip as the
                // partitions.
                var query = db.Partitions
                    .FilterSoftDeleted()
                    .BindCustomer(session.CustomerId)
                    .OptionalFilter(request.Filter)
                    .Select(a => new PartitionWrapper()
                    {
                        Id = a.Id,
                        Name = a.Name,
                        Description = a.Description,
                        Sites = a.Sites.Where(q => q.DeletedOn == null).Select(b => new PartitionSiteWrapper()
                        {
                            Id = b.Id,
                            Name = b.Name,
                            Description = b.Description
                        }).OrderBy(d => d.Name).ToList()
                    });

                // Sorts by Name ascending unless the request says otherwise, and pages the
                // projected wrappers while the response is typed as Partition.
                return DefaultProjectedPagedResponse<PartitionWrapper, Partition>(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [ServiceMethodDescription("Query partitions by privilege")]
        [ServiceReturnType(typeof(GenericPagedResponse<Partition>))]
        public object Get(QueryPartitionsByPrivilege request)
        {
            // The permission is turned into a string outside the query, so the lambda compares
            // AvailablePermissionId against a captured string value.
            string perm = request.Permission.ToString();
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // A system administrator sees every partition left after the customer and
                // soft-delete filters; any other admin sees only partitions where they hold a
                // privilege row for this permission.
                var query = db.Partitions
                    .FilterSoftDeleted()
                    .BindCustomer(session.CustomerId)
                    .Where(a => session.IsSysAdmin || a.PartitionPrivileges.Where(b => b.AdministratorId == session.AdministratorId && b.AvailablePermissionId == perm).Any());

                return DefaultPagedResponse<Partition>(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [ServiceMethodDescription("Find a specific partition")]
        [ServiceReturnType(typeof(GenericFindResponse<Partition>))]
        public object Get(FindPartition request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                // The id match is combined with the customer filter, so an id that belongs to
                // another customer gives the same "No Partition Found" error as an id that does
                // not exist.
                var result = db.Partitions
                    .Where(a => a.Id == request.Id)
                    .BindCustomer(AdminSession.CustomerId)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Partition Found", new string[] { "Id" }));
                }
                return new GenericFindResponse<Partition>(result);
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Delete a specific partition")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeletePartition request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // These navigation paths are loaded eagerly because the loops below walk each of
                // these collections on the fetched partition.
                var result = db.Partitions
                    .IncludeProperties(
                    // cameras
                    "CameraIntegrators",
                    "CameraIntegrators.Cameras",
                    "Maps",
                    "PartitionPrivileges",
                    "FloorTimeZones",
                    "FloorHolidayGroups",
                    "DoorTimeZones",
                    "DoorHolidayGroups",
                    "AccessGroups",
                    "HolidayDoorGroupTimeZones",
                    "HolidayFloorGroupTimeZones",
                    "HolidayUserGroupTimeZones",
                    "UserHolidayGroups",
                    "UserTimeZones",
                    "InputTimeZones",
                    "OutputTimeZones",
                    "DeviceHolidayGroups",
                    "HolidayInputTimeZones",
                    "HolidayOutputTimeZones"
                    )
                    .Where(a => a.Id == request.Id)
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Partition Found", new string[] { "Id" }));
                }
                // Up to SaveChanges, every step below only changes tracked entities or clears
                // outside caches; the database is written once, near the end of this method.
                result.DoSoftDelete();

                // delete all cameras assigned to this partition
                foreach (var camInt in result.CameraIntegrators.ToList())
                {
                    List<int> camIdList = camInt.Cameras.Select(a => a.Id).ToList();
                    // Associations that point at this integrator's cameras are removed first, then
                    // the cameras, then the integrator, so no removed row is left referenced by
                    // another row in the same save.
                    foreach (var camAssoc in db.CameraAssociations.Where(a => camIdList.Contains(a.CameraId)).ToList())
                    {
                        db.CameraAssociations.Remove(camAssoc);
                    }
                    foreach (var cam in camInt.Cameras.ToList())
                    {
                        db.Cameras.Remove(cam);
                    }
                    db.CameraIntegrators.Remove(camInt);
                }

                // delete all items that are specific to this partition
                foreach (var aprg in result.AccessGroups)
                {
                    aprg.DoSoftDelete();
                }
                foreach (var hdg in result.DoorHolidayGroups)
                {
                    hdg.DoSoftDelete();
                }
                foreach (var hfg in result.FloorHolidayGroups)
                {
                    hfg.DoSoftDelete();
                }
                foreach (var ftz in result.FloorTimeZones)
                {
                    ftz.DoSoftDelete();
                }
                foreach (var hfgtz in result.HolidayFloorGroupTimeZones)
                {
                    hfgtz.DoSoftDelete();
                }
                foreach (var dtz in result.DoorTimeZones)
                {
                    dtz.DoSoftDelete();
                }
                foreach (var hdgtz in result.HolidayDoorGroupTimeZones)
                {
                    hdgtz.DoSoftDelete();
                }
                foreach (var holidy in result.Holidays)
                {
                    holidy.DoSoftDelete();
                }
                foreach (var hugtz in result.HolidayUserGroupTimeZones)
                {
                    hugtz.DoSoftDelete();
                }
                foreach (var hug in result.UserHolidayGroups)
                {
                    hug.DoSoftDelete();
                }
                foreach (var utz in result.UserTimeZones)
                {
                    utz.DoSoftDelete();
                }
                foreach (var utz in result.InputTimeZones)
                {
                    utz.DoSoftDelete();
                }
                foreach (var utz in result.OutputTimeZones)
                {
                    utz.DoSoftDelete();
                }
                foreach (var hig in result.DeviceHolidayGroups)
                {
                    hig.DoSoftDelete();
                }
                foreach (var higtz in result.HolidayInputTimeZones)
                {
                    higtz.DoSoftDelete();
                }
                foreach (var higtz in result.HolidayOutputTimeZones)
                {
                    higtz.DoSoftDelete();
                }
                // Besides the map row, both the full image and its thumbnail are deleted, for
                // example map 12 gives image keys 12 and "12-thumb" in the "Maps" area.
                foreach (var map in result.Maps)
                {
                    map.DoSoftDelete();
                    ImageHelper.DeleteImage(session, map.Id, "Maps");
                    ImageHelper.DeleteImage(session, map.Id + "-thumb", "Maps");
                }
                // Privilege rows are removed rather than soft-deleted, so the admin's access to
                // this partition disappears with it.
                foreach (var priv in result.PartitionPrivileges.ToList())
                {
                    db.AdministratorPartitionPrivileges.Remove(priv);
                }
                // Panels are handled by type: IO panels need no child cleanup, elevator panels
                // cascade to elevators and floors, and door panels cascade to doors. Each panel
                // then goes through CleanupDeletedPanel.
                foreach (var site in result.Sites)
                {
                    site.DoSoftDelete();
                    foreach (var panInt in site.Panels.OfType<IOPanel>())
                    {
                        panInt.DoSoftDelete();
                        CleanupDeletedPanel(session, panInt);
                    }
                    foreach (var panEl in site.Panels.OfType<ElevatorPanel>())
                    {
                        panEl.DoSoftDelete();
                        foreach (var el in panEl.Elevators)
                        {
                            // The camera link is cleared because this partition's camera
                            // integrators are removed above.
                            el.CameraIntegratorId = null;
                            el.DoSoftDelete();
                            foreach (var f in el.Floors)
                            {
                                f.DoSoftDelete();
                                // One-time-run time zones are removed rather than soft-deleted;
                                // ToList copies them for the same reason as the camera loop.
                                foreach (var ft in f.OTRTimeZones.ToList())
                                {
                                    db.FloorOneTimeRunTimeZones.Remove(ft);
                                }
                            }
                        }
                        CleanupDeletedPanel(session, panEl);
                    }
                    foreach (var panDoor in site.Panels.OfType<DoorPanel>())
                    {
                        panDoor.DoSoftDelete();
                        foreach (var door in panDoor.Doors.OfType<Door>())
                        {
                            door.CameraIntegratorId = null;
                            door.DoSoftDelete();
                            foreach (var dr in door.OTRTimeZones.ToList())
                            {
                                db.DoorOneTimeRunTimeZones.Remove(dr);
                            }
                        }
                        CleanupDeletedPanel(session, panDoor);
                    }
                }

                // remove the partition from all user assignments
                foreach (var user in db.Partitions
                    .Where(a => a.Id == request.Id)
                    .SelectMany(a => a.Users)
                    .IncludeProperties("Cards")
                    .Where(u => u.Partitions.Count(a => a.DeletedOn == null && a.Id != request.Id) == 0)
                    .ToList())
                {
                    user.DoSoftDelete();
                    foreach (var card in user.Cards)
                    {
                        card.DoSoftDelete();
                    }
                }

                // Cleanup Action Plans
                foreach (var ap in db.ActionPlans.Where(a => a.PartitionId == result.Id).ToList())
                {
                    Linking.Server.ILinkingCachedDataManager cm = IOC.R<Linking.Server.ILinkingCachedDataManager>();
                    cm.ActionPlans.ClearById(session, result.CustomerId, ap.Id);

                    ap.DeletedOn = DateTime.UtcNow;
                }

                // Cleanup Action Plan Triggers
                foreach (var apTrig in db.ActionPlanTriggers.Where(a => a.PartitionId == result.Id).ToList())
                {
                    db.ActionPlanTriggers.Remove(apTrig);

                    // clear associated cache
                    switch (apTrig.TriggerType)
                    {
                        case TriggerType.Door:
                            {
                                Linking.Server.ILinkingCachedDataManager cm = IOC.R<Linking.Server.ILinkingCachedDataManager>();
                                cm.Triggers.ClearAllDoor(session);
                                break;
                            }
                        case TriggerType.Floor:
                            {
                                Linking.Server.ILinkingCachedDataManager cm = IOC.R<Linking.Server.ILinkingCachedDataManager>();
                                cm.Triggers.ClearAllFloor(session);
                                break;
                            }
                        case TriggerType.Input:
                            {
                                Linking.Server.ILinkingCachedDataManager cm = IOC.R<Linking.Server.ILinkingCachedDataManager>();
                                cm.Triggers.ClearAllInput(session);
                                break;
                            }
                        case TriggerType.Output:
                            {
                                Linking.Server.ILinkingCachedDataManager cm = IOC.R<Linking.Server.ILinkingCachedDataManager>();
                                cm.Triggers.ClearAllOutput(session);
                                break;
                            }
                        case TriggerType.Panel:
                            {
                                Linking.Server.ILinkingCachedDataManager cm = IOC.R<Linking.Server.ILinkingCachedDataManager>();
                                cm.Triggers.ClearAllPanel(session);
                                break;
                            }
                        case TriggerType.Reader:
                            {
                                Linking.Server.ILinkingCachedDataManager cm = IOC.R<Linking.Server.ILinkingCachedDataManager>();
                                cm.Triggers.ClearAllReader(session);
                                break;
                            }
                        case TriggerType.Timer:
                            {
                                ITaskManager taskManager = IOC.R<ITaskManager>();
                                // cancel timer
                                taskManager.Cancel(session.TenantId + "::" + apTrig.Id.ToString());
                                break;
                            }
                        case TriggerType.UserDb:
                            {
                                Linking.Server.ILinkingCachedDataManager cm = IOC.R<Linking.Server.ILinkingCachedDataManager>();
                                cm.Triggers.ClearAllUserDb(session);
                                break;
                            }
                    }
                }

                // The log entry is added to the same context, so it is saved together with the
                // deletion.
                AdminLogFactory.PartitionActivity(db, ActivityType.Delete, session, result);
                db.SaveChanges();
                // Runs after SaveChanges, so if the save throws, the tracked panel changes are
                // left in place.
                panelChangeTracker.ClearChanges(session, result.CustomerId, result.Id);
                return new GenericDeleteResponse();
            }

        }

        /// <summary>
        /// Each of the three cleanup steps has its own try block, so a failure in one still lets
        /// the others run. This is called before the partition's changes are saved, so these caches
        /// and links are cleared even if SaveChanges later fails.
        /// </summary>
        private void CleanupDeletedPanel(IAdminSession session, HardwarePanel panel)
        {
            try
            {
                // The panel id is cast to uint as the byte table key; table data is cleared per
                // panel.
                byteTableManager.ClearTableData(session, (uint)panel.Id);
            }
            catch
            {
                // ignore errors
            }
            try
            {
                // The panel's cache entries are kept under two keys, one by id and one by MAC
                // address; for example panel 7 is cleared as "Comm::Panel::7" and under its MAC
                // address.
                panelDataManager.ClearCacheEntry("Comm::Panel::" + panel.Id);
                panelDataManager.ClearCacheEntry("Comm::Panel::" + panel.PanelMacAddress);
            }
            catch
            {
            }
            try
            {
                // Drops the live connection for the panel's MAC address, so a deleted panel is no
                // longer served.
                webLink.DisconnectPanel(session, panel.PanelMacAddress);
            }
            catch
            {
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Update a partition")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdatePartitions request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var result = db.Partitions
                    .Where(a => a.Id == request.Id)
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (result == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Partition Found", new string[] { "Id" }));
                }

                // Applies the requested property values to the partition; a Name change goes
                // through ValidateUniqueName first.
                ModelBinder.Bind(result, request.Properties, db, ModelBinderCustomCheck<Partition>.Create(a => a.Name, ValidateUniqueName));

                // FindChanges is called before SaveChanges, so the log records the pending
                // differences from the stored row.
                AdminLogFactory.PartitionActivity(db, ActivityType.Modify, session, result, FindChanges<Partition, int>(db, result.Id, a => a.Entity.Id));

                // Nothing is saved when Validate fails, and the method returns null instead of a
                // response object.
                if (Validate(result))
                {
                    // SaveChanges returns the number of rows written, which is returned to the
                    // caller as Changes.
                    int rslt = db.SaveChanges();

                    return new GenericUpdateResponse()
                    {
                        Changes = rslt,
                        Id = request.Id
                    };
                }
                return null;
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Add a partition")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddPartition request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Name uniqueness is checked ignoring case against the customer's live partitions,
                // so "Lobby" is rejected when "LOBBY" exists.
                if (db.Partitions.Where(a => a.CustomerId == session.CustomerId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).Any())
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("A Partition with this name already exists. Name must be unique", new string[] { "Name" }));
                }

                var customer = db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefault();
                if (customer == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Customer Specified"));
                }

                var li = licenseManager.Status(customer);
                // The limit counts the customer's live partitions; with a license for 5 and 5
                // existing, the count 5 is not below 5 and the add is refused.
                if (db.Partitions.BindCustomer(customer.Id).FilterSoftDeleted().Count() >= li.NumberOfPartitions)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult(String.Format("Your license is valid for {0} partitions. This limit has been reached. In order to add additional partitions your license will need to be upgraded.", li.NumberOfPartitions)));
                }

                // SetupConfigurationOptions is called on the new partition before it is added to
                // the context.
                var p = new Partition()
                {
                    CustomerId = session.CustomerId,
                    Description = request.Description,
                    Name = request.Name,
                    EnableAutoUpdate = request.EnableAutoUpdate
                }.SetupConfigurationOptions();

                db.Partitions.Add(p);
                AdminLogFactory.PartitionActivity(db, ActivityType.Add, session, p);
                db.SaveChanges();

                // The add response carries no id for the new partition.
                return new GenericAddResponse();
            }
        }

        [ServiceMethodDescription("Query partitions by user")]
        [ServiceReturnType(typeof(GenericPagedResponse<AccessPrivilegeGroup>))]
        public object Get(QueryPartitionsByUser request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // The permission string is built outside the query so the lambda compares against
                // a captured value.
                string perm = Permissions.Manage_Users.ToString();
                // find target user
                var user = db.Partitions
                    .FilterSoftDeleted()
                    .BindCustomer(session.CustomerId)
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.UserId)
                    .FirstOrDefault();
                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Found", new string[] { "UserId" }));
                }

                // make sure this user is accessible by this admin
                var query = db.Partitions
                    .FilterPartitionByAccess(session, Permissions.Manage_Users)
                    .FilterSoftDeleted()
                    .Where(a => a.Users.Where(b => b.Id == user.Id).Any())
                    .OptionalFilter(request.Filter)
                    .Distinct()
                    ;
                return DefaultPagedResponse<Partition>(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Add user to a partition")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(AddUserAssignment request)
        {
            String perm = Permissions.Manage_Users.ToString();
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // find target partition
                var partition = db.Partitions
                    .FilterSoftDeleted()
                    .FilterPartitionByAccess(session, Permissions.Manage_Users)
                    .Where(a => a.Id == request.Id)
                    .FirstOrDefault();
                if (partition == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No Partition Found"));
                }

                // see if already assigned
                var assigned = partition.Users.Where(a => a.Id == request.UserId).FirstOrDefault();
                if (assigned != null)
                {
                    // already associated - nothing to do...
                    return new GenericUpdateResponse()
                    {
                        Changes = 0,
                        Id = request.Id
                    };
                }

                // get user from database
                var user = db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterPartitionByAccess(session, Permissions.Manage_Users)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Users)
                    .FilterSoftDeleted()
                    .IncludeProperties("Partitions")
                    .Where(a => a.Id == request.UserId)
                    .FirstOrDefault();
                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Found", new string[] { "UserId" }));
                }

                // assign user to partition
                user.Partitions.Add(partition);
                AdminLogFactory.PartitionAssignmentActivity(db, ActivityType.AddUser, session, user, partition);
                int rslt = db.SaveChanges();

                // send trigger to server to init panel users (if needed)
                Linking.Server.ILinkingManager lm = IOC.R<Linking.Server.ILinkingManager>();
                // The user trigger is sent after SaveChanges, with the saved membership, for this
                // partition only.
                lm.TriggerDbUser(session, db, partition.Id, user, UserDbTriggers.Updated);

                return new GenericUpdateResponse()
                {
                    Changes = rslt,
                    Id = request.Id
                };
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Users)]
        [ServiceMethodDescription("Remove user from a partition")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Delete(RemoveUserAssignment request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // find target user
                string perm = Permissions.Manage_Users.ToString();
                // The user is found only through live partitions where this admin holds
                // Manage_Users, unless the admin is a system administrator. Partitions and
                // AccessPrivillegeGroups are loaded because both are changed below.
                var user = db.Partitions
                    .FilterSoftDeleted()
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(p => session.IsSysAdmin || p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())
                    .SelectMany(a => a.Users)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == request.UserId)
                    .IncludeProperties("Partitions", "AccessPrivillegeGroups")
                    .FirstOrDefault();
                if (user == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("No User Found"));
                }

                // find target partition
                var partition = user.Partitions.Where(a => a.Id == request.Id && a.DeletedOn == null).FirstOrDefault();

                if (partition != null)
                {
                    // make sure we are not removing the last partition
                    if (user.Partitions.Where(a => a.DeletedOn == null).Count() == 1)
                    {
                        return ReturnValidationError(Request, Response, request, new ValidationResult("User must belong to atleast one partition", new string[] { "Id" }));
                    }

                    // remove user from partition
                    partition.Users.Remove(user);
                    // Access privilege groups of the partition being left are also removed from
                    // the user, and each removal is logged; groups of other partitions stay.
                    foreach (var ag in user.AccessPrivillegeGroups.ToList())
                    {
                        // remove user from APG
                        if (ag.PartitionId == partition.Id)
                        {
                            user.AccessPrivillegeGroups.Remove(ag);
                            AdminLogFactory.AccessGroupAssignmentActivity(db, ActivityType.RemoveUser, session, user, ag);
                        }
                    }
                }
                AdminLogFactory.PartitionAssignmentActivity(db, ActivityType.RemoveUser, session, user, partition);
                int rslt = db.SaveChanges();

                // send trigger to server to init panel users (if needed)
                if (partition != null)
                {
                    Linking.Server.ILinkingManager lm = IOC.R<Linking.Server.ILinkingManager>();
                    lm.TriggerDbUser(session, db, partition.Id, user, UserDbTriggers.Updated);
                }


                return new GenericUpdateResponse()
                {
                    Changes = rslt,
                    Id = request.Id
                };
            }

        }

        /// <summary>
        /// A value that is not a string passes without a check. Otherwise the name is compared
        /// ignoring case with the same customer's live partitions, leaving out the record's own id,
        /// so renaming "Lobby" to "lobby" on the same partition passes.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, Partition record, PropertyInfo property, object value)
        {
            string newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                if (db.Partitions.Where(a => a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).Any())
                {
                    return new ValidationResult("The Name specified is already in use by another site", new string[] { "Name" });
                }
            }
            return ValidationResult.Success;
        }


    }
}
