/*
 * Defines the GET request for a time zone configuration report. TimeZoneType comes from the route
 * path, and PartitionIds limits the report to the given partitions.
 */
namespace ProtectorNet.WebServices.ReportsService
{
  using System;
  using System.Collections.Generic;

  using ServiceStack.ServiceHost;
  using ServiceStack.ServiceInterface.ServiceModel;


  [Route("/api/Reports/DeviceConfiguration/TimeZone/{TimeZoneType}", "GET")]
  [LiceningBlockedGetRequestFilter]
  public class TimeZoneConfigurationReport : ReportBase
  {
    public List<int> PartitionIds { get; set; }
    public TimeZoneType TimeZoneType { get; set; }
  }
}
