/*
 * Serves the user activity, user list and administrative log reports, as JSON pages, CSV downloads
 * or HTML downloads. Each handler takes the admin session and opens a MainDatabaseContext scoped
 * to it. It builds a filtered query through a shared builder, then either counts and pages that
 * query or passes it to GenerateCSVContent or GenerateHtmlContent. The generators get column
 * headings and per-row string expressions that are matched by position. Stored times are UTC and
 * are converted to the request's time zone for display, and every query runs inside the context's
 * using block.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Security.Policy;
using System.Net.NetworkInformation;
using log4net;
using Newtonsoft.Json;
using ServiceStack.Common.Web;
using ServiceStack.OrmLite;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        #region User Activity

        [ServiceMethodDescription("Run the user activity report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserActivity)]
        public object Get(UserActivityReportHTML request)
        {
            var session = AdminSession;
            // Runs before BuildUserAcitivtyQuery because the builder reads the same request, so it
            // must see the adjusted dates.
            CorrectParamaterDates(request);

            // The zone is found by its standard name and is used both for the header date range
            // and for every row's Time cell.
            var timezone = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            
            using (var db = new MainDatabaseContext(session))
            {
                var query = BuildUserAcitivtyQuery(request, session, db);
                query = HandleOrderBy(query,request.OrderBy);
                // StartDate.Value and StopDate.Value throw InvalidOperationException if either
                // date is still null here. Each expression yields one cell, in heading order. With
                // hh and tt the time prints in 12-hour form, so 17:05 UTC in a fixed UTC-5 zone
                // shows as 12:05:00 PM. The card cell joins site code and card, so site 12 with
                // card 3456 gives "12-3456", or null when there is no card. The device cells fall
                // back from reader to floor and from door to elevator.
                var output =
                    GenerateHtmlContent(
                        "User Activity Report",
                        TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, timezone),
                        TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, timezone),
                        timezone, query, new[]
                        {
                            "Time", "Site", "User", "Card Number", "Device 1", "Device 2", "Message"
                        }, new Expression<Func<AccessHistory, string>>[]
                        {
                            a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, timezone).ToString("yyyy-MM-dd hh:mm:ss tt"),
                            a => a.SiteName,
                            a => a.UserName,
                            a => a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null,
                            a => a.ReaderName != null ? a.ReaderName : a.Floorname,
                            a => a.Doorname != null ? a.Doorname : a.Elevatorname,
                            a => a.Message
                        });

                MemoryStream stream = null;

                // The bytes are copied out with ToArray while the stream is open, so the returned
                // result does not depend on the stream after disposal.
                try
                {
                    stream = new MemoryStream();

                    using (var writer = new StreamWriter(stream))
                    {
                        // Without AutoFlush the writer could still be buffering text when ToArray
                        // runs, and the download would be cut short or empty.
                        writer.AutoFlush = true;

                        writer.Write(output);

                        // The Content-Disposition header makes the browser save the result as
                        // Report.html instead of showing it.
                        return new HttpResult(stream.ToArray(), "application/html")
                        {
                            Headers = { { "Content-Disposition", "attachment;filename=Report.html" } }
                        };
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                }
            }
        }

        #endregion

        #region User List

        [ServiceMethodDescription("Run the user list report returning a json result set")]
        [ServiceReturnType(typeof(UserListReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserList)]
        public object Get(UserListReport request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                // The report only reads data, so change tracking and lazy loading are turned off
                // to avoid tracking overhead and extra per-row queries.
                db.Configuration.AutoDetectChangesEnabled = false;
                db.Configuration.LazyLoadingEnabled = false;

                var query = BuildUserListQuery(request, session, db);

                // The total is counted before paging so that the page count covers every matching
                // row, not just the current page.
                var total = query.Count();
                var pages = 0;

                if(total > 0)
                {
                    // The page count is rounded up. For example, 45 rows at a page size of 20
                    // gives Ceiling(2.25) = 3 pages, and 0 rows leaves pages at 0.
                    pages = (int)Math.Ceiling(total / (double)request.PageSize);
                }

                // CurrentPage is treated as 1-based. For example, page 3 at size 20 skips 40 rows
                // and takes the next 20.
                query = query
                    .Skip((request.CurrentPage - 1) * request.PageSize)
                    .Take(request.PageSize);
                
                return new UserListReportResponse()
                {
                    TotalPages = pages,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    Results = query.ToList()
                };
            }
        }

        [ServiceMethodDescription("Run the user list report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserList)]
        public object Get(UserListReportCSV request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                db.Configuration.AutoDetectChangesEnabled = false;
                db.Configuration.LazyLoadingEnabled = false;

                ObjectContext oc = ((IObjectContextAdapter) db).ObjectContext;
                ObjectSet<User> user_set = oc.CreateObjectSet<User>();
                ObjectSet<AccessPrivilegeGroup> ap_set = oc.CreateObjectSet<AccessPrivilegeGroup>();
                ObjectSet<Card> c_set = oc.CreateObjectSet<Card>();
                user_set.MergeOption = MergeOption.NoTracking;
                c_set.MergeOption = MergeOption.NoTracking;
                ap_set.MergeOption = MergeOption.NoTracking;
               
                var query = BuildUserListQuery(request, session, db);

                // ToList loads the customer's non-soft-deleted custom field definitions once, so
                // the loop below does not query again for each field.
                var fields = db.UserDescriptionFields.BindCustomer(session.CustomerId).FilterSoftDeleted().ToList();

                // Headings and rows are parallel lists, so index n of one must describe index n of
                // the other. Any column added to one list must be added to the other at the same
                // position.
                var headings = new List<string>()
                {
                    "First Name",
                    "Last Name",
                    "Classification",
                    "Site Code",
                    "Card Number",
                    "Pin Number",
                    "Crisis Level",
                    "Start Date",
                    "Expires On",
                    "User Disabled",
                    "Card Disabled"                     
                };

                var rows = new List<Expression<Func<UserListView, string>>>()
                {
                    a => a.FirstName,
                    a => a.LastName,
                    a => GetUserListClassification(a),
                    a => a.SiteCode,
                    a => a.CardNumber,
                    a => a.PinNumber,
                    a => a.CrisisLevel,
                    a => a.StartWorkingDate != null ? a.StartWorkingDate.Value.ToString() : null,
                    a => a.LastWorkingDate != null ? a.LastWorkingDate.Value.ToString() : null,
                    a => a.UserDisabled.ToString(),
                    a => a.CardDisabled.ToString()
                };

                // Each optional block appends a heading and its expression together, which keeps
                // the two lists aligned whatever mix of options is requested.
                if(request.Include.IncludePermissions)
                {
                    headings.Add("Triple Swipe");
                    rows.Add(a => a.CanTripleSwipe.ToString());

                    headings.Add("Auto Opener");
                    rows.Add(a => a.AutoOpenerEnabled.ToString());

                    headings.Add("First Card In");
                    rows.Add(a => a.FirstCardInEnabled.ToString());

                    headings.Add("Disengage Emergency Alarm");
                    rows.Add(a => a.CanDisengageEmergencyAlarm.ToString());
                }

                if(request.Include.IncludeAccessGroups)
                {
                    headings.Add("Access Groups");
                    // The CSV generator quotes the joined group names, so their commas stay
                    // inside one CSV cell. For example, groups A and B become "A,B".
                    rows.Add(a => string.Join(",", a.AccessGroups));
                }

                if(request.Include.IncludeCustomFields)
                {
                    // Each custom field adds one column, in the order the definitions were loaded.
                    foreach(var cf in fields)
                    {
                        headings.Add(cf.Name);
                        // The foreach variable is fresh on each pass, so each lambda reads its own
                        // field. Values are matched by field name, and the first match is used. A
                        // user with no value for a field gets null.
                        rows.Add(a => a.CustomFields.Where(b => b.Name == cf.Name).Select(b => b.Value).FirstOrDefault());
                    }
                }

                // The user list has no date range, so the start, stop and time zone arguments are
                // null.
                return new HttpResult(GenerateCSVContent(
                        "User List",
                        null, null, null,
                        query, headings.ToArray(), rows.ToArray()), "application/csv")
                {
                    Headers = { { "Content-Disposition", "attachment;filename=Report.csv" } }
                };
            }
        }

        [ServiceMethodDescription("Run the user list report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserList)]
        public object Get(UserListReportHTML request) 
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                db.Configuration.AutoDetectChangesEnabled = false;
                db.Configuration.LazyLoadingEnabled = false;
                               
                var query = BuildUserListQuery(request, session, db);

                var fields = db.UserDescriptionFields.BindCustomer(session.CustomerId).FilterSoftDeleted().ToList();

                var headings = new List<string>()
                {
                    "First Name",
                    "Last Name",
                    "Classification",
                    "Site Code",
                    "Card Number",
                    "Pin Number",
                    "Crisis Level",
                    "Start Date",
                    "Expires On",
                    "User Disabled",
                    "Card Disabled"                     
                };

                var rows = new List<Expression<Func<UserListView, string>>>()
                {
                    a => a.FirstName,
                    a => a.LastName,
                    a => GetUserListClassification(a),
                    a => a.SiteCode,
                    a => a.CardNumber,
                    a => a.PinNumber,
                    a => a.CrisisLevel,
                    a => a.StartWorkingDate != null ? a.StartWorkingDate.Value.ToString() : null,
                    a => a.LastWorkingDate != null ? a.LastWorkingDate.Value.ToString() : null,
                    a => a.UserDisabled.ToString(),
                    a => a.CardDisabled.ToString()
                };

                if(request.Include.IncludePermissions)
                {
                    headings.Add("Triple Swipe");
                    rows.Add(a => a.CanTripleSwipe.ToString());

                    headings.Add("Auto Opener");
                    rows.Add(a => a.AutoOpenerEnabled.ToString());

                    headings.Add("First Card In");
                    rows.Add(a => a.FirstCardInEnabled.ToString());

                    headings.Add("Disengage Emergency Alarm");
                    rows.Add(a => a.CanDisengageEmergencyAlarm.ToString());
                }

                if(request.Include.IncludeAccessGroups)
                {
                    headings.Add("Access Groups");
                    // The joined names are wrapped in literal quote marks. For example, groups A
                    // and B show as "A,B", quotes included.
                    rows.Add(a => "\"" + string.Join(",", a.AccessGroups) + "\"");
                }

                if(request.Include.IncludeCustomFields)
                {
                    foreach(var cf in fields)
                    {
                        headings.Add(cf.Name);
                        rows.Add(a => a.CustomFields.Where(b => b.Name == cf.Name).Select(b => b.Value).FirstOrDefault());
                    }
                }

                // As with the CSV version, there is no date range, so the range and zone arguments
                // are null.
                var output = GenerateHtmlContent("User List", null, null, null, query, headings.ToArray(), rows.ToArray());
                
                using (var stream = new MemoryStream ())
                {
                    // AutoFlush pushes the text into the stream before ToArray copies it out. The
                    // nested usings then dispose the writer and the stream after the result is
                    // built.
                    using (var writer = new StreamWriter (stream)) 
                    {
                        writer.AutoFlush = true;
                        
                        writer.Write(output);
    
                        return new HttpResult (stream.ToArray(), "application/html") 
                        {
                            Headers = { { "Content-Disposition", "attachment;filename=Report.html" } }
                        };
                    }
                }
            }
        }

        #endregion

        #region Administrative Log

        /// <summary>
        /// Only a system administrator may run this, and no partition permission is checked.
        /// </summary>
        [RequiresSysAdmin]
        [ServiceMethodDescription("Run the administrative log report returning a json result set")]
        [ServiceReturnType(typeof(AdministrativeReportResponse))]
        public object Get(AdministrativeReport request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var query = BuildAdminReportQuery(request, session, db);
                
                // The count is taken on the filtered query before ordering and paging, so it
                // covers the whole result.
                var total = query.Count();
                var pages = 0;

                if (total > 0)
                {
                    // The page count is rounded up. For example, 101 entries at a page size of 50
                    // gives 3 pages.
                    pages = (int)Math.Ceiling(total / (double)request.PageSize);
                }

                // Sorting newest first before Skip and Take gives a fixed order, so pages do not
                // overlap or drop entries between requests.
                query = query
                    .OrderByDescending(a => a.ChangedOn)
                    .Skip((request.CurrentPage - 1) * request.PageSize)
                    .Take(request.PageSize);

                return new AdministrativeReportResponse(
                    pages, request.CurrentPage, request.PageSize, query.ToList());
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Run the administrative log report returning a csv result set")]
        [ServiceReturnType(typeof(HttpResult))]
        public object Get(AdministrativeReportCSV request)
        {
            var session = AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var query = BuildAdminReportQuery(request, session, db);
                // The zone converts the header range and each entry's ChangedOn from UTC for
                // display.
                var timezone = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

                // StartDate.Value and StopDate.Value require both dates to be set, unlike the HTML
                // version, which passes null for a missing date.
                return new HttpResult(
                    GenerateCSVContent(
                        "Administrative History Report",
                        TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, timezone), TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, timezone), timezone,
                        query, new [] { "Time", "Message" },
                        new Expression<Func<AdministrativeLogEntry, string>>[] 
                        { 
                            a => TimeZoneInfo.ConvertTime(a.ChangedOn, TimeZoneInfo.Utc, timezone).ToString("yyyy-MM-dd hh:mm:ss tt"), a => a.LogEntry
                        }), "application/csv")
                {
                    Headers = { { "Content-Disposition", "attachment;filename=Report.csv" } }
                };
            }
        }

        [RequiresSysAdmin]
        [ServiceMethodDescription("Run the administrative log report returning a html result set")]
        [ServiceReturnType(typeof(HttpResult))]
        public object Get(AdministrativeReportHTML request)
        {
            var session = AdminSession;
            
            using (var db = new MainDatabaseContext(session))
            {
                // Uses the same builder as the JSON and CSV admin reports, so all three formats
                // show the same filtered entries.
                var query = BuildAdminReportQuery(request, session, db);
                var timezone = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

                var output = 
                    GenerateHtmlContent(
                        "Administrative Report",
                        request.StartDate == null ? (DateTime?)null : TimeZoneInfo.ConvertTime((DateTime)request.StartDate, TimeZoneInfo.Utc, timezone),
                        request.StopDate == null ? (DateTime?)null : TimeZoneInfo.ConvertTime((DateTime)request.StopDate, TimeZoneInfo.Utc, timezone),
                        timezone,
                        query, new [] { "Time", "Log Entry" },
                        new Expression<Func<AdministrativeLogEntry, string>>[] 
                        { 
                            a => TimeZoneInfo.ConvertTime(a.ChangedOn, TimeZoneInfo.Utc, timezone).ToString("yyyy-MM-dd hh:mm:ss tt"), a => a.LogEntry
                        });
                
                using (var stream = new MemoryStream ())
                {
                    // AutoFlush ensures the whole HTML string is in the stream before ToArray
                    // copies it into the result.
                    using (var writer = new StreamWriter (stream)) 
                    {
                        writer.AutoFlush = true;
                        
                        writer.Write(output);
    
                        return new HttpResult (stream.ToArray(), "application/html") 
                        {
                            Headers = { { "Content-Disposition", "attachment;filename=Report.html" } }
                        };
                    }
                }
            }
        }
        #endregion
    }
}
