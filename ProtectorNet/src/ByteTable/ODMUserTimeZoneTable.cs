using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.ByteTable;

namespace ProtectorNet.CommServer.Framework.Json.Tables
{
    /// <summary>
    /// One entry of a user time zone: from Hour:Min on DayOfWeek the zone with number Index is
    /// in Mode. Written by ODMUserTimeZoneTableFormatter.
    /// </summary>
    public class ODMUserTimeZoneTable : IValidatableObject
    {
        public int Index { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public int Hour { get; set; }
        public int Min { get; set; }
        public byte Mode { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return Enumerable.Empty<ValidationResult>();
        }
    }

    public class ODMUserTimeZoneTableCollection : TableCollection<ODMUserTimeZoneTable>
    {
        public ODMUserTimeZoneTableCollection() { }
        public ODMUserTimeZoneTableCollection(IEnumerable<ODMUserTimeZoneTable> data) : base(data) { }
        public ODMUserTimeZoneTableCollection(uint panelId, IEnumerable<ODMUserTimeZoneTable> data) : base(data) { }

        /// <summary>
        /// Grouped by Index and then by day, as the formatter writes them.
        /// </summary>
        public override IOrderedEnumerable<ODMUserTimeZoneTable> AsOrdered()
        {
            return this.OrderBy(a => a.Index).ThenBy(a => a.DayOfWeek).ThenBy(a => a.Hour).ThenBy(a => a.Min);
        }
    }
}
