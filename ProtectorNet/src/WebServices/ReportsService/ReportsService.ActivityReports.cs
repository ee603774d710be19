/*
 * Serves activity reports over access history as paged JSON results or as downloadable CSV and
 * HTML files. Each handler corrects the request dates, opens a MainDatabaseContext for the admin
 * session, builds a filtered IQueryable with a Build...Query helper, and sorts it with
 * HandleOrderBy. JSON handlers count the filtered rows to work out the page total, then fetch a
 * single page with Skip/Take. CSV and HTML handlers convert the start/stop dates and each row's
 * UtcTime from UTC into the requested time zone, and pass column headers plus one selector per
 * column to GenerateCSVContent or GenerateHtmlContent. Every query runs inside the using block,
 * because the IQueryable is deferred and needs the context to still be open.
 */
using ServiceStack.ServiceInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ServiceStack.WebHost.Endpoints;
using System.Dynamic;
using Db = ProtectorNet.Db;
using ProtectorNet.Notifications;
using System.IO;
using System.Linq.Expressions;
using System.Data;
using System.Diagnostics;
using ServiceStack.Common.Web;
using ProtectorNet.Db;
using ServiceStack.Common;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        /// <summary>
        /// HTML download of output activity, gated on Reporting_IO like the input reports. The
        /// whole sorted result set is rendered, with no paging.
        /// </summary>
        [ServiceMethodDescription("Run the output activity report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        public object Get(OutputActivityReportHTML request)
        {
            var session = AdminSession;
            // Runs before the query is built and before the StartDate.Value and StopDate.Value
            // reads below. Those reads throw InvalidOperationException if either date is still
            // null at that point.
            CorrectParamaterDates(request);
            // The zone affects only display: the start/stop header and each row's time string.
            // Query filtering still works on the stored UTC values.
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            using (var mainContext = new MainDatabaseContext(session))
            {
                // A null or empty NotificationTypes list is passed to the builder as null rather
                // than as an empty list. Otherwise each enum value is cast to its int value.
                // Sorting is applied to the full filtered set.
                var dbQuery = HandleOrderBy(BuildOutputHistoryQuery(request, session, mainContext, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null), request.OrderBy);
                // The selectors after the header array line up with the headers by position: the
                // first selector fills "Time", the second fills "Panel", and so on. Adding a
                // column means adding to both in the same order. "hh:mm:ss tt" is a 12-hour clock
                // with an AM/PM marker, so 13:05 UTC in a zone at UTC-5 prints as "08:05:00 AM".
                string html = GenerateHtmlContent("Output Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                    TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, dbQuery, new string[] { "Time", "Panel", "Output", "Message" },
                    a => (TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt")),
                    a => a.PanelName,
                    a => a.OutputName,
                    a => a.Message);
                // The stream only turns the generated string into a byte array for the HttpResult.
                // ToArray returns a copy, so the bytes stay valid after the using blocks dispose
                // the writer and the stream on return.
                using (var memoryStream = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(memoryStream))
                    {
                        // Without AutoFlush, Write could leave characters in the writer's buffer,
                        // and ToArray on the next line would return a partial or empty body. The
                        // new StreamWriter(Stream) overload encodes as UTF-8 with no byte order
                        // mark.
                        writer.AutoFlush = true;
                        writer.Write(html);
                        // The attachment disposition makes a browser save the body as Report.html
                        // instead of showing it inline.
                        return new HttpResult(memoryStream.ToArray(), "application/html")
                        {
                            Headers = { { "Content-Disposition", "attachment;filename=Report.html" } }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Paged JSON form of the input activity report. The response carries the page total, the
        /// page number and page size echoed back, and one page of AccessHistory rows.
        /// </summary>
        [ServiceMethodDescription("Run the input activity report returning a json result set")]
        [ServiceReturnType(typeof(InputActivityReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        public object Get(InputActivityReport request)
        {
            IAdminSession session = AdminSession;
            CorrectParamaterDates(request);
            using (var mainContext = new MainDatabaseContext(session))
            {
                IQueryable<AccessHistory> dbQuery = BuildInputHistoryQuery(request, session, mainContext, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null);
                // Runs as its own database query over the filtered but unsorted and unpaged set,
                // separate from the page fetch below.
                int count = dbQuery.Count();
                int totalPages = 0;
                if (count > 0)
                {
                    // Ceiling division counts a partial last page as a full page: 45 rows at a
                    // PageSize of 20 gives 2.25, so 3 pages. With no rows the total stays 0.
                    totalPages = (int)Math.Ceiling(((double)count) / request.PageSize);
                }

                // Sorting comes before Skip/Take so that each page is a slice of one consistent
                // order. CurrentPage is 1-based: page 3 at size 20 skips 40 rows and takes rows 41
                // to 60.
                dbQuery = dbQuery != null ?
                    HandleOrderBy(dbQuery, request.OrderBy).Skip<AccessHistory>((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize) :
                    dbQuery;

                InputActivityReportResponse response = new InputActivityReportResponse();
                response.TotalPages = totalPages;
                response.CurrentPage = request.CurrentPage;
                response.PageSize = request.PageSize;
                // ToList runs the paged query here, while mainContext is still open. Returning the
                // IQueryable itself would defer execution past the context's disposal.
                response.Results = dbQuery.ToList();
                return response;
            }
        }

        /// <summary>
        /// CSV download of input activity. It uses the same filter and sort as the JSON handler,
        /// but covers every matching row instead of a single page.
        /// </summary>
        [ServiceMethodDescription("Run the input activity report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        public object Get(InputActivityReportCSV request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            using (var mainContext = new MainDatabaseContext(session))
            {
                var dbQuery = BuildInputHistoryQuery(request, session, mainContext, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null);
                // Sorting is the only change to the query before export. The CSV rows come out in
                // the order given by request.OrderBy.
                dbQuery = HandleOrderBy(dbQuery, request.OrderBy);

                // GenerateCSVContent already returns bytes, so this handler needs no stream/writer
                // step, unlike the HTML handlers. The header array and selectors match by
                // position: Time, Panel, Input, Message.
                byte[] csv = GenerateCSVContent("Input Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                     TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, dbQuery, new string[] { "Time", "Panel", "Input", "Message" },
                     a => (TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt")),
                     a => a.PanelName,
                     a => a.InputName,
                     a => a.Message);
                // The CSV content is returned as bytes.
                return new HttpResult(csv, "application/csv")
                {
                    Headers = { { "Content-Disposition", "attachment;filename=Report.csv" } }
                };
            }
        }

        /// <summary>
        /// HTML download of input activity. It uses the same query and columns as the CSV version
        /// but renders through GenerateHtmlContent.
        /// </summary>
        [ServiceMethodDescription("Run the input activity report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        public object Get(InputActivityReportHTML request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            using (var mainContext = new MainDatabaseContext(session))
            {
                // Same notification-type conversion as the other input handlers: a null or empty
                // list becomes null before the builder sees it.
                var dbQuery = HandleOrderBy(BuildInputHistoryQuery(request, session, mainContext, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null), request.OrderBy);
                string html = GenerateHtmlContent("Input Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                    TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, dbQuery, new string[] { "Time", "Panel", "Input", "Message" },
                    a => (TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt")),
                    a => a.PanelName,
                    a => a.InputName,
                    a => a.Message);
                using (var memoryStream = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(memoryStream))
                    {
                        // AutoFlush makes sure the whole HTML string reaches memoryStream before
                        // ToArray reads it.
                        writer.AutoFlush = true;
                        writer.Write(html);
                        return new HttpResult(memoryStream.ToArray(), "application/html")
                        {
                            Headers = { { "Content-Disposition", "attachment;filename=Report.html" } }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Paged JSON form of the floor activity report, gated on Reporting_FloorActivity.
        /// </summary>
        [ServiceMethodDescription("Run the floor activity report returning a json result set")]
        [ServiceReturnType(typeof(FloorActivityReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_FloorActivity)]
        public object Get(FloorActivityReport request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            using (var mainContext = new MainDatabaseContext(session))
            {
                // Floor activity is the one builder besides the I/O builders here that takes the
                // converted notification-type list. The door and user builders take only the
                // request, session and context.
                IQueryable<AccessHistory> dbQuery = BuildFloorAcitivtyQuery(request, session, mainContext, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null);
                int count = dbQuery.Count();
                int totalPages = 0;
                if (count > 0)
                {
                    // Same ceiling paging as the input report: for example, 41 rows at a PageSize
                    // of 10 gives 5 pages.
                    totalPages = (int)Math.Ceiling(((double)count) / request.PageSize);
                }

                // Order, then skip (CurrentPage - 1) * PageSize rows, then take PageSize rows.
                // Page 1 skips nothing.
                dbQuery = dbQuery != null ?
                    HandleOrderBy(dbQuery, request.OrderBy).Skip<AccessHistory>((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize) :
                    dbQuery;

                FloorActivityReportResponse response = new FloorActivityReportResponse();
                response.TotalPages = totalPages;
                response.CurrentPage = request.CurrentPage;
                response.PageSize = request.PageSize;
                // Materialised inside the using block so that the context is still live when the
                // query executes.
                response.Results = dbQuery.ToList();
                return response;
            }
        }

        /// <summary>
        /// CSV download of floor activity across every matching row, with seven columns covering
        /// site, elevator, floor, user and card.
        /// </summary>
        [ServiceMethodDescription("Run the floor activity report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_FloorActivity)]
        public object Get(FloorActivityReportCSV request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            using (var mainContext = new MainDatabaseContext(session))
            {
                var dbQuery = BuildFloorAcitivtyQuery(request, session, mainContext, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null);
                dbQuery = HandleOrderBy(dbQuery, request.OrderBy);

                // The card column joins SiteCode and CardNumber with a hyphen, so site code 12
                // with card 3456 becomes "12-3456". A null CardNumber leaves the cell null rather
                // than producing a lone site code.
                byte[] csv = GenerateCSVContent("Floor Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                     TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, dbQuery, new string[] { "Time", "Site", "Elevator", "Floor", "User", "Card Number", "Message" },
                     a => (TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt")),
                     a => a.SiteName,
                     a => a.Elevatorname,
                     a => a.Floorname,
                     a => a.UserName,
                     a => a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null,
                     a => a.Message);
                return new HttpResult(csv, "application/csv")
                {
                    Headers = { { "Content-Disposition", "attachment;filename=Report.csv" } }
                };
            }
        }

        /// <summary>
        /// HTML download of floor activity. The columns and selectors are the same as in the floor
        /// CSV handler.
        /// </summary>
        [ServiceMethodDescription("Run the floor activity report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_FloorActivity)]
        public object Get(FloorActivityReportHTML request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            using (var mainContext = new MainDatabaseContext(session))
            {
                var dbQuery = BuildFloorAcitivtyQuery(request, session, mainContext, request.NotificationTypes != null && request.NotificationTypes.Count > 0 ? request.NotificationTypes.Select(a => (int)a).ToList() : null);
                dbQuery = HandleOrderBy(dbQuery, request.OrderBy);

                // The selector list must stay in step with the seven headers. Each value is taken
                // from the row at the same position as its header.
                string html = GenerateHtmlContent("Floor Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                    TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, dbQuery, new string[] { "Time", "Site", "Elevator", "Floor", "User", "Card Number", "Message" },
                    a => (TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt")),
                    a => a.SiteName,
                     a => a.Elevatorname,
                     a => a.Floorname,
                    a => a.UserName,
                    a => a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null,
                    a => a.Message);
                using (var memoryStream = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(memoryStream))
                    {
                        // Flushing on every write means memoryStream holds the full document when
                        // ToArray runs.
                        writer.AutoFlush = true;
                        writer.Write(html);
                        return new HttpResult(memoryStream.ToArray(), "application/html")
                        {
                            Headers = { { "Content-Disposition", "attachment;filename=Report.html" } }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Paged JSON form of the door activity report, gated on Reporting_DoorActivity. The door
        /// query builder takes no notification-type filter.
        /// </summary>
        [ServiceMethodDescription("Run the door activity report returning a json result set")]
        [ServiceReturnType(typeof(DoorActivityReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_DoorActivity)]
        public object Get(DoorActivityReport request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            using (var mainContext = new MainDatabaseContext(session))
            {
                IQueryable<AccessHistory> dbQuery = BuildDoorAcitivtyQuery(request, session, mainContext);
                int count = dbQuery.Count();
                int totalPages = 0;
                if (count > 0)
                {
                    // Same page count rule: 20 rows at a PageSize of 20 gives exactly 1 page, and
                    // 21 rows gives 2.
                    totalPages = (int)Math.Ceiling(((double)count) / request.PageSize);
                }

                // Sorting is applied only here, after counting, since order does not change the
                // count.
                dbQuery = dbQuery != null ?
                    HandleOrderBy(dbQuery, request.OrderBy).Skip<AccessHistory>((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize) :
                    dbQuery;

                DoorActivityReportResponse response = new DoorActivityReportResponse();
                response.TotalPages = totalPages;
                response.CurrentPage = request.CurrentPage;
                response.PageSize = request.PageSize;
                // The page is loaded into a list before the context is disposed at the end of the
                // using block.
                response.Results = dbQuery.ToList();
                return response;
            }
        }

        /// <summary>
        /// Builds a multi-key sort from the request's OrderBy list. The first entry starts the
        /// ordering, and each later entry refines it with ThenBy or ThenByDescending. For example,
        /// [{A, descending}, {B, ascending}] becomes OrderByDescending(A).ThenBy(B). The list must
        /// not be null, since foreach over null throws.
        /// </summary>
        private IQueryable<T> HandleOrderBy<T>(IQueryable<T> baseQuery, List<OrderBy> orderBy)
        {
            bool first = true;
            // Stays null until the first entry is processed. The ThenBy calls need the
            // IOrderedQueryable from an earlier OrderBy, so the first flag picks which call to
            // make.
            IOrderedQueryable<T> returnQuery = null;
            foreach (OrderBy order in orderBy)
            {
                if (order.Descending)
                {
                    // On the first pass this calls the base query, because returnQuery is still
                    // null. On later passes it chains onto the existing ordering.
                    returnQuery = first ? baseQuery.OrderByDescending(order.Column) : returnQuery.ThenByDescending(order.Column);
                }
                else
                {
                    returnQuery = first ? baseQuery.OrderBy(order.Column) : returnQuery.ThenBy(order.Column);
                }
                // Cleared after the first entry so that every later column acts as a tiebreaker
                // rather than replacing the earlier sort.
                first = false;
            }
            // An empty OrderBy list leaves returnQuery null, so the unsorted base query is
            // returned as is.
            return returnQuery ?? baseQuery;
        }

        /// <summary>
        /// CSV download of door activity with site, door, reader, user and card columns. It uses
        /// the same card formatting as the floor reports.
        /// </summary>
        [ServiceMethodDescription("Run the door activity report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_DoorActivity)]
        public object Get(DoorActivityReportCSV request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            using (var mainContext = new MainDatabaseContext(session))
            {
                var dbQuery = BuildDoorAcitivtyQuery(request, session, mainContext);
                dbQuery = HandleOrderBy(dbQuery, request.OrderBy);

                // Headers and selectors line up by position: Time, Site, Door, Reader, User, Card
                // Number, Message. A null CardNumber gives an empty card value, not just the site
                // code.
                byte[] csv = GenerateCSVContent("Door Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                     TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, dbQuery, new string[] { "Time", "Site", "Door", "Reader", "User", "Card Number", "Message" },
                     a => (TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt")),
                     a => a.SiteName,
                     a => a.Doorname,
                     a => a.ReaderName,
                     a => a.UserName,
                     a => a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null,
                     a => a.Message);
                return new HttpResult(csv, "application/csv")
                {
                    Headers = { { "Content-Disposition", "attachment;filename=Report.csv" } }
                };
            }
        }

        /// <summary>
        /// HTML download of door activity, built from the same sorted query and columns as the door
        /// CSV handler.
        /// </summary>
        [ServiceMethodDescription("Run the door activity report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_DoorActivity)]
        public object Get(DoorActivityReportHTML request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            using (var mainContext = new MainDatabaseContext(session))
            {
                var dbQuery = BuildDoorAcitivtyQuery(request, session, mainContext);
                dbQuery = HandleOrderBy(dbQuery, request.OrderBy);

                // Row times are converted from UTC into the request's zone one row at a time,
                // inside the selector, during rendering.
                string html = GenerateHtmlContent("Door Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                    TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, dbQuery, new string[] { "Time", "Site", "Door", "Reader", "User", "Card Number", "Message" },
                    a => (TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt")),
                    a => a.SiteName,
                    a => a.Doorname,
                    a => a.ReaderName,
                    a => a.UserName,
                    a => a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null,
                    a => a.Message);
                using (var memoryStream = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(memoryStream))
                    {
                        // Without AutoFlush, buffered text could still be in the writer when
                        // ToArray reads the stream.
                        writer.AutoFlush = true;
                        writer.Write(html);
                        return new HttpResult(memoryStream.ToArray(), "application/html")
                        {
                            Headers = { { "Content-Disposition", "attachment;filename=Report.html" } }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Paged JSON form of the user activity report, gated on Reporting_UserActivity. It follows
        /// the same count, sort and page steps as the other JSON handlers.
        /// </summary>
        [ServiceMethodDescription("Run the user activity report returning a json result set")]
        [ServiceReturnType(typeof(UserActivityReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserActivity)]
        public object Get(UserActivityReport request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            using (var mainContext = new MainDatabaseContext(session))
            {
                IQueryable<AccessHistory> dbQuery = BuildUserAcitivtyQuery(request, session, mainContext);
                int count = dbQuery.Count();
                int totalPages = 0;
                if (count > 0)
                {
                    // The page total is computed before paging is applied. For example, 7 rows at
                    // a PageSize of 5 gives 2 pages.
                    totalPages = (int)Math.Ceiling(((double)count) / request.PageSize);
                }

                // Page numbers start at 1. Page 2 at size 5 skips 5 rows and takes the next 5.
                dbQuery = dbQuery != null ?
                    HandleOrderBy(dbQuery, request.OrderBy).Skip<AccessHistory>((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize) :
                    dbQuery;

                UserActivityReportResponse response = new UserActivityReportResponse();
                response.TotalPages = totalPages;
                response.CurrentPage = request.CurrentPage;
                response.PageSize = request.PageSize;
                // Executes the page query while the context is open.
                response.Results = dbQuery.ToList();
                return response;
            }
        }

        /// <summary>
        /// CSV download of user activity across every matching row. It uses generic device columns
        /// so that door events and floor events fit in one table.
        /// </summary>
        [ServiceMethodDescription("Run the user activity report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserActivity)]
        public object Get(UserActivityReportCSV request)
        {
            var session = AdminSession;
            CorrectParamaterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            using (var mainContext = new MainDatabaseContext(session))
            {
                var dbQuery = BuildUserAcitivtyQuery(request, session, mainContext);
                dbQuery = HandleOrderBy(dbQuery, request.OrderBy);

                // Device 1 shows ReaderName, or Floorname when ReaderName is null. Device 2 shows
                // Doorname, or Elevatorname when Doorname is null. So a row with reader and door
                // names shows those, and a row with only floor and elevator names shows the floor
                // and elevator instead.
                byte[] csv = GenerateCSVContent("User Activity Report", TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                     TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, dbQuery, new string[] { "Time", "Site", "User", "Card Number", "Device 1", "Device 2", "Message" },
                     a => (TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString("yyyy-MM-dd hh:mm:ss tt")),
                     a => a.SiteName,
                     a => a.UserName,
                     a => a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null,
                     a => a.ReaderName != null ? a.ReaderName : a.Floorname,
                     a => a.Doorname != null ? a.Doorname : a.Elevatorname,
                     a => a.Message);
                return new HttpResult(csv, "application/csv")
                {
                    Headers = { { "Content-Disposition", "attachment;filename=Report.csv" } }
                };
            }
        }
    }
}
