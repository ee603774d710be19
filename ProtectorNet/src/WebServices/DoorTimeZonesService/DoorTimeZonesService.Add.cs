/*
 * Creates door time zones from an add request, one per requested partition, once the partition
 * selection passes validation. Each new zone gets its own copies of the request's time spans. A
 * name already used by a live zone in the same partition is rejected, ignoring case. Each add is
 * logged, and everything is saved in a single SaveChanges at the end.
 */
using System.Linq;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;

namespace ProtectorNet.WebServices.DoorTimeZonesService
{
    public partial class DoorTimeZonesService
    {
        [RequiresAccessToAnyPartition(Permissions.Manage_Door_TimeZones)]
        [ServiceMethodDescription("Add a door time zone")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddDoorTimeZone request)
        {
            var session = AdminSession;
            Permissions permission = Permissions.Manage_Door_TimeZones;
            permission.ToString();
            using (var db = new MainDatabaseContext(session))
            {
                // Nothing is built unless ValidatePartitionSelection accepts the requested
                // partitions for this permission; otherwise the method returns null.
                if (ValidatePartitionSelection(db, request, session, request.PartitionIds, Permissions.Manage_Door_TimeZones))
                {
                    foreach (var partId in request.PartitionIds)
                    {
                        // Names are lowercased and only live zones in the same partition count, so
                        // "Lobby" clashes with "LOBBY" there but not with a deleted zone. A clash
                        // returns before SaveChanges, so zones already queued for earlier
                        // partitions in this loop are dropped when the context is disposed.
                        if (db.DoorTimeZones
                            .Where(p => p.PartitionId == partId && p.DeletedOn == null && p.Name.ToLower() == request.Name.ToLower())
                            .Any())
                        {
                            return
                                ReturnValidationError(Request, Response, request,
                                    new System.ComponentModel.DataAnnotations.ValidationResult(
                                        "A Door Time Zone with this name already exists. Name must be unique", new[] { "Name" }));
                        }
                        DoorTimeZone newRule = new DoorTimeZone(request.Name, request.Description)
                        {
                            PartitionId = partId
                        };
                        // Each partition's zone gets its own new DoorTimeSpan objects built from
                        // the same request spans.
                        foreach (var ts in request.TimeSpans)
                        {
                            newRule.TimeSpans.Add(new ProtectorNet.Db.DoorTimeSpan(ts.DayOfWeek, ts.StartTime, ts.StopTime, ts.Mode));
                        }
                        db.DoorTimeZones.Add(newRule);
                        AdminLogFactory.DoorTimeZoneActivity(db, ActivityType.Add, session, newRule, null);
                    }
                    // A single SaveChanges commits every partition's zone and its spans together.
                    db.SaveChanges();
                    return new GenericAddResponse();
                }
                return null;
            }
        }
    }
}
