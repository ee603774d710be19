using System;
using System.Linq;
using ProtectorNet.ByteTable;

namespace ProtectorNet
{
    public static class TableUpdateHelper
    {
        /// <summary>
        /// The table version is the time in whole seconds since 1970-01-01 UTC, so each later
        /// generation gets a higher number.
        /// </summary>
        public static uint CalculateVersionNumber(DateTime? utcTime)
        {
            return (uint)((utcTime ?? DateTime.UtcNow) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Every door panel table, in the order of its bit.
        /// </summary>
        public static IOrderedEnumerable<DoorPanelTables> GetDoorPanelTablesToUpdateInOrder()
        {
            return Enum.GetValues(typeof(DoorPanelTables)).Cast<DoorPanelTables>().OrderBy(a => a);
        }

        public static IOrderedEnumerable<ElevatorPanelTables> GetElevatorPanelTablesToUpdateInOrder()
        {
            return Enum.GetValues(typeof(ElevatorPanelTables)).Cast<ElevatorPanelTables>().OrderBy(a => a);
        }

        public static IOrderedEnumerable<IOPanelTables> GetIOPanelTablesToUpdateInOrder()
        {
            return Enum.GetValues(typeof(IOPanelTables)).Cast<IOPanelTables>().OrderBy(a => a);
        }
    }
}
