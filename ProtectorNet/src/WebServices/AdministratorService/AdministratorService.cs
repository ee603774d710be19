/*
 * Exposes administrator management over authenticated ServiceStack endpoints: listing, finding,
 * adding, updating and soft-deleting administrators and their per-partition permissions, changing
 * passwords, and managing the calling administrator's notification settings and monitoring
 * templates. Each database handler takes the session once from AdminSession and opens its own
 * MainDatabaseContext for it. Most lookups are scoped to the session's customer through
 * BindCustomer and to live rows through FilterSoftDeleted. Failures mostly come back through
 * ReturnValidationError instead of exceptions, and a handler that returns early never reaches
 * SaveChanges, so whatever it staged is dropped with the context. Handlers that change accounts or
 * permissions pass the open context to AdminLogFactory before their single SaveChanges, and
 * ValidateSysAdminChange is handed to the model binder to guard the SystemAdmin flag.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using ServiceStack.ServiceInterface;
using ProtectorNet.Data;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Linking.Server;
using ProtectorNet.Notifications;
using ProtectorWeb.Helpers;

#endregion

namespace ProtectorNet.WebServices.AdministratorService
{
    /// <summary>
    /// Every endpoint needs an authenticated session; endpoints without RequiresSysAdmin, such as
    /// FindAdministrator, UpdateAdministrator and ChangePassword, compare the target Id with the
    /// session themselves before acting.
    /// </summary>
    [Authenticate]
    [ServiceDescription("Administrators Service", "Manage administrators and permissions")]
    public class AdministratorService : HCServiceBase
    {
        /// <summary>
        /// Touches no database; Echo is copied back unchanged so a caller can match the reply to
        /// its request.
        /// </summary>
        [ServiceMethodDescription("Keep-Alive request to keep the current session from timing out")]
        public object Any(KeepAliveRequest request)
        {
            return new KeepAliveResponse {Echo = request.Echo};
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Query administrators")]
        [ServiceReturnType(typeof (QueryAdministratorsResponse))]
        public object Get(QueryAdministrators request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // With lazy loading off, only the Credentials explicitly included below come back
                // with each administrator; other navigation properties stay unloaded instead of
                // being fetched on access.
                db.Configuration.LazyLoadingEnabled = false;

                // Filters apply in order: same customer, not soft-deleted, then the client's
                // optional filter. The count and the rows both come from this one query, so the
                // total describes exactly the filtered set.
                IQueryable<Administrator> query = db.Administrators.IncludeProperties("Credentials")
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);

                // Count runs as its own database query before anything is paged or ordered.
                int total = query.Count();

                // No Skip or Take is applied here; the whole filtered query goes to PagedResultSet
                // together with number, perpage and orderby.
                IQueryable<Administrator> page = query;

                int number = request.PageNumber;
                int perpage = request.PerPage;

                List<OrderByDefinition> orderby;

                // Client ordering is used only when it holds at least one entry; a null or empty
                // list falls back to ascending FirstName, then ascending LastName.
                if (request.OrderByDefintion != null && request.OrderByDefintion.Count > 0)
                {
                    orderby = request.OrderByDefintion;
                }
                else
                {
                    orderby = new List<OrderByDefinition>
                    {
                        new OrderByDefinition(OrderByDirection.Asc, "FirstName"),
                        new OrderByDefinition(OrderByDirection.Asc, "LastName")
                    };
                }

                return new QueryAdministratorsResponse(new PagedResultSet<Administrator>(total, page, number, perpage,
                    orderby));
            }
        }

        [ServiceMethodDescription("Find a specific administrator")]
        [ServiceReturnType(typeof (FindAdministratorResponse))]
        public object Get(FindAdministrator request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Non system administrators may read only their own record: a session with
                // AdministratorId 5 asking for Id 7 gets 403 unless IsSysAdmin is set. The check
                // runs before any query, so nothing about the other account is loaded.
                if (request.Id != session.AdministratorId && !session.IsSysAdmin)
                {
                    Response.StatusCode = (int) HttpStatusCode.Forbidden;
                    Response.StatusDescription = "Access Denied";

                    // The response is closed and null returned, so the client receives only the
                    // 403 status and description set above, with no body.
                    Response.Close();

                    return null;
                }

                // PartitionPrivileges is included so the list handed to the response is filled. An
                // Id from another customer or a soft-deleted record yields null and the same
                // validation error as an Id that does not exist.
                Administrator administrator = db.Administrators.IncludeProperties("PartitionPrivileges", "Credentials")
                    .BindCustomer(session.CustomerId)
                    .Where(a => a.Id == request.Id)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (administrator == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Administrator Found", new[] {"Id"}));
                }

                return new FindAdministratorResponse(administrator,
                    administrator.PartitionPrivileges.ToList());
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Get list of available partitions")]
        [ServiceReturnType(typeof (AvailablePartitionsResponse))]
        public object Get(AvailablePartitions request)
        {
            IAdminSession session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // ToDictionary runs the query inside the using block, mapping each live partition
                // of the session's customer from its Id to its Name.
                return new AvailablePartitionsResponse(
                    db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted().ToDictionary(a => a.Id,
                        a => a.Name)
                    );
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Get list of available permissions")]
        [ServiceReturnType(typeof (AvailablePermissionsResponse))]
        public object Get(AvailablePermissions request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                // Only the entry named "None" is left out, and there is no customer filter; the
                // query is handed to the response constructor without ToList here.
                return new AvailablePermissionsResponse(db.AvailablePermissions.Where(a => a.Name != "None"));
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Add an administrator")]
        [ServiceReturnType(typeof (AddAdministratorResponse))]
        public object Post(AddAdministrator request)
        {
            IAdminSession session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // The username check ignores case and ignores soft-deleted accounts. "Admin"
                // collides with an existing live "admin" in the same customer, while a username
                // held only by a deleted account can be reused.
                if (db.Administrators.Where(a => a.CustomerId == session.CustomerId
                                                 && a.Credentials.Username.ToLower() == request.Username.ToLower()
                                                 && a.DeletedOn == null).Any())
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("An Administrator with this username already exists", new[] {"Username"}));
                }

                // The customer row is needed only for its LDAPEnabled flag; a session whose
                // customer cannot be found is treated as an internal error, not a validation
                // failure.
                var customer = db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefault();
                if (customer == null)
                {
                    throw new InvalidOperationException("CUSTOMER NOT FOUND");
                }

                if (request.AuthenticationMethod == AuthenticationMethod.Ldap && !customer.LDAPEnabled)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("LDAP is not configured", new[] { "AuthenticationMethod" }));
                }

                Administrator newAdministrator = null;

                // LDAP accounts are built from the username and system admin flag alone. They get
                // no local password or salt, and the request's first and last name are not used.
                if (request.AuthenticationMethod == AuthenticationMethod.Ldap)
                {
                    newAdministrator = new Administrator(request.Username, request.SystemAdmin)
                    {
                        FFR = false, 
                        CustomerId = session.CustomerId
                    };
                }
                else
                {
                    // One salt is drawn per password, used for Encrypt and then stored on
                    // Credentials beside the value it produced.
                    int saltValue = CyvonixSecurityProvider.GetSalt();

                    newAdministrator = new Administrator(
                        firstName: request.FirstName,
                        lastName: request.LastName,
                        username: request.Username,
                        systemAdmin: request.SystemAdmin
                        )
                    {
                        FFR = false, CustomerId = session.CustomerId
                    };

                    newAdministrator.Credentials.SetPassword(
                        CyvonixSecurityProvider.Encrypt(request.Password, saltValue));

                    newAdministrator.Credentials.Salt = saltValue;
                }

                // The Id returned in the response is read only after SaveChanges; until then the
                // new administrator exists only in the context.
                db.Administrators.Add(newAdministrator);

                // System administrators get no partition rows; any Privileges sent for them are
                // ignored.
                if (!newAdministrator.SystemAdmin)
                {
                    // add all privileges
                    foreach (var privInfo in request.Privileges)
                    {
                        // Each partition must belong to the session's customer. The first unknown
                        // or foreign partition aborts the whole add, and because SaveChanges has
                        // not run, neither the administrator nor earlier privilege rows are
                        // stored.
                        Partition partition = db.Partitions.Where(a => a.Id == privInfo.PartitionId)
                            .BindCustomer(session.CustomerId).FirstOrDefault();

                        if (partition == null)
                        {
                            return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition Specified", new[] {"Privileges"}));
                        }

                        // Add one row for each permission enum
                        foreach (Permissions permission in privInfo.Permissions)
                        {
                            // A request giving partition 3 two permissions adds two rows, each
                            // keyed by the permission's enum name as AvailablePermissionId.
                            newAdministrator.PartitionPrivileges.Add(new AdministratorPartitionPrivilege
                            {
                                Administrator = newAdministrator,
                                AvailablePermissionId = permission.ToString(),
                                Partition = partition
                            });
                        }
                    }
                }

                // The activity is recorded through the same context before the save below.
                AdminLogFactory.AdministratorActivity(db, ActivityType.Add, session, newAdministrator);

                db.SaveChanges();

                return new AddAdministratorResponse {Id = newAdministrator.Id};
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Add a privilege to an administrator")]
        [ServiceReturnType(typeof (AddPrivilegeResponse))]
        public object Put(AddPrivilege request)
        {
            IAdminSession session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // The target must exist, belong to the session's customer and not be soft-deleted;
                // otherwise a validation error on AdministratorId is returned.
                var admin = db.Administrators.Cast<Administrator>().Where(a => a.Id == request.AdministratorId)
                    .BindCustomer(session.CustomerId).FilterSoftDeleted().FirstOrDefault();

                if (admin == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Administrator Found", new[] {"AdministratorId"}));
                }

                // Customer and soft-delete conditions are checked inline here as well as through
                // BindCustomer.
                var partition =
                    db.Partitions.Cast<Partition>().Where(
                        p => p.Id == request.PartitionId && p.CustomerId == session.CustomerId && p.DeletedOn == null)
                        .BindCustomer(session.CustomerId).FirstOrDefault();

                if (partition == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Partition Found", new[] {"PartitionId"}));
                }

                // Privileges are stored by enum name, so the duplicate check and the new row both
                // use this string.
                var permString = request.Permission.ToString();

                // Granting the same permission twice in one partition is refused, so this endpoint
                // never adds a second row for the same administrator, partition and permission.
                if (
                    db.AdministratorPartitionPrivileges.Where(
                        a =>
                            a.PartitionId == partition.Id && a.AvailablePermissionId == permString &&
                            a.AdministratorId == admin.Id).Any())
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("Permission already assigned to this administrator in this partition",
                            new[] {"PartitionId", "AdministratorId", "Permission"}));
                }

                admin.PartitionPrivileges.Add(new AdministratorPartitionPrivilege
                {
                    Administrator = admin,
                    AvailablePermissionId = permString,
                    Partition = partition
                });

                // Invalidate all logins
                IOC.R<ILinkingCachedDataManager>().Triggers.ClearAllLogin(session);

                // The log entry is given the request's enum value, not permString.
                AdminLogFactory.AdministratorPermissionActivity(db, ActivityType.Add, session, request.Permission,
                    admin);

                db.SaveChanges();

                return new AddPrivilegeResponse();
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Remove a privilege from an administrator")]
        [ServiceReturnType(typeof (RemovePrivilegeResponse))]
        public object Put(RemovePrivilege request)
        {
            IAdminSession session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var admin = db.Administrators.Cast<Administrator>().Where(a => a.Id == request.AdministratorId)
                    .BindCustomer(session.CustomerId).FilterSoftDeleted().FirstOrDefault();

                if (admin == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Administrator Found", new[] {"AdministratorId"}));
                }

                var partition =
                    db.Partitions.Cast<Partition>().Where(
                        p => p.Id == request.PartitionId && p.CustomerId == session.CustomerId && p.DeletedOn == null)
                        .BindCustomer(session.CustomerId).FirstOrDefault();
                if (partition == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Partition Found", new[] {"PartitionId"}));
                }

                var permString = request.Permission.ToString();

                // The row is found by partition, permission name and administrator; a missing row
                // is reported as a validation error rather than treated as already removed.
                AdministratorPartitionPrivilege permission =
                    db.AdministratorPartitionPrivileges.Where(
                        a =>
                            a.PartitionId == partition.Id && a.AvailablePermissionId == permString &&
                            a.AdministratorId == admin.Id)
                        .FirstOrDefault();
                if (permission != null)
                {
                    // Remove only marks the row in the context; it leaves the database at
                    // SaveChanges below, after the log entry is recorded.
                    db.AdministratorPartitionPrivileges.Remove(permission);
                }
                else
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("Permission is not assigned to this administrator in this partition",
                            new[] {"PartitionId", "AdministratorId", "Permission"}));
                }

                // Invalidate all logins
                IOC.R<ILinkingCachedDataManager>().Triggers.ClearAllLogin(session);

                AdminLogFactory.AdministratorPermissionActivity(db, ActivityType.Delete, session, request.Permission,
                    admin);

                db.SaveChanges();

                return new RemovePrivilegeResponse();
            }
        }

        [ServiceMethodDescription("Update an administrator")]
        [ServiceReturnType(typeof (UpdateAdministratorResponse))]
        public object Put(UpdateAdministrator request)
        {
            IAdminSession session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Find the administrator account to update
                var administrator = db.Administrators.Cast<Administrator>().Where(a => a.Id == request.Id)
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                // Unlike most handlers here, a missing, foreign or soft-deleted administrator
                // throws instead of returning a validation error.
                if (administrator == null)
                {
                    throw new InvalidOperationException("Administrator Not Found");
                }

                //Access Denied. Not an admin and trying to modify an account thats not thier own

                if (request.Id != session.AdministratorId && !session.IsSysAdmin)
                        {
                    // Reached when a non system administrator targets another account in the same
                    // customer; an Id outside the customer has already thrown above.
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("Access Denied. Non system administrators cannot changes other administrators accounts"));
                }

                // Even on their own record, non system administrators may not send a SystemAdmin
                // property at all, whatever its value.
                if (request.Properties.Where(a=> a.Name== "SystemAdmin").Any() && !session.IsSysAdmin)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("Access Denied. Non system administrators cannot change the sys admin property"));
                }

                // Bind the changes
                ModelBinder.Bind(administrator, request.Properties, db, ModelBinderCustomCheck<Administrator>.Create(
                    a => a.SystemAdmin, ValidateSysAdminChange));

                // Invalidate all logins
                IOC.R<ILinkingCachedDataManager>().Triggers.ClearAllLogin(session);

                // FindChanges runs after Bind, so changes it reports from the context for this Id
                // include the freshly bound properties.
                AdminLogFactory.AdministratorActivity(db, ActivityType.Modify, session,
                    administrator, FindChanges<Administrator, int>(db, administrator.Id, (a) => a.Entity.Id));

                // Save
                if (Validate(administrator))
                {
                    // SaveChanges returns the number of entries written, which is passed back as
                    // Changes.
                    int changes = db.SaveChanges();

                    return new UpdateAdministratorResponse {Changes = changes, Id = request.Id};
                }

                // When Validate fails, null is returned without saving, and the bound changes are
                // dropped when the context is disposed.
                return null;
            }
        }

        [ServiceMethodDescription("Change an administrator password")]
        [ServiceReturnType(typeof (ChangePasswordResponse))]
        public object Put(ChangePassword request)
        {
            IAdminSession session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // Find the administrator account to update
                Administrator administrator = db.Administrators.Cast<Administrator>().Where(a => a.Id == request.Id)
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (administrator == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Administrator Found", new[] {"Id"}));
                }

                // LDAP accounts have no local password to replace, so the request is refused
                // before any ownership check.
                if (administrator.AuthenticationMethod == AuthenticationMethod.Ldap)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("Password resets are not supported for ldap users"));
                }

                // Because this runs after the lookup, a non system administrator naming another Id
                // in the same customer gets this error, while an Id outside the customer gets "No
                // Administrator Found".
                if (administrator.Id != session.AdministratorId && !session.IsSysAdmin)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("Only System Admins can change other administrators passwords"));
                }

                // Every change draws a new salt, so the stored salt and encrypted password are
                // always replaced together.
                int saltValue = CyvonixSecurityProvider.GetSalt();

                administrator.Credentials.SetPassword(CyvonixSecurityProvider.Encrypt(request.Password, saltValue));

                administrator.Credentials.Salt = saltValue;

                AdminLogFactory.AdministratorActivity(db, ActivityType.ChangePassword, session,
                    administrator);

                db.SaveChanges();

                return new ChangePasswordResponse();
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Delete an administrator")]
        [ServiceReturnType(typeof (DeleteAdministratorResponse))]
        public object Delete(DeleteAdministrator request)
        {
            IAdminSession session = AdminSession;

            // Self-deletion is refused before any database work, and as an exception rather than a
            // validation result.
            if (request.Id == session.AdministratorId)
            {
                throw new InvalidOperationException("You Cannot Deleted Your Own Account");
            }

            using (var db = new MainDatabaseContext(session))
            {
                Administrator admin =
                    db.Administrators.FilterSoftDeleted().BindCustomer(session.CustomerId).Where(a => a.Id == request.Id).FirstOrDefault();

                if (admin == null)
                {
                    return ReturnValidationError(Request, Response, request,
                        new ValidationResult("No Administrator Found", new[] { "Id" }));
                }

                // A system administrator can be deleted only while another live system
                // administrator in the customer remains: with sysadmins A and B, A can be deleted,
                // after which B is the last one and is protected.
                if (admin.SystemAdmin)
                {
                    if (!db.Administrators.BindCustomer(session.CustomerId).FilterSoftDeleted().Where(a => a.Id != admin.Id && a.SystemAdmin == true).Any())
                    {
                        return ReturnValidationError(Request, Response, request,
                            new ValidationResult("Cannot delete the last system administrator account", new[] { "Id" }));
                    }
                }

                // The record is marked through DoSoftDelete; no Remove call is made on the set.
                admin.DoSoftDelete();

                AdminLogFactory.AdministratorActivity(db, ActivityType.Delete, session, admin);

                db.SaveChanges();

                return new DeleteAdministratorResponse();
            }
        }
    
        [ServiceMethodDescription("Get notification settings for an administrator")]
        [ServiceReturnType(typeof(GetNotificationSettingsResponse))]
        public object Get(GetNotificationSettings request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Left outer join: every default setting type is kept, and the caller's own row,
                // when present, overrides IsAlert, ShouldEmail and LiveCamera. A default with
                // ShouldEmail true and an override with false gives false; with no override it
                // gives true. Types from 700 through 899 are excluded.
                var allSettings = (from dns in db.DefaultNotificationSettings.Where(d => d.NotificationTypeVal < 700 || d.NotificationTypeVal >= 900)
                                  join cmns in db.NotificationSettings.Where(a => a.AdministratorId == session.AdministratorId)
                                  on dns.NotificationTypeVal equals cmns.NotificationTypeVal
                                  into subList
                                  from cm in subList.DefaultIfEmpty()
                                   select new
                                    {
                                        // After materializing, the database Name is replaced by
                                        // the description of the NotificationType member with the
                                        // same integer value; a type with no such member, or a
                                        // null or empty description, is dropped by the
                                        // IsNullOrEmpty filter. Category always comes from the
                                        // default row.
                                        NotificationTypeVal = dns.NotificationTypeVal,
                                        IsAlert = cm == null ? dns.IsAlert : cm.IsAlert,
                                        ShouldEmail = cm == null ? dns.ShouldEmail : cm.ShouldEmail,
                                        LiveCameras = cm == null ? dns.LiveCamera : cm.LiveCamera,
                                        Name = dns.Name,
                                        Category = dns.Category,
                                    }).ToList() // Materialize the query to run extensions methods like FirstOrDefault
                                     .Select(a => new
                                        {
                                            NotificationTypeVal = a.NotificationTypeVal,
                                            IsAlert = a.IsAlert,
                                            ShouldEmail = a.ShouldEmail,
                                            LiveCameras = a.LiveCameras,
                                            Name = Enum.GetValues(typeof (NotificationType))
                                                            .Cast<NotificationType>()
                                                            .Where(s => (int) s == a.NotificationTypeVal)
                                                            .Select(s => s.GetDescriptionForEnum()).FirstOrDefault(),
                                           Category = a.Category
                                        }).Where(a => !String.IsNullOrEmpty(a.Name)).OrderBy(a => a.Category).ThenBy(a => a.Name);


                // Loads only the calling administrator's templates, with their Entries; the query
                // runs at ToList below, still inside the using block.
                var monitoringTemplates = db.MonitoringTemplates.Where(a=> a.AdministratorId == session.AdministratorId).IncludeProperties("Entries");




                // Settings become a dictionary keyed by Category. Ordering is applied before
                // GroupBy, which keeps element order within each group, so every list is sorted by
                // Name.
                return new GetNotificationSettingsResponse
                {
                    Settings = allSettings.Select(a => new NotificationSetting
                    {
                        AdministratorId = session.AdministratorId,
                        IsAlert = a.IsAlert,
                        NotificationTypeVal = a.NotificationTypeVal,
                        ShouldEmail = a.ShouldEmail,
                        LiveCamera = a.LiveCameras,
                        Name = a.Name,
                        Category = a.Category
                    }).OrderBy(a => a.Category).ThenBy(a => a.Name).GroupBy(a => a.Category).ToDictionary(a => a.Key, a => a.ToList()),
                    MonitoringTemplates = monitoringTemplates.ToList()

                };
            }
        }

        
        [ServiceMethodDescription("Delete a monitoring template from the current administrator")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteMonitoringTemplate request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // The template is searched only within the caller's own collection, so an Id
                // belonging to another administrator reads as not found; First throws if the
                // session's administrator row is missing.
                var template =
                    db.Administrators.IncludeProperties("MonitoringTemplates", "MonitoringTemplates.Entries").Where(a => a.Id == session.AdministratorId).First().MonitoringTemplates
                        .Where(a => a.Id == request.Id)
                        .FirstOrDefault();

                if (template == null)
                {
                    // The ValidationResult itself is returned as the response object here rather
                    // than going through ReturnValidationError.
                    return new ValidationResult("Monitoring Template Not Found", new[] { "Id" });
                }

                db.MonitoringTemplates.Remove(template);

                db.SaveChanges();

                // template.Id is read from the in-memory object after the row is removed.
                return new GenericDeleteResponse {Id = template.Id};
            }
        }

        [ServiceMethodDescription("Add monitoring template to current administrator")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddMonitoringTemplate request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var admin =
                    db.Administrators.IncludeProperties("MonitoringTemplates", "MonitoringTemplates.Entries").Where(a => a.Id == session.AdministratorId).First();

                // Each requested entry's NotificationType enum is stored as its integer value.
                var newTemplate = new AdministratorMonitoringTemplate
                {
                    Name = request.Name,
                    Entries = request.Entries.Select(a => new AdministratorMonitoringTemplateEntry
                    {
                        NotificationType = (int) a.NotificationType,
                        ShowImage = a.ShowImage,
                        ShowVideo = a.ShowVideo
                    }).ToList()
                };

                // The template goes into the administrator's collection and into the set; the
                // context tracks it as one entity and inserts it once at SaveChanges.
                admin.MonitoringTemplates.Add(newTemplate);
                db.MonitoringTemplates.Add(newTemplate);

                db.SaveChanges();

                // The new Id is available only after SaveChanges.
                return new GenericAddResponse {Id = newTemplate.Id};
            }
        }

        [ServiceMethodDescription("Add monitoring template to current administrator")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateMonitoringTemplate request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var admin =
                    db.Administrators.IncludeProperties("MonitoringTemplates", "MonitoringTemplates.Entries").Where(a => a.Id == session.AdministratorId).First();

                // Only templates in the caller's own collection can be updated; any other Id gets
                // the not-found result.
                var template = admin.MonitoringTemplates.Where(a => a.Id == request.Id).FirstOrDefault();

                if (template == null)
                {
                    return new ValidationResult("Monitoring Template Not Found", new[] {"Id"});
                }

                template.Name = request.Name;

                // Clear out the entries

                foreach (var entry in template.Entries.ToList())
                {
                    // ToList takes a snapshot first, so removing entries from the collection does
                    // not disturb the loop that walks it.
                    template.Entries.Remove(entry);
                }

                // Add new entries
                foreach (var entry in request.Entries.Select(a => new AdministratorMonitoringTemplateEntry
                {
                    NotificationType = (int) a.NotificationType,
                    ShowImage = a.ShowImage,
                    ShowVideo = a.ShowVideo
                }))
                {
                    // Entries are replaced wholesale rather than matched, so resending the same
                    // entries still removes and re-adds all of them.
                    template.Entries.Add(entry);
                }

                db.SaveChanges();

                return new GenericUpdateResponse {Id = template.Id};
            }
        }

        [ServiceMethodDescription("Change administrator notification settings")]
        [ServiceReturnType(typeof(GetNotificationSettingsResponse))]
        public object Post(ChangeAdminNotificationSetting request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Upsert: the caller's row for this type is updated, or created on first change.
                // From then on that row overrides the default in the join used by
                // GetNotificationSettings.
                var setting = db.NotificationSettings
                    .Where(
                        a => a.AdministratorId == session.AdministratorId && a.NotificationTypeVal == request.NotificationTypeVal)
                    .FirstOrDefault();

                if (setting == null)
                {
                    //If no setting is found, generate one
                    setting = new NotificationSetting
                        {
                            AdministratorId = session.AdministratorId,
                            NotificationTypeVal = request.NotificationTypeVal
                        };

                    db.NotificationSettings.Add(setting);
                }


                // All three flags are overwritten together, so a client changing one must also
                // send the current values of the other two.
                setting.ShouldEmail = request.ShouldEmail;
                setting.IsAlert = request.IsAlert;
                setting.LiveCamera = request.LiveCamera;

                db.SaveChanges();
            }

            return new ChangeAdminNotificationSettingResponse();
        }

        /// <summary>
        /// Registered with ModelBinder for the SystemAdmin property in UpdateAdministrator. The
        /// incoming value may be null, a string or a bool, and a non-Success result refuses the
        /// change.
        /// </summary>
        private ValidationResult ValidateSysAdminChange(MainDatabaseContext db, Administrator record,
            System.Reflection.PropertyInfo property, object value)
        {
            var session = AdminSession;
            bool isSysAdmin = false;
            // null counts as false. A string goes through bool.Parse, which accepts "true" or
            // "False" in any case and throws FormatException on other text; any other value is
            // cast to bool.
            if (value == null)
            {
                isSysAdmin = false;
            }
            else if (value.GetType() == typeof(string))
            {
                isSysAdmin = bool.Parse(value.ToString());
            }
            else
            {
                isSysAdmin = (bool) value;
            }


            // A non system administrator is refused whatever the value.
            if (!(session.IsSysAdmin))
            {
                return new ValidationResult("Access Denied.  Only system administrators may promote or demote other system administrators", new[] {"SystemAdmin"});
            }

            // Demotion requires another live system administrator in the customer besides this
            // record; promotion has no such check. With a single sysadmin, setting its flag to
            // false is refused.
            if (!isSysAdmin)
            {
                if (!db.Administrators.FilterSoftDeleted().BindCustomer(session.CustomerId).Where(a => a.SystemAdmin == true && a.Id != record.Id).Any())
                {
                    return new ValidationResult("Cannot remove sysadmin privilege the last system administrator account", new[] { "Id" });
                }
           }

            return ValidationResult.Success;
        }
    }
}
