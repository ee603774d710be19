/*
 * Carries one output span within time zone requests: a weekday, start and stop minutes, and a
 * mode. The service copies each one into a stored ProtectorNet.Db.OutputTimeSpan.
 */
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.WebServices.OutputTimeZonesService
{
    public class OutputTimeSpan
    {
        /// <summary>
        /// Required has no effect on an int, because an unset value simply reads 0.
        /// </summary>
        [Description("Start time of the time span. Range 0 - 1440 (minutes from midnight)")]
        [Required]
        public int StartTime { get; set; }

        [Description("End time of the time span. Range 0 - 1440 (minutes from midnight)")]
        [Required]
        public int StopTime { get; set; }

        [Description("Operating mode of the time span")]
        [Required]
        public OutputTimeZoneMode Mode { get; set; }

        [Description("Day of the week the time span applies to")]
        [Required]
        public System.DayOfWeek DayOfWeek { get; set; }
    }
}
