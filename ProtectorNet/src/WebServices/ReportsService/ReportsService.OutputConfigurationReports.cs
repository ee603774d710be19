/*
 * Builds configuration and time tracking reports from the main database for the partitions the
 * signed-in admin may report on. The APG device report writes CSV rows itself, one per floor or
 * reader in each access group. The output configuration report returns JSON, CSV or HTML from one
 * shared query and one shared sort order. The time tracking report groups rows per user and
 * returns one page of results. Each handler opens its own database context from the admin session
 * and returns a validation error when no requested partition is accessible.
 */
#region used namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceHost;
using ProtectorNet.Db;
using ServiceStack.Common.Web;
using System.ComponentModel.DataAnnotations;
using ServiceStack.OrmLite;
using System.Data.SqlClient;
using System.Transactions;
using System.IO;
using Jint.Parser.Ast;
using System.Dynamic;

#endregion

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        #region Methods

        #region GET methods

        [ServiceMethodDescription("Run the apg device configuration report returning a json result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(ProtectorNet.Db.Permissions.Reporting_Configuration)]
        public object Get(APGDeviceConfigurationReportCSV request)
        {
            // The same session opens the database context and decides which partitions the caller
            // may see under the reporting permission.
            IAdminSession currentAuthSession = this.AdminSession;

            using (MainDatabaseContext dataContext = new MainDatabaseContext(currentAuthSession))
            {
                // Keeps only partitions that are both requested and accessible to this session, so
                // requested ids the admin may not see are silently dropped instead of raising an
                // error.
                List<Partition> partitions = dataContext.Partitions.FilterPartitionByAccess(currentAuthSession, Permissions.Reporting_Configuration).Where(a => request.PartitionIds.Contains(a.Id)).ToList();
                if (partitions == null || partitions.Count == 0)
                {
                    // Reached when none of the requested partitions survive the access filter,
                    // including when the request names no partitions at all.
                    return ReturnValidationError(this.Request, this.Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // Only the ids of the partitions that passed the access check go to the query, so
                // the report never widens past the filter above.
                List<int> partitionIds = partitions.Select(a => a.Id).Distinct().ToList();
                List<APGDeviceConfigurationItem> configItems = BuildAPGDeviceConfigurationQuery(dataContext, partitionIds);

                // The whole CSV is built in memory and sent as a byte array.
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(ms))
                    {
                        // Fields are joined with commas. A field holding a comma, quote or line
                        // break is quoted so the columns of its row stay aligned.
                        writer.WriteLine(string.Join(",", new string[] { "Partition", "Access Group", "Device Type", "Device Name", "User TimeZone" }));

                        // Rows are emitted per partition item, then per access group, with all
                        // floor rows of a group before its reader rows.
                        foreach (APGDeviceConfigurationItem item in configItems)
                        {
                            foreach (APGDeviceConfigurationItem.APGInfo apg in item.AccessGroups)
                            {
                                foreach (APGDeviceConfigurationItem.FloorInfo floor in apg.Floors)
                                {
                                    // Empty names are replaced on the loaded objects themselves,
                                    // so a floor with no name on elevator E1 prints as "Unknown
                                    // (E1)".
                                    if(string.IsNullOrEmpty(floor.FloorName))
                                    {
                                        floor.FloorName = "Unknown";
                                    }
                                    if (string.IsNullOrEmpty(floor.ElevatorName))
                                    {
                                        floor.ElevatorName = "Unknown";
                                    }
                                    // The Device Name column joins the floor and elevator names,
                                    // for example "Lobby (Car A)".
                                    string[] newRow = new string[] { item.PartitionName,apg.Name,"Floor",floor.FloorName+" ("+floor.ElevatorName+")", floor.TimeZoneName };
                                    writer.WriteLine(string.Join(",",newRow.Select(a => CsvField(a)).ToArray()));
                                }
                                foreach (APGDeviceConfigurationItem.ReaderInfo reader in apg.Readers)
                                {
                                    if (string.IsNullOrEmpty(reader.ReaderName))
                                    {
                                        reader.ReaderName = "Unknown";
                                    }
                                    if (string.IsNullOrEmpty(reader.DoorName))
                                    {
                                        reader.DoorName = "Unknown";
                                    }
                                    // Readers follow the same layout as floors, with the door name
                                    // in brackets after the reader name.
                                    string[] newRow = new string[] { item.PartitionName, apg.Name, "Reader", reader.ReaderName + " (" + reader.DoorName + ")", reader.TimeZoneName };
                                    writer.WriteLine(string.Join(",",newRow.Select(a => CsvField(a)).ToArray()));
                                }
                            }
                        }
                        // StreamWriter buffers its output, so without this flush ToArray could
                        // miss the final rows or return an empty file.
                        writer.Flush();
                        // The attachment header makes clients save the body as Report.csv instead
                        // of showing it.
                        HttpResult result = new HttpResult(ms.ToArray(), "application/csv");
                        result.Headers.Add("Content-Disposition", "attachment;filename=" + "Report.csv");
                        return result;
                    }
                }
            }
        }

        [ServiceMethodDescription("Run the output configuration report returning a json result set")]
        [ServiceReturnType(typeof(OutputConfigurationResponse))]
        [RequiresAccessToAnyPartition(ProtectorNet.Db.Permissions.Reporting_Configuration)]
        public object Get(OutputConfigurationReport request)
        {
            IAdminSession currentAuthSession = this.AdminSession;

            using (MainDatabaseContext dataContext = new MainDatabaseContext(currentAuthSession))
            {
                // Copied to a local before being used in the partition filter below.
                List<int> partIds = request.PartitionIds;
                List<Partition> partitions = dataContext.Partitions.FilterPartitionByAccess(currentAuthSession, Permissions.Reporting_Configuration).Where(a => partIds.Contains(a.Id)).ToList();
                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(this.Request, this.Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                List<OutputConfigurationEntry> results = BuildOutputConfigurationQuery(dataContext, partitions, request, currentAuthSession);

                // Sorted by site, then panel, then output index; the CSV and HTML handlers apply
                // the same order so all three formats list outputs alike.
                return new OutputConfigurationResponse
                {
                    Results = results.OrderBy(a=>a.SiteName).ThenBy(a=>a.PanelName).ThenBy(a=>a.OutputIndex).ToList()
                };
            }
        }

        [ServiceMethodDescription("Run the output configuration report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(ProtectorNet.Db.Permissions.Reporting_Configuration)]
        public object Get(OutputConfigurationReportCSV request)
        {
            IAdminSession currentAuthSession = this.AdminSession;

            using (MainDatabaseContext dataContext = new MainDatabaseContext(currentAuthSession))
            {
                List<int> partIds = request.PartitionIds;
                List<Partition> partitions = dataContext.Partitions.FilterPartitionByAccess(currentAuthSession, Permissions.Reporting_Configuration).Where(a => partIds.Contains(a.Id)).ToList();
                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(this.Request, this.Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // Runs the same query as the JSON report and sorts it the same way before
                // formatting.
                OutputConfigurationEntry[] results = BuildOutputConfigurationQuery(dataContext, partitions, request, currentAuthSession).OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.OutputIndex).ToArray();

                // The eight header names pair in order with the eight selectors that follow. Time
                // zone and holiday group are printed only for IORelayConfiguration panels and read
                // "N/A" for any other type, and a null Protected value counts as "No".
                HttpResult result = new HttpResult(GenerateCSVContent("Output Configuration Report",null,null,null, results, new string[] { "Partition", "Site", "Panel", "Output", "Usage", "Time Zone", "Holiday Group", "Protected" }, a => a.PartitionName, a => a.SiteName, a => a.PanelName, a => a.OutputName, a => a.OutputUsage, a => a.PanelType == "IORelayConfiguration" ? a.TimeZone : "N/A", a => a.PanelType == "IORelayConfiguration" ? a.HolidayGroup : "N/A", a => a.Protected == null || a.Protected == false ? "No" : "Yes"), "application/csv");
                result.Headers.Add("Content-Disposition", "attachment;filename=" + "Report.csv");
                return result;
            }
        }

        [ServiceMethodDescription("Run the output configuration report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(ProtectorNet.Db.Permissions.Reporting_Configuration)]
        public object Get(OutputConfigurationReportHtml request)
        {
            IAdminSession currentAuthSession = this.AdminSession;

            using (MainDatabaseContext dataContext = new MainDatabaseContext(currentAuthSession))
            {
                List<int> partIds = request.PartitionIds;
                List<Partition> partitions = dataContext.Partitions.FilterPartitionByAccess(currentAuthSession, Permissions.Reporting_Configuration).Where(a => partIds.Contains(a.Id)).ToList();
                if (partitions == null || partitions.Count == 0)
                {
                    return ReturnValidationError(this.Request, this.Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                OutputConfigurationEntry[] results = BuildOutputConfigurationQuery(dataContext, partitions, request, currentAuthSession).OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.OutputIndex).ToArray();

                // The whole HTML document is produced as one string from the sorted entries before
                // it is written to the stream.
                string htmlString = GenerateHtmlContent<OutputConfigurationEntry>("Output Configuration Report", results);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(ms))
                    {
                        // AutoFlush pushes the text into the memory stream on Write, which ToArray
                        // needs because the writer is not flushed or disposed before it.
                        writer.AutoFlush = true;
                        writer.Write(htmlString);
                        HttpResult result = new HttpResult(ms.ToArray(), "application/html");
                        result.Headers.Add("Content-Disposition", "attachment;filename=" + "Report.html");
                        return result;
                    }
                }
            }
        }

        [ServiceMethodDescription("Run the user time tracking report returning a json result set")]
        [ServiceReturnType(typeof(UserTimeTrackingReportResponse))]
        [RequiresAccessToAnyPartition(ProtectorNet.Db.Permissions.Reporting_UserTimeTracking)]
        public object Get(UserTimeTrackingReport request)
        {
            IAdminSession currentAuthSession = this.AdminSession;
            
            // Called before any query so that BuildUserTrackingQuery sees the request after
            // whatever changes this call makes to it.
            CorrectParamaterDates(request);
            
            using (MainDatabaseContext dataContext = new MainDatabaseContext(currentAuthSession))
            {
                List<Reader> inReaders = dataContext.Panels.FilterByPartitionAccess(currentAuthSession, Permissions.Reporting_UserTimeTracking).SelectMany(a => a.Readers).FilterSoftDeleted().Where(a => request.InReaderIds.Contains(a.Id)).ToList();
                List<Reader> outreaders = dataContext.Panels.FilterByPartitionAccess(currentAuthSession, Permissions.Reporting_UserTimeTracking).SelectMany(a => a.Readers).FilterSoftDeleted().Where(a => request.OutReaderIds.Contains(a.Id)).ToList();
                
                // ToList runs the database query first; grouping by UserId then happens in memory.
                // Card, site code and names come from the first row in each group, and every row
                // of that user becomes one time entry holding its in time, out time and hours.
                // AsQueryable lets the ordering and paging below work on this in-memory list.
                IQueryable<UserTimeTrackingEntry> results = BuildUserTrackingQuery(request,currentAuthSession, dataContext).ToList().GroupBy(a => a.UserId).Select(a => new UserTimeTrackingEntry
                {
                    CardNumber = a.First().CardNumber,
                    SiteCode = a.First().SiteCode,
                    FirstName = a.First().FirstName,
                    LastName = a.First().LastName,
                    UserId = a.Key,
                    Entries = a.Select(b => new UserTimeTrackingEntry.UserTimeTrackingTimeEntry
                    {
                        Hours = b.Hours,
                        InTime = b.InTime,
                        OutTime = b.OutTime
                    }).ToList()
                }).AsQueryable();

                // Counted before paging so TotalPages covers every user, not just the current
                // page.
                int totalResults = results.Count();
                int totalPages = 0;
                if (totalResults > 0)
                {
                    // Rounds up so a partial last page still counts; for example 25 users with a
                    // page size of 10 give 3 pages, and no users give 0.
                    totalPages = (int)Math.Ceiling((double)totalResults / (double)request.PageSize);
                }

                // Ordering is applied before Skip and Take so each page holds a stable slice of
                // the sorted users.
                results = this.HandleOrderBy(results, new List<OrderBy>
                {
                    new OrderBy
                    {
                        Column = "FirstName"
                    },
                    new OrderBy
                    {
                        Column = "LastName"
                    }
                }).Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize).AsQueryable();

                // The page number and size are echoed from the request alongside the computed page
                // count.
                return new UserTimeTrackingReportResponse
                {
                    TotalPages = totalPages,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    Results = results.ToList()
                };
            }
        }
        #endregion

        #endregion

    }
}
