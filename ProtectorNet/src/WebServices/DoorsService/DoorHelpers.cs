/*
 * Builds a door for a panel in stages. The request is rejected at the first failed check.
 * Otherwise the inside reader, the optional outside reader and the door are created, each reader
 * addition is logged, and all of them are added to the context. Every check runs before any entity
 * is created, so a thrown ValidationErrorException leaves the context untouched, and saving is
 * left to the caller.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Data;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Creates a managed door with its inside and, when enabled, outside reader on a door panel.
    /// </summary>
    public static class DoorHelpers
    {
        /// <summary>
        /// Adds the door and its readers to the context without saving. Throws
        /// ValidationErrorException when the request is invalid, a time zone or holiday group is
        /// not in the panel's partition, or a door or reader port on the panel is already used.
        /// </summary>
        public static Door AddDoor(IAdminSession session, MainDatabaseContext db, Customer customer, DoorPanel parentPanel, IAddDoor request)
        {
            // A null result from Validate is read as no errors, and all validation errors are
            // thrown together rather than one at a time.
            var errors = (request.Validate(new ValidationContext(request, null, null)) ?? new ValidationResult[0]).ToList();
            if (errors.Any())
                throw new ValidationErrorException(errors.ToArray());

            // Both lookups skip soft-deleted rows and require the panel's partition, so an id from
            // another partition fails just like an unknown one.
            var timeZone = db.DoorTimeZones.FilterSoftDeleted().Where(a => a.Id == request.DoorTimeZoneId && a.PartitionId == parentPanel.PartitionId).FirstOrDefault();
            if (timeZone == null)
                throw new ValidationErrorException(new ValidationResult("Invalid Door Time Zone Specified", new[] { "DoorTimeZoneId" }));

            var holidayGroup = db.HolidayDoorGroups.FilterSoftDeleted().Where(a => a.Id == request.HolidayTimeZoneGroupId && a.PartitionId == parentPanel.PartitionId).FirstOrDefault();
            if (holidayGroup == null)
                throw new ValidationErrorException(new ValidationResult("Invalid Holiday Group Specified", new[] { "HolidayTimeZoneGroupId" }));

            // Only live Door entries count, so other DoorBase kinds on the panel do not block an
            // index. A null collection is treated as empty.
            var doors = (parentPanel.Doors ?? new List<DoorBase>()).OfType<Door>().Where(a => a.DeletedOn == null).ToList();
            if (doors.Any(a => a.IndexOnPanel == request.IndexOnPanel))
                throw new ValidationErrorException(new ValidationResult("A door already exists at this panel location", new[] { "IndexOnPanel" }));

            var readers = (parentPanel.Readers ?? new List<Reader>()).Where(a => a.DeletedOn == null).ToList();
            if (readers.Any(a => a.IndexOnPanel == request.InsideReaderIndexOnPanel))
                throw new ValidationErrorException(new ValidationResult("A reader already exists at this reader port", new[] { "InsideReaderIndexOnPanel" }));
            // The outside port is checked only when that reader is enabled, so its index is
            // ignored otherwise.
            if (request.OutsideReaderEnabled && readers.Any(a => a.IndexOnPanel == request.OutsideReaderIndexOnPanel))
                throw new ValidationErrorException(new ValidationResult("A reader already exists at this reader port", new[] { "OutsideReaderIndexOnPanel" }));

            var door = new Door(customer, parentPanel, timeZone, holidayGroup, request.Name, request.Description, request.IndexOnPanel.Value, request.AperioAddress);
            // A missing reader index becomes 0 through GetValueOrDefault.
            door.InsideReader = new Reader(customer, parentPanel, request.InsideReaderName, request.InsideReaderDescription, request.InsideReaderIndexOnPanel.GetValueOrDefault());
            db.Readers.Add(door.InsideReader);
            AdminLogFactory.ReaderActivity(db, ActivityType.Add, session, door.InsideReader, null);
            if (request.OutsideReaderEnabled)
            {
                door.OutsideReader = new Reader(customer, parentPanel, request.OutsideReaderName, request.OutsideReaderDescription, request.OutsideReaderIndexOnPanel.GetValueOrDefault());
                db.Readers.Add(door.OutsideReader);
                AdminLogFactory.ReaderActivity(db, ActivityType.Add, session, door.OutsideReader, null);
            }
            // The door goes in last, after its readers. Only the readers get an admin log entry
            // here.
            db.AllDoors.Add(door);
            return door;
        }
    }
}
