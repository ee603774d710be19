/*
 * Tracks, per panel, a version number and per-table validation results keyed by a 16-bit table id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class PanelTableVersionInfo
    {
        public uint PanelId { get; set; }

        public uint VersionNumber { get; set; }

        public Dictionary<UInt16, PanelSpecificTableInfo> TableInfo { get; set; }

        public PanelTableVersionInfo()
        {
            TableInfo = new Dictionary<UInt16, PanelSpecificTableInfo>();
        }
    }

    public class PanelSpecificTableInfo
    {
        public List<ValidationResult> ValidationResults { get; set; }

        public string PathToTable { get; set; }

        /// <summary>
        /// True when every result is ValidationResult.Success, which is null. An empty list also
        /// counts as valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return ValidationResults
                        .Where(a => a != ValidationResult.Success).Any() == false;
            }
        }

        public PanelSpecificTableInfo()
        {
            ValidationResults = new List<ValidationResult>();
        }
    }
}
