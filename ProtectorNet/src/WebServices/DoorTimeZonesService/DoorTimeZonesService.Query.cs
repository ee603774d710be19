/*
 * Returns a page of door time zones visible to the session under a chosen permission. Soft-deleted
 * zones are excluded, the request's optional filter is applied, and Name ascending is supplied as
 * the ordering.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;

namespace ProtectorNet.WebServices.DoorTimeZonesService
{
    public partial class DoorTimeZonesService : HCServiceBase
    {
        [ServiceMethodDescription("Query door time zones")]
        [ServiceReturnType(typeof(GenericPagedResponse<DoorTimeZone>))]
        public object Get(QueryDoorTimeZones request)
        {
            var session = AdminSession;
            // The caller may name another permission, which changes which partitions' zones are
            // visible; without one, Manage_Door_TimeZones is used.
            var permission = (request.Permission ?? Permissions.Manage_Door_TimeZones);
            using (var db = new MainDatabaseContext(session))
            {
                var query = db.DoorTimeZones
                    .FilterByPartitionAccess(session, permission)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);
                return DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }
    }
}
