/*
 * Returns one door time zone by id, with its time spans loaded. The zone must lie in a partition
 * where the session holds Manage_Door_TimeZones and must not be soft-deleted; otherwise a
 * validation error is returned.
 */
using System.Data.Entity;
using System.Linq;
using ProtectorNet.Db;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;

namespace ProtectorNet.WebServices.DoorTimeZonesService
{
    [Authenticate]
    [ServiceDescription("Door Time Zones Service", "Manage door timezones")]
    public partial class DoorTimeZonesService : HCServiceBase
    {
        [RequiresAccessToAnyPartition(Permissions.Manage_Door_TimeZones)]
        [ServiceMethodDescription("Find a specific door time zone")]
        [ServiceReturnType(typeof(GenericFindResponse<DoorTimeZone>))]
        public object Get(FindDoorTimeZones request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                // The Include loads TimeSpans as part of this query, before the context is
                // disposed at the end of the using block, so the returned record carries its
                // spans.
                DoorTimeZone record = db.DoorTimeZones.Include("TimeSpans")
                    .Where(d => d.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Door_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                // An id that exists but is in another partition or is soft-deleted gets the same
                // "not found" error as an unknown id.
                if (record == null)
                {
                    return
                        ReturnValidationError(Request, Response, request,
                            new System.ComponentModel.DataAnnotations.ValidationResult(
                            "No Door Time Zone Found"));
                }
                return new GenericFindResponse<DoorTimeZone>(record);
            }
        }
    }
}
