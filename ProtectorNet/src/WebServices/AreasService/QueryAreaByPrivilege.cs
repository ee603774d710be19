/*
 * Paged area listing on the Permission route segment, optionally narrowed by site or partition,
 * returning Area entities directly and built on Manage_Sites.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AreasService
{
    [Route("/api/Sites/{SiteId}/Areas/ByPrivilege/{Permission}", "GET")]
    [Route("/api/Areas/ByPrivilege/{Permission}", "GET")]
    public class QueryAreaByPrivilege : PermissionBasedGenericPagedRequest<Area>
    {
        public int? SiteId { get; set; }
        public int? PartitionId { get; set; }

        public QueryAreaByPrivilege() : base(Db.Permissions.Manage_Sites) {}
    }
}
