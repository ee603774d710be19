/*
 * Serves configuration reports for elevators, access privilege group devices, time zones and panel
 * networks, each as a JSON response object, a CSV download or an HTML download. Every handler
 * follows the same order: open a MainDatabaseContext for the admin session, keep only the
 * requested partitions the session may report on under Reporting_Configuration, and reply with a
 * validation error when none remain. Only then does it run a SQL view or a query builder for the
 * surviving partition ids. The JSON handlers wrap the rows in a response type, and the CSV
 * handlers pass them to GenerateCSVContent or write rows by hand. The HTML handlers render the
 * rows with GenerateHtmlContent and return the bytes as an attachment.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using ProtectorNet.Db;
using log4net;
using ServiceStack.ServiceInterface;
using ServiceStack.OrmLite;
using ServiceStack.Common.Web;
using ServiceStack.ServiceInterface.ServiceModel;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        #region ElevatorConfigurationReports

        /// <summary>
        /// Elevator CSV export: one row per ElevatorConfigurationEntry from the allowed partitions,
        /// sorted by site, then elevator, then floor number.
        /// </summary>
        [ServiceMethodDescription("Run the elevator configuration report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(ElevatorConfigurationReportCSV request)
        {
            // The context is built from AdminSession and disposed when the using block ends, so
            // every query below is materialised with ToList or ToArray before the method returns.
            using (var db = new MainDatabaseContext(AdminSession))
            {
                // Intersects two sets: partitions the session holds Reporting_Configuration on,
                // and ids the caller asked for. Ids the session may not see drop out without an
                // error. For example, asking for 3 and 9 with access only to 3 reports on
                // partition 3 alone.
                var partitions = db.Partitions
                                        .FilterPartitionByAccess(AdminSession, Permissions.Reporting_Configuration)
                                        .Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                // The report goes ahead as long as at least one requested partition survives the
                // filter. An empty PartitionIds list, or one made up only of inaccessible or
                // unknown ids, ends here.
                if (partitions == null || partitions.Count == 0)
                {
                    // The problem is reported through the response rather than by throwing, so the
                    // caller receives a validation result instead of a server error.
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // The partition ids are joined with commas and placed into the
                // SQL.vElevatorConfiguration text by string.Format, so ids 3 and 7 become "3,7" at
                // its {0} placeholder. The sort by site, elevator and floor number runs in memory
                // after ToList, not in SQL.
                var results = db.Database.SqlQuery<ElevatorConfigurationEntry>(string.Format(ProtectorNet.Db.SQL.vElevatorConfiguration, string.Join(",", partitions.Select(a => a.Id).ToArray()))).ToList().OrderBy(a => a.SiteName).ThenBy(a => a.ElevatorName).ThenBy(a=>a.FloorNumber).ToArray(); 

                // Header names and selector expressions pair by position, eight of each. Adding or
                // moving a column means changing both arrays at the same index. The Floor column
                // joins number and name, so floor 2 named Lobby reads "2 - Lobby".
                return new HttpResult(
                             GenerateCSVContent(
                                      "Elevator/Floor Configuration Report",
                                      (DateTime?)null,
                                      (DateTime?)null,
                                      null,
                                      results,
                                      new string[] 
                                          { 
                                              "Partition",
                                              "Site", 
                                              "Elevator", 
                                              "Floor",
                                              "TimeZone", 
                                              "Holiday Group", 
                                              "Reader",
                                              "Associated Panel"
                                          },
                                      new System.Linq.Expressions.Expression<Func<ElevatorConfigurationEntry, string>>[] 
                                          { 
                                              a=>a.PartitionName,
                                              a=>a.SiteName, 
                                              a=>a.ElevatorName, 
                                              a=>a.FloorNumber + " - " + a.FloorName,
                                              a=>a.FloorTimeZone, 
                                              a=>a.FloorHolidayGroup, 
                                              a=>a.ReaderName,
                                              a=>a.PanelName
                                          }),
                             "application/csv") { Headers = { { "Content-Disposition", "attachment;filename=Report.csv" } } };

            }

        }


        /// <summary>
        /// HTML version of the elevator report, with the same partition filter, SQL view and
        /// ordering as the CSV handler above.
        /// </summary>
        [ServiceMethodDescription("Run the elevator configuration report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(ElevatorConfigurationReportHtml request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                // Same partition gate as the CSV handler, so both formats accept and reject
                // exactly the same requests.
                var partitions = db.Partitions
                                        .FilterPartitionByAccess(AdminSession, Permissions.Reporting_Configuration)
                                        .Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // This query and sort match the CSV handler line for line. A change to the view or
                // the order needs the same edit in both places to keep the two downloads
                // consistent.
                var results = db.Database.SqlQuery<ElevatorConfigurationEntry>(string.Format(ProtectorNet.Db.SQL.vElevatorConfiguration, string.Join(",", partitions.Select(a => a.Id).ToArray()))).ToList().OrderBy(a => a.SiteName).ThenBy(a => a.ElevatorName).ThenBy(a => a.FloorNumber).ToArray(); 

                // Only a title and the rows are passed here; unlike the CSV export, this method
                // supplies no header or selector list.
                string html = GenerateHtmlContent<ElevatorConfigurationEntry>("Elevator/Floor Configuration Report", results);

                // The HTML string is turned into bytes by writing it through a StreamWriter into
                // an in-memory stream.
                using (var ms = new System.IO.MemoryStream())
                using (var sw = new System.IO.StreamWriter(ms))
                {
                    // AutoFlush pushes each Write straight into the MemoryStream. Without it,
                    // ToArray below could run while text is still in the writer's buffer, and the
                    // download would come out empty or cut short.
                    sw.AutoFlush = true;
                    sw.Write(html);
                    // ToArray is called inside both using blocks while the stream is still open.
                    // It returns a copy of the bytes, so disposing the writer and stream
                    // afterwards leaves the response intact.
                    return new HttpResult(ms.ToArray(), "application/html") { Headers = { { "Content-Disposition", "attachment;filename=Report.html" } } };
                }

            }

        }

        /// <summary>
        /// HTML export of the access privilege group device report. Its rows come from
        /// BuildAPGDeviceConfigurationQuery rather than from a SQL view.
        /// </summary>
        [ServiceMethodDescription("Run the apg device configuration report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(APGDeviceConfigurationReportHtml request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                var partitions = db.Partitions
                                        .FilterPartitionByAccess(AdminSession, Permissions.Reporting_Configuration)
                                        .Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // The distinct id list passed here matches the one the JSON handler for this
                // report builds, so both formats see the same partitions.
                var results = BuildAPGDeviceConfigurationQuery(db, partitions.Select(a => a.Id).Distinct().ToList());

                // ToArray runs the builder's result while db is still open, before the context is
                // disposed at the end of the using block.
                string html = GenerateHtmlContent<APGDeviceConfigurationItem>("Access Privilege Group Device Configuration Report", results.ToArray());

                using (var ms = new System.IO.MemoryStream())
                using (var sw = new System.IO.StreamWriter(ms))
                {
                    sw.AutoFlush = true;
                    sw.Write(html);
                    return new HttpResult(ms.ToArray(), "application/html") { Headers = { { "Content-Disposition", "attachment;filename=Report.html" } } };
                }

            }

        }

        #endregion ElevatorConfigurationReports

        #region TimeZoneRecordReports

        /// <summary>
        /// JSON time zone report: returns the builder's result for one TimeZoneType across the
        /// allowed partitions as the Results of the response.
        /// </summary>
        [ServiceMethodDescription("Run the time zone configuration report returning a json result set")]
        [ServiceReturnType(typeof(TimeZoneConfigurationReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(TimeZoneConfigurationReport request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                // The same access filter and intersection with request.PartitionIds as every other
                // handler in this class.
                var partitions = db.Partitions
                                        .FilterPartitionByAccess(AdminSession, Permissions.Reporting_Configuration)
                                        .Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // Distinct keeps each partition id once before it reaches the query builder.
                var partitionIds = partitions.Select(a => a.Id).Distinct().ToList();

                // request.TimeZoneType and AdminSession are passed through unchanged. The JSON,
                // CSV and HTML handlers make this same call, so one request reports the same zones
                // in each format.
                var results = BuildTimeZoneConfigurationQuery(request.TimeZoneType, this.AdminSession, db, partitionIds);

                return new TimeZoneConfigurationReportResponse()
                {
                    Results = results

                };

            }

         }

        /// <summary>
        /// CSV time zone export written by hand rather than through GenerateCSVContent. Each zone
        /// expands into one row per time span instead of one row per item.
        /// </summary>
        [ServiceMethodDescription("Run the time zone configuration report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(TimeZoneConfigurationReportCSV request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                var partitions = db.Partitions
                                        .FilterPartitionByAccess(AdminSession, Permissions.Reporting_Configuration)
                                        .Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                var partitionIds = partitions.Select(a => a.Id).Distinct().ToList();

                // Same builder call as the JSON and HTML handlers, with the request's
                // TimeZoneType.
                var results = BuildTimeZoneConfigurationQuery(request.TimeZoneType, this.AdminSession, db, partitionIds);

                // Unlike the HTML handlers, this writer does not set AutoFlush, so the explicit
                // Flush further down is what gets the rows into ms.
                using (var ms = new System.IO.MemoryStream())
                using (var sw = new System.IO.StreamWriter(ms))
                {

                    // Header names skip CsvField and are joined raw. A header that gained a comma
                    // would shift every column after it.
                    sw.WriteLine(string.Join(",", new string[] { "Partition", "Time Zone", "Day", "Time", "Mode" }));

                    // Each zone contributes as many rows as it has TimeSpans, so a zone with no
                    // spans writes nothing at all.
                    foreach (var r in results)
                    {
                        // The branch is chosen from the request's TimeZoneType, not per span, so
                        // every row in one file takes the same branch.
                        foreach (var span in r.TimeSpans)
                        {
                            // User, Floor and Door zones are keyed by day of week. Every
                            // other type is written as a holiday row with the fixed text "Holiday"
                            // in the Day column. DayOfWeek.Value throws if a span in these types
                            // has no day set.
                            if (request.TimeZoneType == TimeZoneType.User || request.TimeZoneType == TimeZoneType.Floor || request.TimeZoneType == TimeZoneType.Door)
                            {
                                // Times print in 24-hour HH:mm form, so 2:05 pm becomes 14:05. The
                                // Day column is the name of the DayOfWeek value, such as Monday.
                                var row = new string[] { r.PartitionName, r.Name, span.DayOfWeek.Value.ToString(), span.StartTime.ToString("HH:mm"), span.Mode };
                                // Every field goes through CsvField before the commas are added,
                                // so partition and zone names are never joined raw.
                                sw.WriteLine(string.Join(",", row.Select(f => CsvField(f)).ToArray()));
                            }
                            else
                            {
                                //holiday
                                var row = new string[] { r.PartitionName, r.Name, "Holiday", span.StartTime.ToString("HH:mm"), span.Mode };
                                // Holiday rows keep the same five columns as day rows so the file
                                // stays rectangular; only the Day text differs.
                                sw.WriteLine(string.Join(",", row.Select(f => CsvField(f)).ToArray()));
                            }

                        }

                    }

                    // Moves buffered text into ms. ToArray on the next line returns only what has
                    // reached the stream by this point.
                    sw.Flush();

                    // The download is always named Report.csv, whatever time zone type was
                    // requested.
                    return new HttpResult(ms.ToArray(), "application/csv") { Headers = { { "Content-Disposition", "attachment;filename=Report.csv" } } };

                }

            }

        }


        /// <summary>
        /// HTML time zone export. It uses the GenerateHtmlContent overload that takes a boolean
        /// ahead of the rows.
        /// </summary>
        [ServiceMethodDescription("Run the time zone configuration report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(TimeZoneConfigurationReportHTML request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                var partitions = db.Partitions
                                        .FilterPartitionByAccess(AdminSession, Permissions.Reporting_Configuration)
                                        .Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                var partitionIds = partitions.Select(a => a.Id).Distinct().ToList();

                // Same builder call and arguments as the JSON and CSV time zone handlers.
                var results = BuildTimeZoneConfigurationQuery(request.TimeZoneType, this.AdminSession, db, partitionIds);

                // Passes true for the day-of-week types (Door, Floor, User) and false for the
                // rest. This is the same split the CSV export uses between day rows and holiday
                // rows, so changing one should change the other.
                string html = GenerateHtmlContent<TimeZoneConfigurationItem>("Time Zone Configuration Report", 
                            ( request.TimeZoneType == TimeZoneType.Door ||  request.TimeZoneType == TimeZoneType.Floor  || request.TimeZoneType == TimeZoneType.User) ? true : false, 
                            results.ToArray());

                using (var ms = new System.IO.MemoryStream())
                using (var sw = new System.IO.StreamWriter(ms))
                {
                    // AutoFlush is needed here for the same reason as in the elevator HTML
                    // handler: ToArray must see the whole string.
                    sw.AutoFlush = true;
                    sw.Write(html);
                    return new HttpResult(ms.ToArray(), "application/html") { Headers = { { "Content-Disposition", "attachment;filename=Report.html" } } };
                }

            }

        }
        #endregion TimeZoneRecordReports

        #region PanelNetworkConfigurationReports

        /// <summary>
        /// JSON panel network report: returns the rows from BuildPanelNetworkConfigurationQuery for
        /// the allowed partitions.
        /// </summary>
        [ServiceMethodDescription("Run the panel network configuration report returning a json result set")]
        [ServiceReturnType(typeof(PanelNetworkConfigurationReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(PanelNetworkConfigurationReport request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                var partitions = db.Partitions
                                        .FilterPartitionByAccess(AdminSession, Permissions.Reporting_Configuration)
                                        .Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // The distinct id list built here is the same one the CSV and HTML panel handlers
                // build.
                var partitionIds = partitions.Select(a => a.Id).Distinct().ToList();

                var results = BuildPanelNetworkConfigurationQuery(db, partitionIds);

                // ToList builds the list while db is still open, so Results holds plain items once
                // the context is disposed.
                return new PanelNetworkConfigurationReportResponse()
                {
                    Results = results.ToList()
                };

            };

        }

        /// <summary>
        /// CSV panel network export, with one row per PanelNetworkConfigurationItem and nine
        /// columns.
        /// </summary>
        [ServiceMethodDescription("Run the panel network configuration report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(PanelNetworkConfigurationReportCSV request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                var partitions = db.Partitions
                                        .FilterPartitionByAccess(AdminSession, Permissions.Reporting_Configuration)
                                        .Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                var partitionIds = partitions.Select(a => a.Id).Distinct().ToList();
                // The same builder as the JSON and HTML handlers, so all three formats list the
                // same panels.
                var results = BuildPanelNetworkConfigurationQuery(db, partitionIds);

                // For DHCP panels the IP Address, Subnet Mask, Gateway and DNS columns read "auto"
                // in place of the stored value. Any other mode prints the stored addresses.
                // Connection Mode shows the enum name through ToString. Nine headers pair by
                // position with nine selectors.
                return new HttpResult(
                             GenerateCSVContent(
                                      "Panel Network Configuration Report",
                                      (DateTime?)null,
                                      (DateTime?)null,
                                      null,
                                      results,
                                       new string[] 
                                          { 
                                              "Partition",
                                              "Site", 
                                              "Panel Name" ,
                                              "Model", 
                                              "Connection Mode", 
                                              "IP Address",
                                              "Subnet Mask",
                                              "Gateway",
                                              "DNS"
                                          },
                                      new System.Linq.Expressions.Expression<Func<PanelNetworkConfigurationItem, string>>[] 
                                          { 
                                              a=>a.PartitionName,
                                              a=>a.SiteName, 
                                              a=>a.PanelName, 
                                              a=>a.PanelModel,
                                              a=>a.ConnectionMode.ToString(), 
                                              a=>(a.ConnectionMode == TCPConnectionMode.DHCP ? "auto" : a.IPAddress),
                                              a=>(a.ConnectionMode == TCPConnectionMode.DHCP ? "auto" : a.SubnetMask),
                                              a=>(a.ConnectionMode == TCPConnectionMode.DHCP ? "auto" : a.Gateway),
                                              a=>(a.ConnectionMode == TCPConnectionMode.DHCP ? "auto" : a.DNSServer)
                                          }),
                             "application/csv") { Headers = { { "Content-Disposition", "attachment;filename=Report.csv" } } };

            };

        }


        /// <summary>
        /// HTML panel network export. The raw items are handed to GenerateHtmlContent, and this
        /// method applies none of the "auto" substitution the CSV handler does.
        /// </summary>
        [ServiceMethodDescription("Run the panel network configuration report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(PanelNetworkConfigurationReportHTML request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                var partitions = db.Partitions
                                        .FilterPartitionByAccess(AdminSession, Permissions.Reporting_Configuration)
                                        .Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                var partitionIds = partitions.Select(a => a.Id).Distinct().ToList();
                // Same distinct ids and builder as the JSON and CSV panel handlers.
                var results = BuildPanelNetworkConfigurationQuery(db, partitionIds);

                // ToArray runs the query while db is still open, and the rendered HTML then holds
                // no reference to the context.
                string html = GenerateHtmlContent<PanelNetworkConfigurationItem>("Panel Network Configuration Report", results.ToArray());

                using (var ms = new System.IO.MemoryStream())
                using (var sw = new System.IO.StreamWriter(ms))
                {
                    // As in the other HTML handlers, AutoFlush makes each Write reach ms before
                    // ToArray copies it.
                    sw.AutoFlush = true;
                    sw.Write(html);
                    return new HttpResult(ms.ToArray(), "application/html") { Headers = { { "Content-Disposition", "attachment;filename=Report.html" } } };
                }

            };

        }

        #endregion PanelNetworkConfigurationReports

        /// <summary>
        /// JSON access privilege group device report, with the same partition gate as the other
        /// handlers and rows from BuildAPGDeviceConfigurationQuery.
        /// </summary>
        [ServiceMethodDescription("Run the apg device configuration report returning a json result set")]
        [ServiceReturnType(typeof(APGDeviceConfigurationReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(APGDeviceConfigurationReport request)
        {
            using (var db = new MainDatabaseContext(AdminSession))
            {
                var partitions = db.Partitions
                                        .FilterPartitionByAccess(AdminSession, Permissions.Reporting_Configuration)
                                        .Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // Distinct ids here match the list the HTML export of this report passes to the
                // same builder.
                var partitionIds = partitions.Select(a => a.Id).Distinct().ToList();

                // Both formats of this report share this builder, so a change to it alters the
                // JSON and HTML output together.
                var results = BuildAPGDeviceConfigurationQuery(db, partitionIds);

                // Results takes the builder's return value as is. This handler adds no sorting or
                // filtering of its own.
                return new APGDeviceConfigurationReportResponse()
                {
                    Results = results
                };

            };

        }

    }
}
