/*
 * Paged area listing, either for one site or across all areas, with an optional partition filter.
 * Each result is an AreaResponse carrying the site name and partition id.
 */
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AreasService
{
    /// <summary>
    /// Calls on the /api/Areas route leave SiteId null, which gives the unscoped listing.
    /// </summary>
    [Route("/api/Sites/{SiteId}/Areas", "GET")]
    [Route("/api/Areas", "GET")]
    public class QueryArea : PermissionBasedGenericPagedRequest<AreaResponse>
    {
        public int? PartitionId { get; set; }
        public int? SiteId { get; set; }

        /// <summary>
        /// Passes Manage_Sites to the permission-based base request.
        /// </summary>
        public QueryArea() : base(Db.Permissions.Manage_Sites) { }
    }

    public class AreaResponse 
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int AreaNumber { get; set; }
        public int SiteId { get; set; }
        public int PartitionId { get; set; }
        public string Site { get; set; }
    }
}
