/*
 * Provides two updates for an existing door time zone. Each first loads the zone by id, limited to
 * partitions the session can manage and to records that are not soft-deleted. One path binds a bag
 * of properties onto the record through ModelBinder, checking Name for uniqueness, logs the
 * changes, validates and saves. The other replaces the zone's whole list of time spans. Both
 * return the SaveChanges count and the id, or null when Validate rejects the record.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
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
        [ServiceMethodDescription("Update a specific door time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateDoorTimeZones request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                DoorTimeZone record = db.DoorTimeZones
                    .Where(p => p.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Door_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (record == null)
                {
                    return
                        ReturnValidationError(Request, Response, request,
                            new System.ComponentModel.DataAnnotations.ValidationResult(
                            "No Door Time Zone Found"));
                }
                // Binding writes the requested property values onto the tracked record;
                // ValidateUniqueName is attached to the Name property only.
                ModelBinder.Bind(record, request.Properties, db,
                    ModelBinderCustomCheck<DoorTimeZone>.Create(g => g.Name, ValidateUniqueName));
                // Logging runs after binding and before saving, while the bound values are still
                // unsaved changes in the context.
                AdminLogFactory.DoorTimeZoneActivity(db, ActivityType.Modify, session, record,
                    FindChanges<DoorTimeZone, int>(db, record.Id, p => p.Entity.Id));

                // On a failed Validate nothing is saved, and the bound values are discarded with
                // the context.
                if (Validate(record))
                {
                    int changes = db.SaveChanges();
                    return new GenericUpdateResponse() { Changes = changes, Id = request.Id };
                }
                return null;
            }
        }
        /// <summary>
        /// Name check used during binding: a null or non-string value passes. The new name is
        /// lowercased and compared with live zones in the record's own partition. Example: with
        /// zone 7 named "dock" in partition 2, renaming zone 5 of partition 2 to "Dock" fails,
        /// while renaming it to "DOCK" in partition 3 passes.
        /// </summary>
        private ValidationResult ValidateUniqueName(MainDatabaseContext db, DoorTimeZone record, PropertyInfo property, object value)
        {
            string newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // The record being edited is excluded, so sending its current name back does not
                // count as in use.
                if (db.DoorTimeZones.Any(p => p.Id != record.Id && p.PartitionId == record.PartitionId && p.DeletedOn == null && p.Name.ToLower() == newName))
                {
                    return new ValidationResult("The Name specified is already in use", new[] { "Name" });
                }
            }
            return ValidationResult.Success;
        }

        [RequiresAccessToAnyPartition(Permissions.Manage_Door_TimeZones)]
        [ServiceMethodDescription("Update timespans within a door time zone")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateTimeSpans request)
        {
            IAdminSession session = AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                DoorTimeZone record = db.DoorTimeZones.Include("TimeSpans")
                    .Where(p => p.Id == request.Id)
                    .FilterByPartitionAccess(session, Permissions.Manage_Door_TimeZones)
                    .FilterSoftDeleted()
                    .FirstOrDefault();
                if (record == null)
                {
                    return
                        ReturnValidationError(Request, Response, request,
                            new System.ComponentModel.DataAnnotations.ValidationResult(
                            "No Door Time Zone Found"));
                }
                // ToList takes a snapshot, so marking spans for deletion does not change the
                // collection being walked; removing them through DoorTimeSpans deletes the rows
                // rather than only unlinking them.
                foreach (var ts in record.TimeSpans.ToList())
                {
                    db.DoorTimeSpans.Remove(ts);
                }
                record.TimeSpans.Clear();
                // The request list fully replaces the old spans; an empty list leaves the zone
                // with none.
                foreach (var ts in request.TimeSpans)
                {
                    record.TimeSpans.Add(new ProtectorNet.Db.DoorTimeSpan(ts.DayOfWeek, ts.StartTime, ts.StopTime, ts.Mode));
                }
                if (Validate(record))
                {
                    int changes = db.SaveChanges();
                    return new GenericUpdateResponse() { Changes = changes, Id = request.Id };
                }
                return null;
            }
        }
    }
}
