/*
 * Describes the input for adding a door. It holds name, description and Aperio address, time zone
 * and holiday group ids, and the parent panel id. It also has optional indexes and names for the
 * inside and outside readers, and a Validate method returning DataAnnotations results.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db
{
    public interface IAddDoor
    {
        byte AperioAddress { get; set; }
        string Description { get; set; }
        int DoorTimeZoneId { get; set; }
        int HolidayTimeZoneGroupId { get; set; }
        int? IndexOnPanel { get; set; }
        string InsideReaderDescription { get; set; }
        int? InsideReaderIndexOnPanel { get; set; }
        string InsideReaderName { get; set; }
        string Name { get; set; }
        string OutsideReaderDescription { get; set; }
        bool OutsideReaderEnabled { get; set; }
        int? OutsideReaderIndexOnPanel { get; set; }
        string OutsideReaderName { get; set; }
        int ParentPanelId { get; set; }

        IEnumerable<ValidationResult> Validate(ValidationContext validationContext);
    }
}
