/*
 * Exposes authenticated HTTP endpoints for listing, finding, adding, updating and soft-deleting
 * sites, along with the request types that map each route to a handler. Each handler opens its own
 * MainDatabaseContext from the admin session. The query, find, update and delete handlers narrow
 * Sites to rows the administrator may reach for a permission and that are not soft-deleted. Each
 * handler returns either a result or a validation error that names the offending field. Writes add
 * an admin log entry on the same context before one SaveChanges, so the log entry and the data
 * change are saved together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.Data;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.SitesService
{
    [Authenticate]
    [ServiceDescription("Sites Service", "Manage sites within your system")]
    public class SitesService : HCServiceBase
    {

        [ServiceMethodDescription("Query sites")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Sites)]
        [ServiceReturnType(typeof(GenericPagedResponse<Site>))]
        public object Get(QuerySite request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Partition access is checked before the optional client filter, so a filter can
                // only narrow the sites the caller may already see.
                var query = db.Sites.FilterByPartitionAccess(session, Permissions.Manage_Sites).FilterSoftDeleted()
                              .OptionalFilter(request.Filter);
                if (request.PartitionId.HasValue)
                {
                    // The nullable value is copied into a local, so the query expression compares
                    // against a plain int.
                    var pId = request.PartitionId.Value;
                    query = query.Where(a => a.PartitionId == pId);
                }
                // Results are sorted by Name ascending by default.
                return DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [ServiceMethodDescription("Query sites definitions by privilege")]
        [ServiceReturnType(typeof(GenericPagedResponse<SiteDefinition>))]
        public object Get(QuerySiteByPrivilege request)
        {
            var session = AdminSession;
            // When no permission comes in the route, the caller is checked against Manage_Sites.
            // Access is enforced only by the partition filter below, using whichever permission
            // applies.
            var permission = request.Permission ?? Permissions.Manage_Sites;
            using (var db = new MainDatabaseContext(session))
            {
                // Each site is projected to a SiteDefinition that carries only its panel ids
                // rather than the panel entities. The later PartitionId filter therefore runs on
                // the projected property.
                var query = db.Sites.FilterByPartitionAccess(session, permission).FilterSoftDeleted().OptionalFilter(request.Filter)
                              .Select(a => new SiteDefinition {Id = a.Id, Name = a.Name, Description = a.Description, Panels = a.Panels.Select(b => b.Id).ToList(), PartitionId = a.PartitionId});
                if (request.PartitionId.HasValue)
                {
                    var pId = request.PartitionId.Value;
                    query = query.Where(a => a.PartitionId == pId);
                }
                return DefaultProjectedPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Sites)]
        [ServiceMethodDescription("Find a specific site")]
        [ServiceReturnType(typeof(GenericFindResponse<Site>))]
        public object Get(FindSite request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // The Id filter and the access filter are applied together, so a missing site and
                // a site the caller cannot reach both produce the same "No Site Found" error.
                var site =
                    db.Sites.Where(a => a.Id == request.Id).FilterByPartitionAccess(session, Permissions.Manage_Sites).FilterSoftDeleted()
                      .FirstOrDefault();
                if (site == null)
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult("No Site Found", new[] { "Id" }));
                return new GenericFindResponse<Site>(site);
            }
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Sites)]
        [ServiceMethodDescription("Delete a site")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteSite request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // Panels and Areas are loaded eagerly because the checks and the loop below read
                // both collections.
                var site =
                    db.Sites.Where(a => a.Id == request.Id).FilterByPartitionAccess(session, Permissions.Manage_Sites).IncludeProperties("Panels", "Areas")
                      .FilterSoftDeleted()
                      .FirstOrDefault();
                if (site == null)
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult("No Site Found", new[] { "Id" }));
                // Only panels with no DeletedOn value count. Soft-deleted panels do not block
                // deletion of the site.
                if (site.Panels.Where(a => a.DeletedOn == null).Any())
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult(
                                                     "Cannot delete a site with configured panels. Please delete all of the panels in this site and try again"));
                }
                // Every area of the site is soft-deleted, including the default area created when
                // the site was added, before the site itself is marked deleted.
                foreach (var item in site.Areas)
                {
                    item.DoSoftDelete();
                }
                site.DoSoftDelete();
                // The log entry is added before SaveChanges, so it is committed in the same save
                // as the soft deletes.
                AdminLogFactory.SiteActivity(db, ActivityType.Delete, session, site);
                db.SaveChanges();
                
                return new GenericDeleteResponse();
            }
        }

        [ServiceMethodDescription("Add a site")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Sites)]
        public object Post(AddSite request)
        {
            // Privilege rows store the permission as a string, so the enum is converted once here
            // for the comparisons below.
            var perm = Permissions.Manage_Sites.ToString();
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // The duplicate-name check spans all non-deleted sites of the customer, not just
                // the target partition. It is case-insensitive: "Lobby" conflicts with an existing
                // "LOBBY".
                if (db.Sites.FilterSoftDeleted().BindCustomer(session.CustomerId).Where(a => a.Name.ToLower() == request.Name.ToLower()).Any())
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult("A Site with this name already exist", new[] { "Name" }));
                }
                // The time zone must equal the StandardName of an installed system time zone.
                // Matching uses string equality, so case must match exactly.
                if (!TimeZoneInfo.GetSystemTimeZones().Where(a => a.StandardName == request.TimeZone).Any())
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult("Invalid Time Zone Specified", new[] {"TimeZone"}));
                }
                db.AdministratorPartitionPrivileges.Where(p => p.AdministratorId == session.AdministratorId && p.AvailablePermissionId == perm && p.PartitionId == request.PartitionId).Any();
                // The partition must be non-deleted and belong to the caller's customer. In
                // addition, the caller must be a system admin or hold a privilege row granting
                // Manage_Sites on that exact partition.
                Partition partition =
                    db.Partitions.FilterSoftDeleted().BindCustomer(session.CustomerId).Where(p => p.Id == request.PartitionId &&
                                                                                                  (session.IsSysAdmin ||
                                                                                                   p.PartitionPrivileges.Where(a => a.AdministratorId == session.AdministratorId && a.AvailablePermissionId == perm).Any())).FirstOrDefault();
                if (partition == null)
                {
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult("Invalid Partition Specified", new[] { "PartitionId" }));
                }
                // The Customer is loaded with First, which expects the session's customer to
                // exist.
                var site = new Site(request.Name, request.Description, request.TimeZone) { Partition = partition, Customer = db.Customers.Where(a=> a.Id == session.CustomerId).First() };
                // Each new site gets a default "No Area" area in the same partition, created
                // together with the site.
                var area = new Area("No Area", 0, "Represents the area outside user defined anti-passback areas") {Partition = site.Partition, Site = site};
                // Both entities are added to the context and written by the single SaveChanges
                // below.
                db.Areas.Add(area);
                db.Sites.Add(site);
                AdminLogFactory.SiteActivity(db, ActivityType.Add, session, site);
                db.SaveChanges();
                // site.Id is read only after SaveChanges, once the saved row's key is available.
                return new GenericAddResponse() { Id = site.Id };
            }
        }
        
        [ServiceMethodDescription("Update a site")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [RequiresAccessToAnyPartition(Permissions.Manage_Sites)]
        public object Put(UpdateSite request)
        {
            var session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var site =
                    db.Sites.Where(a => a.Id == request.Id).FilterByPartitionAccess(session, Permissions.Manage_Sites).FilterSoftDeleted
                      ().FirstOrDefault();
                if (site == null)
                    return ReturnValidationError(Request, Response, request,
                                                 new ValidationResult("No Site Found", new[] {"Id"}));
               
                
                // Bind copies the client-supplied property values onto the loaded site. Any change
                // to Name is also checked by ValidateUniqueName.
                site.Bind(request.Properties, db, ModelBinderCustomCheck<Site>.Create(a => a.Name, ValidateUniqueName));
                // FindChanges runs before SaveChanges, while the context can still compare the
                // bound values with the stored ones for the log entry.
                AdminLogFactory.SiteActivity(db, ActivityType.Modify, session, site, FindChanges<Site, int>(db, site.Id, a => a.Entity.Id));

                if (Validate(site))
                {
                    // The number returned by SaveChanges is passed back to the client as Changes.
                    var changes = db.SaveChanges();
                    return new GenericUpdateResponse() {Changes = changes, Id = request.Id};
                }
                return null;
            }
        }

        /// <summary>
        /// Custom binding rule for Name. A value that is null or not a string passes without a
        /// check. Otherwise the lowercased name is compared against the other non-deleted sites of
        /// the same customer and partition. Example: renaming site 5 to "Main" fails if site 7 in
        /// the same partition is named "MAIN", but passes if that site is in another partition or
        /// is soft-deleted.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, Site record,
                                                          PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // The a.Id != record.Id condition keeps the site being edited from conflicting
                // with its own current name.
                if (db.Sites.Where(a => a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).Any())
                {
                    return new ValidationResult("The Name specified is already in use by another site", new[] { "Name" });
                }

            }
            return ValidationResult.Success;
        }
    }

    [Route("/api/Sites/{Id}", "GET")]
    public class FindSite : GenericFindRequest
    {
        
    }

    /// <summary>
    /// The Permission route segment fills the base request's permission. When it is absent, the
    /// handler falls back to Manage_Sites.
    /// </summary>
    [Route("/api/Sites/ByPrivilege/{Permission}", Verbs = "GET")]
    [Route("/api/Partitions/{PartitionId}/Sites/ByPrivilege/{Permission}", Verbs = "GET")]
    public class QuerySiteByPrivilege : PermissionBasedGenericPagedRequest<Site>
    {
        public int? PartitionId { get; set; }
        /// <summary>
        /// Manage_Sites is passed to the base as the default permission for this request.
        /// </summary>
        public QuerySiteByPrivilege()
            : base(Permissions.Manage_Sites)
        {
        }
    }

    [Route("/api/Sites", "GET")]
    [Route("/api/Partitions/{PartitionId}/Sites", "GET")]
    public class QuerySite : PermissionBasedGenericPagedRequest<Site>
    {
        public int? PartitionId { get; set; }
        /// <summary>
        /// Manage_Sites is passed to the base as the permission this query is checked against.
        /// </summary>
        public QuerySite()
            : base(Permissions.Manage_Sites)
        {
        }
    }


    /// <summary>
    /// Both routes bind to the same request. Without an {Id} segment, the Id must be supplied some
    /// other way for a site to be found.
    /// </summary>
    [Route("/api/Sites", "DELETE")]
    [Route("/api/Sites/{Id}", "DELETE")]
    public class DeleteSite : GenericDeleteRequest
    {
    }
    [Route("/api/Sites/{Id}", "PUT")]
    public class UpdateSite : GenericUpdateRequest
    {
    }
    [Route("/api/Sites", "POST")]
    public class AddSite : IRequestASpecificPartition 
    {
        /// <summary>
        /// Post checks this partition against the caller's privileges and returns "Invalid
        /// Partition Specified" when the check fails.
        /// </summary>
        [Required]
        [Description("Unique id of the associated partition")]
        public int PartitionId { get; set; }
        /// <summary>
        /// The name must be 2 to 64 characters long and contain none of the listed characters.
        /// Uniqueness is checked separately in Post.
        /// </summary>
        [Required]
        [StringLength(64, MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("Site_Name_Description")]
        [PlaceHolder("Site_Name_PlaceHolder")]
        [Display(Name = "Site_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Name { get; set; }

        /// <summary>
        /// The description is optional, at most 255 characters, and bans the same characters as
        /// Name.
        /// </summary>
        [StringLength(255)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("Site_Description_Description")]
        [PlaceHolder("Site_Description_PlaceHolder")]
        [Display(Name = "Site_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Description { get; set; }

        /// <summary>
        /// Only presence is checked here. Post validates the value against the system time zones.
        /// </summary>
        [Required]
        [FieldDescription("Site_TimeZone_Description")]
        [Display(Name = "Site_TimeZone_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string TimeZone { get; set; }
    }

    /// <summary>
    /// Lightweight site shape returned by the by-privilege query, with panels reduced to their ids.
    /// </summary>
    public class SiteDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<int> Panels { get; set; }
        public int PartitionId { get; set; }
    }
}
