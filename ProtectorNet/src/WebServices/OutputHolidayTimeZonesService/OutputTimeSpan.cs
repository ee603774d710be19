/*
 * Describes one span of an output holiday time zone as minutes from midnight, with the output mode
 * to use during it; the request validators require spans to chain from 0 to 1439.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.OutputHolidayTimeZonesService
{
  // ReSharper disable once InconsistentNaming
  public class OutputTimeSpan
  {
        [Description("Start time of the time span. Range 0 - 1440 (minutes from midnight)")]
        [Required]
        public int StartTime { get; set; }
        [Description("Stop time of the time span. Range 0 - 1440 (minutes from midnight)")]
        [Required]
        public int StopTime { get; set; }
        [Description("Operating mode during this time span")]
        [Required]
        public OutputTimeZoneMode Mode { get; set; }
  }
}
