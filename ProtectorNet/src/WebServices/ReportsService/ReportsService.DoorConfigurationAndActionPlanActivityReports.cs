/*
 * Serves the input configuration, door configuration, action plan activity and output activity
 * reports, each as JSON, CSV or HTML. Every configuration handler first narrows the requested
 * partition IDs to those the session may report on and refuses the request if none remain. It then
 * loads rows, sorts them by site and then panel or door, and renders them. The activity handlers
 * pass the request through CorrectParamaterDates and build a history query, with an optional
 * notification-type filter. The JSON variants page that query, while the CSV and HTML variants
 * render the whole ordered set with UTC times shown in the requested zone. Each handler opens its
 * own MainDatabaseContext bound to the admin session and does all querying and materializing
 * before that context is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ServiceStack.Common.Web;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System.IO;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        #region Input Configuration Report

        /// <summary>
        /// Run the input configuration report returning a csv result set
        /// </summary>
        /// <param name="request">Search request</param>
        /// <returns></returns>
        [ServiceMethodDescription("Run the input configuration report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(InputConfigurationReportCSV request)
        {
            // The session is read once and reused for both the database context and the partition
            // access filter, so the two checks agree on the same caller.
            IAdminSession session = AdminSession;

            using (MainDatabaseContext db = new MainDatabaseContext(session))
            {
                List<int> partIds = request.PartitionIds;
                // The access filter runs first, then only partitions whose Id appears in the
                // request list are kept. Requested IDs that do not exist or that the caller cannot
                // report on drop out silently rather than causing an error. For example, a request
                // for 3, 7 and 9 where only 3 and 9 are accessible yields two partitions.
                List<Partition> parts = db.Partitions.FilterPartitionByAccess(session, Permissions.Reporting_Configuration).Where(a => partIds.Contains(a.Id)).ToList();

                // An empty list means no requested partition survived the access filter. The
                // request is then rejected rather than answered with an empty report; ToList never
                // returns null, so the count test is the one that decides.
                if (parts == null || parts.Count == 0)
                {
                    // The validation error goes through the current HTTP request and response, so
                    // the caller gets an error result instead of a CSV file.
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                //get the data
                var data = BuildInputConfigurationQuery(db, parts, request, session).OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.InputIndex).ToArray();

                //return the csv
                return new HttpResult(GenerateCSVContent<InputConfigurationEntry>("Input Configuration Report", null, null, null, data,
                    new[] {
                        "Partition",
                        "Site",
                        "Panel",
                        "Input",
                        "Usage",
                        "Time Zone",
                        "Holiday Group",
                        "Action",
                        "Affected Outputs",
                    }, new System.Linq.Expressions.Expression<Func<InputConfigurationEntry, string>>[]
                {
                    a => a.PartitionName,
                    a => a.SiteName,
                    a => a.PanelName,
                    a => a.InputName,
                    a => a.InputUsage,
                    a=>a.PanelType == "IOInputConfiguration" ? a.TimeZone : "N/A",
                    a=>a.PanelType == "IOInputConfiguration" ? a.HolidayGroup : "N/A",
                    a => a.InputActionCode,
                    a => String.Join(",", a.TargetNames),
                }), "application/csv")
                {
                    // Content-Disposition marks the body as an attachment named Report.csv, so
                    // browsers download it rather than display it; every report shares that file
                    // name.
                    Headers =
                {
                    {"Content-Disposition", "attachment;filename=Report.csv"}
                }
                };
            }
        }

        /// <summary>
        /// Run the input configuration report returning a html result set
        /// </summary>
        /// <param name="request">Search request</param>
        /// <returns></returns>
        [ServiceMethodDescription("Run the input configuration report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(InputConfigurationReportHtml request)
        {
            // This handler mirrors the CSV handler's partition check and query, and differs only
            // in how the sorted rows are rendered.
            IAdminSession session = AdminSession;

            using (MainDatabaseContext db = new MainDatabaseContext(session))
            {
                List<int> partIds = request.PartitionIds;
                // Same access-then-ID filter as the CSV variant, so the same partitions, and hence
                // the same rows, appear in both formats.
                List<Partition> parts = db.Partitions.FilterPartitionByAccess(session, Permissions.Reporting_Configuration).Where(a => partIds.Contains(a.Id)).ToList();

                if (parts == null || parts.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                //get the data
                var data = BuildInputConfigurationQuery(db, parts, request, session).OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.InputIndex).ToArray();

                // This two-argument overload passes only a title and the rows, with no date range,
                // time zone or column selectors, unlike the activity reports below.
                string html = GenerateHtmlContent<InputConfigurationEntry>("Input Configuration Report", data);

                // The HTML string is turned into a byte array through a MemoryStream so it can be
                // returned as a file body; the StreamWriter's default encoding is UTF-8 without a
                // byte order mark.
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter tw = new StreamWriter(ms))
                    {
                        // AutoFlush pushes each Write straight into the MemoryStream, so
                        // ms.ToArray() immediately afterwards sees the whole document. Without it,
                        // text could still sit in the writer's buffer and the file would come out
                        // truncated or empty.
                        tw.AutoFlush = true;

                        tw.Write(html);

                        //return the html
                        return new HttpResult(ms.ToArray(), "application/html")
                        {
                            Headers =
                            {
                                {"Content-Disposition", "attachment;filename=Report.html"}
                            }
                        };
                    }
                }
            }
        }

        #endregion

        #region Door Configuration Report

        /// <summary>
        /// Run the door configuration report returning a json result set
        /// </summary>
        /// <param name="request">Search request</param>
        /// <returns></returns>
        [ServiceMethodDescription("Run the door configuration report returning a json result set")]
        [ServiceReturnType(typeof(DoorConfigurationResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(DoorConfigurationReport request)
        {
            // The JSON door report returns typed rows in a DoorConfigurationResponse rather than a
            // file, and is not paged.
            IAdminSession session = AdminSession;

            using (MainDatabaseContext db = new MainDatabaseContext(session))
            {
                // The request's ID list is read inside the lambda here instead of being copied to
                // a local first. The filtering result is the same: only accessible partitions
                // named in the request remain.
                List<Partition> parts = db.Partitions.FilterPartitionByAccess(session, Permissions.Reporting_Configuration).Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (parts == null || parts.Count == 0)
                {
                    // Returning here skips the raw SQL entirely when no valid partition is left,
                    // so the formatted query never receives an empty ID list.
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // The SQL text comes from SQL.vDoorConfiguration with its placeholder filled by
                // the comma-joined IDs of the filtered partitions; for partitions 3 and 9 the
                // placeholder becomes "3,9". Database.SqlQuery maps result columns to
                // DoorConfigurationEntry by name, and ToList materializes the rows before any
                // sorting.
                var data = db.Database.SqlQuery<DoorConfigurationEntry>(String.Format(SQL.vDoorConfiguration, String.Join<int>(",", parts.Select(a => a.Id).ToArray()))).ToList();

                // Sorting happens in memory on the materialized list, first by site name and then
                // by door name.
                return new DoorConfigurationResponse()
                {
                    Results = data.OrderBy(a => a.SiteName).ThenBy(a => a.DoorName).ToList()
                };
            }
        }

        /// <summary>
        /// Run the door configuration report returning a html result set
        /// </summary>
        /// <param name="request">Search request</param>
        /// <returns></returns>
        [ServiceMethodDescription("Run the door configuration report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(DoorConfigurationReportHtml request)
        {
            IAdminSession session = AdminSession;

            using (MainDatabaseContext db = new MainDatabaseContext(session))
            {
                List<Partition> parts = db.Partitions.FilterPartitionByAccess(session, Permissions.Reporting_Configuration).Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (parts == null || parts.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // The HTML variant runs the same raw SQL as the JSON one and sorts in memory the
                // same way, then converts the rows to an array for rendering.
                var data = db.Database.SqlQuery<DoorConfigurationEntry>(String.Format(SQL.vDoorConfiguration, String.Join<int>(",", parts.Select(a => a.Id).ToArray()))).ToList().OrderBy(a => a.SiteName).ThenBy(a => a.DoorName).ToArray();

                // Columns are left to GenerateHtmlContent, so they may differ from the explicit
                // eight-column layout of the CSV door report.
                string html = GenerateHtmlContent<DoorConfigurationEntry>("Door Configuration Report", data);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter tw = new StreamWriter(ms))
                    {
                        // As in the other HTML handlers, auto-flushing is what makes the bytes
                        // visible to ms.ToArray() before the writer is disposed.
                        tw.AutoFlush = true;

                        tw.Write(html);

                        //return the html
                        return new HttpResult(ms.ToArray(), "application/html")
                        {
                            Headers =
                            {
                                {"Content-Disposition", "attachment;filename=Report.html"}
                            }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Run the door configuration report returning a csv result set
        /// </summary>
        /// <param name="request">Search request</param>
        /// <returns></returns>
        [ServiceMethodDescription("Run the door configuration report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public object Get(DoorConfigurationReportCSV request)
        {
            IAdminSession session = AdminSession;

            using (MainDatabaseContext db = new MainDatabaseContext(session))
            {
                // The partition check is repeated in each handler because every request type is
                // served independently.
                List<Partition> parts = db.Partitions.FilterPartitionByAccess(session, Permissions.Reporting_Configuration).Where(a => request.PartitionIds.Contains(a.Id)).ToList();

                if (parts == null || parts.Count == 0)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Partition(s) specified"));
                }

                // The rows here match the JSON and HTML door reports. The CSV then picks eight
                // columns through the selector array, whose order must match the header array one
                // for one.
                var data = db.Database.SqlQuery<DoorConfigurationEntry>(String.Format(SQL.vDoorConfiguration, String.Join<int>(",", parts.Select(a => a.Id).ToArray()))).ToList().OrderBy(a => a.SiteName).ThenBy(a => a.DoorName).ToArray();

                //return the csv
                return new HttpResult(GenerateCSVContent<DoorConfigurationEntry>("Door Configuration Report", null, null, null, data,
                    new[] { 
                        "Partition", 
                        "Site",
                        "Door",
                        "TimeZone",
                        "Holiday Group", 
                        "Reader 1",
                        "Reader 2",
                        "Associated Panel",
                    }, new System.Linq.Expressions.Expression<Func<DoorConfigurationEntry, string>>[]{ 
                        a => a.PartitionName, 
                    a => a.SiteName,
                    a => a.DoorDisplayName,
                    a => a.DoorTimeZone,
                    a => a.DoorHolidayGroup,
                    a => a.InsideReaderDisplayName,
                    a => a.OutsideReaderDisplayName,
                    a => a.PanelName,
                    }), "application/csv")
                    {
                        // Like the input report, the door CSV is sent as an attachment named
                        // Report.csv.
                        Headers =
                {
                    {"Content-Disposition", "attachment;filename=Report.csv"}
                }
                    };
            }
        }

        #endregion

        #region ActionPlan Activity Report
        /// <summary>
        /// Run the Action Plan activity report returning a json result set
        /// </summary>
        /// <param name="request">Search request</param>
        /// <returns></returns>
        [ServiceMethodDescription("Run the Action Plan activity report returning a json result set")]
        [ServiceReturnType(typeof(ActionPlanActivityReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_ActionPlans)]
        public object Get(ActionPlanActivityReport request)
        {
            // Action plan reports are guarded by the Reporting_ActionPlans permission instead of
            // Reporting_Configuration, and they take no partition list here. Any partition scoping
            // is left to BuildActionPlanHistoryQuery, which receives the session.
            var session = AdminSession;
            // CorrectParamaterDates runs on the request before the history query is built, so the
            // query sees the dates as that method leaves them.
            CorrectParamaterDates(request);

            //call the reports
            using (var db = new MainDatabaseContext(session))
            {
                //run the query with the request flags
                var itemz = BuildActionPlanHistoryQuery(request, session, db, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null);

                // Counting runs as its own query over the full filtered set before paging is
                // applied, so TotalPages reflects every matching row and not just one page.
                int count = itemz.Count();
                // With no matching rows, pages stays 0 and the division below is skipped.
                int pages = 0;

                // Rounds up so a partial last page still counts. For example, 45 rows with
                // PageSize 20 gives 45/20 = 2.25, which becomes 3 pages.
                if (count > 0)
                    pages = (int)Math.Ceiling((double)count / (double)request.PageSize);

                // Ordering is applied before Skip and Take so each page follows the requested
                // sort; CurrentPage is 1-based. For example, CurrentPage 3 with PageSize 20 skips
                // 40 rows and takes up to 20, which is the last 5 of 45.
                itemz = HandleOrderBy(itemz, request.OrderBy).Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);

                // Results are materialized with ToList while the context is still open, since the
                // query cannot run after the using block disposes it.
                return new ActionPlanActivityReportResponse()
                {
                    TotalPages = pages,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    Results = itemz.ToList()
                };
            }
        }

        /// <summary>
        /// Run the Action Plan activity report returning a csv result set
        /// </summary>
        /// <param name="request">Search request</param>
        /// <returns></returns>
        [ServiceMethodDescription("Run the Action Plan activity report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_ActionPlans)]
        public object Get(ActionPlanActivityReportCSV request)
        {
            var session = AdminSession;
            // The CSV variant also runs CorrectParamaterDates first, because its header range is
            // built from StartDate and StopDate.
            CorrectParamaterDates(request);

            // The zone is looked up by its standard name and used both for the report's start and
            // stop header and for each row's timestamp. The row format "yyyy-MM-dd hh:mm:ss tt"
            // uses a 12-hour clock, so a local time of 15:05:09 prints as "03:05:09 PM".
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            //call the reports
            using (var db = new MainDatabaseContext(session))
            {
                // Unlike the JSON variant, the CSV is not paged: the whole ordered history query
                // is handed to the generator. An empty NotificationTypes list is passed as null,
                // the same as a missing one.
                var itemz = HandleOrderBy(BuildActionPlanHistoryQuery(request, session, db, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null), request.OrderBy);

                //return the csv
                return new HttpResult(GenerateCSVContent<AccessHistory>("Action Plan Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo), TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, itemz, new[] { 
                        "Time", 
                        "ActionPlan",
                        "Message"
                    }, new System.Linq.Expressions.Expression<Func<AccessHistory, string>>[]{ 
                        a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt"),
                        a => a.ActionPlanName,
                        a => a.Message
                    }), "application/csv") {
                        // StartDate.Value and StopDate.Value above must have values at this point,
                        // because .Value on an empty nullable throws InvalidOperationException.
                        Headers =
                {
                    {"Content-Disposition", "attachment;filename=Report.csv"}
                }
                    };
            }
        }

        /// <summary>
        /// Run the Action Plan activity report returning a html result set
        /// </summary>
        /// <param name="request">Search request</param>
        /// <returns></returns>
        [ServiceMethodDescription("Run the Action Plan activity report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_ActionPlans)]
        public object Get(ActionPlanActivityReportHTML request)
        {
            // This handler follows the CSV handler's steps exactly, but renders HTML with the
            // column header "Action Plan" where the CSV uses "ActionPlan".
            var session = AdminSession;
            CorrectParamaterDates(request);

            // The same zone lookup as the CSV variant is used, so both formats show identical
            // local times for the same request.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            //call the reports
            using (var db = new MainDatabaseContext(session))
            {
                var itemz = HandleOrderBy(BuildActionPlanHistoryQuery(request, session, db, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null), request.OrderBy);

                // This overload, unlike the configuration reports' one, takes a local start and
                // stop, the zone, explicit headers and selectors. The three headers pair in order
                // with the three selectors.
                string html = GenerateHtmlContent<AccessHistory>("Action Plan Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo), TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, itemz, new[] { 
                        "Time", 
                        "Action Plan",
                        "Message"
                    }, new System.Linq.Expressions.Expression<Func<AccessHistory, string>>[]{ 
                        a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt"),
                        a => a.ActionPlanName,
                        a => a.Message
                    });

                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter tw = new StreamWriter(ms))
                    {
                        // Without auto-flushing, the written HTML could still sit in the writer's
                        // buffer when ms.ToArray() copies the stream.
                        tw.AutoFlush = true;

                        tw.Write(html);

                        //return the html
                        return new HttpResult(ms.ToArray(), "application/html")
                        {
                            Headers =
                            {
                                {"Content-Disposition", "attachment;filename=Report.html"}
                            }
                        };
                    }
                }
            }
        }

        #endregion

        #region Output Activity Report
        /// <summary>
        /// Run the output activity report returning a json result set
        /// </summary>
        /// <param name="request">Search request</param>
        /// <returns></returns>
        [ServiceMethodDescription("Run the output activity report returning a json result set")]
        [ServiceReturnType(typeof(OutputActivityReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        public object Get(OutputActivityReport request)
        {
            // Output activity uses the Reporting_IO permission and BuildOutputHistoryQuery, but
            // otherwise pages exactly like the action plan JSON report.
            var session = AdminSession;
            // The request goes through CorrectParamaterDates before the output history query is
            // built from it.
            CorrectParamaterDates(request);

            //call the reports
            using (var db = new MainDatabaseContext(session))
            {
                //run the query with the request flags
                var itemz = BuildOutputHistoryQuery(request, session, db, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null);

                // The total is counted before ordering and paging so TotalPages covers every
                // matching output event.
                int count = itemz.Count();
                int pages = 0;

                // Only a non-zero count is divided, so a report with no rows reports 0 pages. For
                // example, 41 rows with PageSize 10 gives 5 pages.
                if (count > 0)
                    pages = (int)Math.Ceiling((double)count / (double)request.PageSize);

                // Skip and Take follow ordering, so page N holds rows (N-1)*PageSize+1 through
                // N*PageSize of the sorted set.
                itemz = HandleOrderBy(itemz, request.OrderBy).Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);

                // The response echoes the requested page and size alongside the computed page
                // count, and the Results list is materialized before the context closes.
                return new OutputActivityReportResponse()
                {
                    TotalPages = pages,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    Results = itemz.ToList()
                };
            }
        }

        /// <summary>
        /// Run the output activity report returning a csv result set
        /// </summary>
        /// <param name="request">Search request</param>
        /// <returns></returns>
        [ServiceMethodDescription("Run the output activity report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        public object Get(OutputActivityReportCSV request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);

            // The resolved zone converts both the header range and each row's UtcTime into the
            // requester's local time.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            //call the reports
            using (var db = new MainDatabaseContext(session))
            {
                // The full ordered output history is sent, not a page. A null or empty
                // NotificationTypes list both reach the query builder as null.
                var itemz = HandleOrderBy(BuildOutputHistoryQuery(request, session, db, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null), request.OrderBy);

                //return the csv
                return new HttpResult(GenerateCSVContent<AccessHistory>("Output Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo), TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, itemz, new[] { 
                        "Time", 
                        "Panel",
                        "Output",
                        "Message"
                    }, new System.Linq.Expressions.Expression<Func<AccessHistory, string>>[]{ 
                        a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt"),
                        a => a.PanelName,
                        a => a.OutputName,
                        a => a.Message
                    }), "application/csv") {
                        // The output CSV has four columns, Time, Panel, Output and Message, whose
                        // selectors line up with the header array in the same order; it downloads
                        // as Report.csv.
                        Headers =
                {
                    {"Content-Disposition", "attachment;filename=Report.csv"}
                }
                    };
            }
        }
        #endregion
    }
}
