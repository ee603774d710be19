/*
 * Holds one time zone's configuration within a named partition. The configuration is a list of
 * spans, and each span has a day, a start and end time, and a mode, each as both text and an
 * integer.
 */
namespace ProtectorNet.WebServices.ReportsService
{
  using System;
  using System.Collections.Generic;

  public class TimeZoneConfigurationItem
  {
    public string Name { get; set; }
    public int PartitionId { get; set; }
    public string PartitionName { get; set; }
    public List<TimeZoneConfigurationItemSpan> TimeSpans { get; set; }
    public class TimeZoneConfigurationItemSpan
    {
      /// <summary>
      /// Nullable, unlike DayOfWeekRaw, so this can be left unset while the integer field still
      /// holds a value.
      /// </summary>
      public DayOfWeek? DayOfWeek { get; set; }
      public int DayOfWeekRaw { get; set; }
      public DateTime EndTime { get; set; }
      public string Mode { get; set; }
      public int ModeRaw { get; set; }
      public DateTime StartTime { get; set; }
    }
  }
}
