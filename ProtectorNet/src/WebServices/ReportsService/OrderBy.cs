/*
 * Holds one sort key whose text form is the column name followed by "!" when descending.
 */
using System;
using System.Linq;

namespace ProtectorNet.WebServices.ReportsService
{
    public struct OrderBy
    {
        public string Column { get; set; }
        public bool Descending { get; set; }

        public override string ToString()
        {
            return Column + (Descending ? "!" : "");
        }

        public static OrderBy Parse(string json)
        {
            return new OrderBy()
            {
                Column = string.IsNullOrEmpty(json) ? null : json.Replace("!", ""),
                Descending = string.IsNullOrEmpty(json) ? false : json.Contains("!")
            };
        }
    }
}
