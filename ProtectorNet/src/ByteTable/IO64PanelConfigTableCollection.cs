/*
 * Wraps IO64PanelConfigTable items for the formatter. Validation combines ValidateMaxCapacity(1),
 * each item's own validation, and a check that every PanelId matches the first item's PanelId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;


namespace ProtectorNet.ByteTable
{
    public class IO64PanelConfigTableCollection : TableCollection<IO64PanelConfigTable>
    {
        public IO64PanelConfigTableCollection()
            : base()
        { }

        public IO64PanelConfigTableCollection(IEnumerable<IO64PanelConfigTable> data)
            : base(data)
        {
        }

        public IO64PanelConfigTableCollection(uint panelId, IEnumerable<IO64PanelConfigTable> data)
            : base(data)
        {
            var count = this.Data.Count();
        }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult> {
                ValidateMaxCapacity(1)
            };

            results.AddRange(ValidateChildObjects());

            // The first item's PanelId is the reference value, and 0 is used when the collection
            // is empty.
            results.Add(this.ValidateColumnShouldbeConsistent<int>("PanelId", a => a.PanelId, this.Count > 0 ? this[0].PanelId : 0));

            return results;
        }

        /// <summary>
        /// Orders by PanelId so entries are enumerated in a stable order.
        /// </summary>
        public override IOrderedEnumerable<IO64PanelConfigTable> AsOrdered()
        {
            return this.OrderBy(a => a.PanelId);
        }
    }
}
