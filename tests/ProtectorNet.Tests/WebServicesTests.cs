/*
 * Runs the web-service filters, routing, validation, licensing, static-file and report code
 * against hand-made requests and responses, with no real HTTP server. TestRequest and TestResponse
 * stand in for the HTTP context. SignedIn puts a session into the request's in-memory cache under
 * the key that its ss-id cookie points to, so filters and services find an authenticated user.
 * Private report builders are reached by reflection on objects created without running their
 * constructors. Each test builds its own request, response and host, so no state is shared between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using ProtectorNet.Dao;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.WebHelpers;
using ProtectorNet.WebServices;
using ServiceStack.CacheAccess;
using ServiceStack.CacheAccess.Providers;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints;
using Xunit;
using CustomFields = ProtectorNet.WebServices.CustomFieldsService.CustomFieldsService;
using FloorHolidayTimeZones = ProtectorNet.WebServices.FloorHolidayTimeZonesService;

namespace ProtectorNet.Tests
{
    public class WebServicesTests
    {
        /// <summary>
        /// Minimal IHttpRequest whose own MemoryCacheClient is the only service it can resolve, so
        /// anything that looks up the session through TryResolve reads the cache that SignedIn
        /// filled.
        /// </summary>
        class TestRequest : IHttpRequest
        {
            /// <summary>
            /// Public field so SignedIn can store a session in it before the request is handed to a
            /// filter.
            /// </summary>
            public ICacheClient Cache = new MemoryCacheClient();
            public object OriginalRequest { get { return null; } }
            public string HttpMethod { get; set; } = "GET";
            public string ContentType { get; set; }
            public string ResponseContentType { get; set; }
            public string PathInfo { get; set; } = "/";
            /// <summary>
            /// RawUrl mirrors PathInfo, so setting PathInfo alone is enough for routing and for the
            /// static-file handler.
            /// </summary>
            public string RawUrl { get { return PathInfo; } }
            public string RemoteIp { get { return "127.0.0.1"; } }
            public NameValueCollection Headers { get; } = new NameValueCollection();
            public NameValueCollection QueryString { get; } = new NameValueCollection();
            public NameValueCollection FormData { get; } = new NameValueCollection();
            public IDictionary<string, Cookie> Cookies { get; } = new Dictionary<string, Cookie>();
            public Dictionary<string, object> Items { get; } = new Dictionary<string, object>();
            public string GetRawBody() { return ""; }
            /// <summary>
            /// Returns the cache only when T is a type the cache can be cast to, and default(T) for
            /// any other service, so a lookup of an unrelated service gets null rather than an
            /// exception.
            /// </summary>
            public T TryResolve<T>() { return Cache is T ? (T)(object)Cache : default(T); }
        }

        /// <summary>
        /// Captures everything a filter or handler writes: the status, the headers in a dictionary
        /// and the body in a MemoryStream that tests read back afterwards.
        /// </summary>
        class TestResponse : IHttpResponse
        {
            public MemoryStream Body = new MemoryStream();
            public Dictionary<string, string> ResponseHeaders = new Dictionary<string, string>();
            public object OriginalResponse { get { return null; } }
            public int StatusCode { get; set; } = 200;
            public string StatusDescription { get; set; }
            public string ContentType { get; set; }
            public Stream OutputStream { get { return Body; } }
            public bool IsClosed { get; private set; }
            /// <summary>
            /// Indexer assignment, so a repeated header keeps the last value instead of throwing.
            /// </summary>
            public void AddHeader(string name, string value) { ResponseHeaders[name] = value; }
            public void SetCookie(Cookie cookie) { }
            /// <summary>
            /// Only records the call; the tests use IsClosed to tell whether a filter stopped the
            /// request.
            /// </summary>
            public void Close() { IsClosed = true; }
        }

        /// <summary>A request signed in (cookie ss-id, session in the cache) as the given session.</summary>
        static TestRequest SignedIn(HCCustomSession session)
        {
            // The cookie value "abc" and the cache key "urn:iauthsession:abc" must agree, since
            // the session is found through the ss-id cookie; if either changes, the request counts
            // as anonymous and the filters answer 401.
            var req = new TestRequest();
            req.Cookies["ss-id"] = new Cookie("ss-id", "abc");
            // Marked authenticated before caching, so the session in the cache already carries the
            // flag.
            session.IsAuthenticated = true;
            req.Cache.Set("urn:iauthsession:abc", session);
            return req;
        }

        static HCCustomSession Session(bool sysAdmin, params string[] partitionPermissions)
        {
            // Gives every session exactly one partition, Id 1, holding the listed permission
            // names, so a test varies only the sysadmin flag and those names.
            var session = new HCCustomSession { IsSysAdmin = sysAdmin };
            session.Partitions.Add(new PartitionInfo { Id = 1, Name = "P1", Permissions = new List<string>(partitionPermissions) });
            return session;
        }

        /// <summary>
        /// Cases: a system administrator passes with no permissions at all; a plain user passes
        /// when partition P1 holds Manage_Doors; holding only Manage_Users gives 403.
        /// </summary>
        [Theory]
        [InlineData(true, new string[0], 200)]
        [InlineData(false, new[] { "Manage_Doors" }, 200)]
        [InlineData(false, new[] { "Manage_Users" }, 403)]
        public void RequiresAccessToAnyPartition_passes_sysadmin_or_a_partition_holding_the_permission(bool sysAdmin, string[] permissions, int status)
        {
            var req = SignedIn(Session(sysAdmin, permissions));
            var res = new TestResponse();

            new RequiresAccessToAnyPartitionAttribute(Permissions.Manage_Doors).Execute(req, res, new object());

            Assert.Equal(status, res.StatusCode);
            // The response is closed exactly when the filter refuses, so a pass leaves it open for
            // the service to write to.
            Assert.Equal(status != 200, res.IsClosed);
        }

        [Theory]
        [InlineData(true, 200)]
        [InlineData(false, 403)]
        public void RequiresSysAdmin_passes_only_a_system_administrator(bool sysAdmin, int status)
        {
            // Manage_Doors is granted in every case, so the sysadmin flag alone decides the
            // status.
            var req = SignedIn(Session(sysAdmin, "Manage_Doors"));
            var res = new TestResponse();

            new RequiresSysAdminAttribute().Execute(req, res, new object());

            Assert.Equal(status, res.StatusCode);
        }

        /// <summary>
        /// Empty host that only supplies the Routes table and the base that ServiceController
        /// needs; nothing is registered in its container.
        /// </summary>
        class TestHost : AppHostHttpListenerBase
        {
            public TestHost() : base("test") { }
            public override void Configure(Funq.Container container) { }
        }

        [Fact]
        public void Sorting_custom_fields_is_refused_to_an_administrator_who_is_not_a_system_administrator()
        {
            var host = new TestHost();
            var controller = new ServiceController(host);
            // Both the service and the route of SortCustomField are registered, so POST
            // /api/CustomFields/Sort resolves to that request type and its filters run.
            controller.RegisterService(typeof(CustomFields));
            host.Routes.AddFromTypes(new[] { typeof(CustomFields.SortCustomField) });
            // An administrator of partition P1 who is not a system administrator, so the 403 must
            // come from the sort operation's own sysadmin rule.
            var req = SignedIn(Session(false, "Manage_Users"));
            req.HttpMethod = "POST";
            req.PathInfo = "/api/CustomFields/Sort";
            var res = new TestResponse();

            controller.Execute(req, res);

            Assert.Equal(403, res.StatusCode);
        }

        [Fact]
        public void Floor_holiday_time_zone_whose_last_span_stops_past_1439_is_invalid()
        {
            // A day has 24 × 60 = 1440 minutes, numbered 0 to 1439. The first span covers 0–719
            // and the second starts at 720, so only the second span's stop of 1440 is out of
            // range.
            var request = new FloorHolidayTimeZones.AddFloorHolidayTimeZone
            {
                PartitionIds = new[] { 1 },
                Name = "Holiday",
                TimeSpans = new List<FloorHolidayTimeZones.FloorTimeSpan>
                {
                    new FloorHolidayTimeZones.FloorTimeSpan { StartTime = 0, StopTime = 719 },
                    new FloorHolidayTimeZones.FloorTimeSpan { StartTime = 720, StopTime = 1440 },
                }
            };

            var results = request.Validate(new ValidationContext(request));

            // The check matches on text containing the stop value, so changing the wording of that
            // validation message breaks this test.
            Assert.Contains(results, r => r != ValidationResult.Success && r.ErrorMessage.Contains("Stopped at 1440"));
        }

        [Fact]
        public void Filters_answer_401_without_a_signed_in_session()
        {
            var res = new TestResponse();

            // A fresh TestRequest has no ss-id cookie, so no session is found and the filter
            // answers 401 before any sysadmin check.
            new RequiresSysAdminAttribute().Execute(new TestRequest(), res, new object());

            Assert.Equal(401, res.StatusCode);
            Assert.True(res.IsClosed);
        }

        /// <summary>
        /// One day after the start lies inside the trial, and TrialPeriodDays + 1 days lies one day
        /// past its end.
        /// </summary>
        [Theory]
        [InlineData(1, LicenseStatus.Trial)]
        [InlineData(RequestLic.TrialPeriodDays + 1, LicenseStatus.Expired)]
        public void GetLicStatus_is_trial_inside_the_trial_period_and_expired_after(int daysSinceStart, LicenseStatus expected)
        {
            // The start date is counted back from now, so the outcome does not depend on when the
            // test runs. The account number is passed as the string "1234" and read back as the
            // integer 1234.
            var info = RequestLic.GetLicStatus(DateTime.UtcNow.AddDays(-daysSinceStart), "1234", RequestLic.GetMKey(), RequestLic.GetDKey(), RequestLic.GetFKey(), null, null);

            Assert.Equal(expected, info.Status);
            Assert.Equal(1234, info.AccountNumber);
        }

        [Fact]
        public void UpdateLicense_refuses_a_response_key_and_keeps_the_stored_one()
        {
            var customer = new Customer { AccountNumber = "1234", OriginalLicenseStartDate = DateTime.UtcNow, SKey = null };

            // The key has the right grouped shape but is not accepted, so UpdateLicense must throw
            // before it stores anything on the customer.
            var ex = Assert.Throws<InvalidOperationException>(() => new LocalLicenseManager().UpdateLicense(customer, "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY"));

            Assert.Equal("Invalid Response Key Specified", ex.Message);
            Assert.Null(customer.SKey);
        }

        [Fact]
        public void GenerateRequestKey_depends_on_the_request_inputs()
        {
            var day = new DateTime(2026, 12, 13);
            // The same date is passed for both date arguments so that only the account number and
            // the address string vary between the calls below.
            var a = RequestLic.GenerateRequestKey(day, day, 1234, "00:11:22:33:44:55", "cpu", "disk");

            // Equal inputs give an equal key, while a change of one in the account number or in
            // the last digit of the address string gives a different key.
            Assert.Equal(a, RequestLic.GenerateRequestKey(day, day, 1234, "00:11:22:33:44:55", "cpu", "disk"));
            Assert.NotEqual(a, RequestLic.GenerateRequestKey(day, day, 1235, "00:11:22:33:44:55", "cpu", "disk"));
            Assert.NotEqual(a, RequestLic.GenerateRequestKey(day, day, 1234, "00:11:22:33:44:56", "cpu", "disk"));
        }

        [Fact]
        public void ReturnValidationError_writes_the_validation_result_and_closes_the_response()
        {
            // GetUninitializedObject builds the service without running its constructor, so
            // ReturnValidationError is called with no dependencies set up.
            var service = (HCServiceBase)FormatterServices.GetUninitializedObject(typeof(HCServiceBase));
            var res = new TestResponse();

            var result = service.ReturnValidationError(new TestRequest(), res, new object(), new ValidationResult("Invalid Partition Specified", new[] { "PartitionIds" }));

            // Returns null after writing the error itself, so a service can return that value
            // directly as its response.
            Assert.Null(result);
            Assert.True(res.IsClosed);
            var body = Encoding.UTF8.GetString(res.Body.ToArray());
            Assert.Contains("PartitionIds", body);
            Assert.Contains("Invalid Partition Specified", body);
        }

        [Fact]
        public void Report_path_reaches_its_JSON_request_type()
        {
            // AddFromAssembly scans the assembly of AppHost, so the routes tested here are the
            // ones the application declares.
            var routes = new ServiceRoutes();
            routes.AddFromAssembly(typeof(AppHost).Assembly);
            Dictionary<string, string> values;

            Assert.Equal("UserActivityReport", routes.Find("GET", "/api/Reports/UserActivity", out values).RequestType.Name);
        }

        [Fact]
        public void CompressedStaticFileHandler_serves_gzipped_then_answers_304_when_not_modified()
        {
            // A unique folder under the temp path per run, removed in the finally block even when
            // an assertion fails.
            var dir = Path.Combine(Path.GetTempPath(), "ws-static-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "app.js"), "var x = 1;");
                var handler = CompressedStaticFileHandler.Factory(dir, "/", "/app.js");
                // A path that climbs above the root with ".." gives no handler at all.
                Assert.Null(CompressedStaticFileHandler.Factory(dir, "/", "/../outside.js"));

                var req = new TestRequest { PathInfo = "/app.js" };
                req.Headers["Accept-Encoding"] = "gzip";
                var res = new TestResponse();
                // The handler reads only the headers and the path, so null is passed for the
                // operation name.
                handler.ProcessRequest(req, res, null);

                Assert.Equal("gzip", res.ResponseHeaders["Content-Encoding"]);
                using (var unzip = new StreamReader(new GZipStream(new MemoryStream(res.Body.ToArray()), CompressionMode.Decompress)))
                {
                    Assert.Equal("var x = 1;", unzip.ReadToEnd());
                }

                var again = new TestRequest { PathInfo = "/app.js" };
                // Sends the handler's own Last-Modified value back, so the file is unchanged since
                // that time and the reply must be 304 with an empty body.
                again.Headers["If-Modified-Since"] = res.ResponseHeaders["Last-Modified"];
                var notModified = new TestResponse();
                handler.ProcessRequest(again, notModified, null);

                Assert.Equal(304, notModified.StatusCode);
                Assert.Equal(0, notModified.Body.Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CustomFieldQuery_Parse_reads_a_lone_wildcard_as_contains_empty()
        {
            // A value that is only "*" turns into a Contains test on an empty string.
            var query = ProtectorNet.WebServices.ReportsService.CustomFieldQuery.Parse("Department=*");

            Assert.Equal(ProtectorNet.WebServices.ReportsService.CustomFieldOperator.Contains, query.Operator);
            Assert.Equal("", query.FieldValue);
        }

        [Fact]
        public void Report_CSV_quotes_a_value_holding_a_comma()
        {
            var service = FormatterServices.GetUninitializedObject(typeof(ProtectorNet.WebServices.ReportsService.ReportsService));
            // GenerateCSVContent is private and generic, so it is looked up by name and closed
            // over string, matching the row type below.
            var generate = typeof(ProtectorNet.WebServices.ReportsService.ReportsService).GetMethod("GenerateCSVContent", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(typeof(string));
            // One column per expression: the first copies the row itself and the second is always
            // "x", giving two cells in each line.
            var rowData = new Expression<Func<string, string>>[] { a => a, a => "x" };

            // Arguments: the title, three nulls, the rows, the header names and the column
            // expressions.
            var csv = (byte[])generate.Invoke(service, new object[] { "Report", null, null, null, new[] { "Smith, John" }, new[] { "Name", "Other" }, rowData });

            // Any BOM is trimmed before splitting; lines[0] holds the headers, so lines[1] is the
            // single data row, where the value with a comma is quoted and "x" is not.
            var lines = Encoding.UTF8.GetString(csv).TrimStart('\uFEFF').Split('\n');
            Assert.Equal("\"Smith, John\",x", lines[1]);
        }

        [Fact]
        public void Time_zone_HTML_report_keeps_each_span_under_its_weekday()
        {
            var service = FormatterServices.GetUninitializedObject(typeof(ProtectorNet.WebServices.ReportsService.ReportsService));
            // GenerateHtmlContent has several overloads; the one taking three parameters with a
            // bool second is chosen, then closed over object.
            var generate = typeof(ProtectorNet.WebServices.ReportsService.ReportsService).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(m => m.Name == "GenerateHtmlContent" && m.GetParameters().Length == 3 && m.GetParameters()[1].ParameterType == typeof(bool))
                .MakeGenericMethod(typeof(object));
            var monday = new ProtectorNet.WebServices.ReportsService.TimeZoneConfigurationItem
            {
                Name = "Office",
                PartitionName = "Main",
                TimeSpans = new List<ProtectorNet.WebServices.ReportsService.TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan>
                {
                    new ProtectorNet.WebServices.ReportsService.TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan { DayOfWeek = DayOfWeek.Monday, StartTime = new DateTime(2026, 1, 5, 8, 0, 0), EndTime = new DateTime(2026, 1, 5, 17, 0, 0), Mode = "Access" }
                }
            };

            var html = (string)generate.Invoke(service, new object[] { "Time Zones", true, new[] { monday } });

            // Cuts the row from the Office cell to its closing tag, then splits on "<td>" and
            // drops the text before the first cell.
            var row = html.Substring(html.IndexOf("<td>Office</td>"));
            row = row.Substring(0, row.IndexOf("</tr>"));
            var cells = row.Split(new[] { "<td>" }, StringSplitOptions.None).Skip(1).ToArray();
            // Eight cells are expected, with Monday's 08:00 start in the third, cells[2].
            Assert.Equal(8, cells.Length);
            Assert.Contains("08:00", cells[2]);
        }

        [Fact]
        public void AddUserTimeZone_refuses_days_that_stop_before_the_last_minute()
        {
            // Every weekday gets one span from minute 0 to 1339, so each day stops before minute
            // 1439, the last one.
            var request = new ProtectorNet.WebServices.UserTimeZonesService.AddUserTimeZone
            {
                TimeSpans = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>()
                    .Select(d => new ProtectorNet.WebServices.UserTimeZonesService.UserTimeSpan { DayOfWeek = d, StartTime = 0, StopTime = 1339 })
                    .ToList()
            };

            var results = request.Validate(new ValidationContext(request, null, null));

            Assert.Contains(results, r => r != ValidationResult.Success);
        }
    }
}
