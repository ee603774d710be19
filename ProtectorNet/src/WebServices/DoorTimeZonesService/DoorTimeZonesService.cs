/*
 * Soft-deletes a door time zone found within the partitions the session can manage. The delete is
 * refused while any live door of the session's customer still points at the zone. Otherwise the
 * zone is marked deleted, the delete is logged and the change is saved.
 */
using System.Linq;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;

namespace ProtectorNet.WebServices.DoorTimeZonesService
{
    public partial class DoorTimeZonesService
    {
        [RequiresAccessToAnyPartition(Permissions.Manage_Door_TimeZones)]
        [ServiceMethodDescription("Delete a specific door time zone")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteDoorTimeZones request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                DoorTimeZone existingRule = db.DoorTimeZones
                    .Where(p => p.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Door_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();

                if (existingRule == null)
                {
                    return
                        ReturnValidationError(Request, Response, request,
                            new System.ComponentModel.DataAnnotations.ValidationResult(
                            "No Door Time Zone Found"));
                }
                // Doors are scoped with BindCustomer and FilterSoftDeleted rather than partition
                // access, so a door outside the caller's partitions still blocks the delete, while
                // deleted doors do not.
                if (db.Doors.BindCustomer(session.CustomerId).FilterSoftDeleted()
                    .Where(d => d.DoorTimeZoneId == existingRule.Id).Any())
                {
                    return
                        ReturnValidationError(Request, Response, request,
                            new System.ComponentModel.DataAnnotations.ValidationResult(
                            "Cannot delete a Door Time Zone that is in use", new []{"Id"}));
                }
                // The row stays in place with DeletedOn set, which is why the other queries filter
                // soft-deleted zones and why the name check in Add.cs ignores zones where
                // DeletedOn is set.
                existingRule.DoSoftDelete();
                AdminLogFactory.DoorTimeZoneActivity(db, ActivityType.Delete, session, existingRule, null);
                db.SaveChanges();
                return new GenericDeleteResponse();
            }
        }
    }
}
