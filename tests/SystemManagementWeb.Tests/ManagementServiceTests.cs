using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet;
using SystemManagementWeb;
using Xunit;

namespace SystemManagementWeb.Tests
{
    /// <summary>
    /// Starts SystemManagementWeb.exe's Main once, as in a console, with a free loopback address as
    /// its argument; its files (admins, tenants, backup settings) live beside the program.
    /// </summary>
    public class ManagementHost
    {
        public string BaseUrl { get; private set; }

        public ManagementHost()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";

            var main = typeof(SingleAuth).Assembly.EntryPoint;
            new Thread(() => main.Invoke(null, new object[] { new[] { BaseUrl } })) { IsBackground = true }.Start();

            using (var client = new HttpClient())
            {
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        client.GetAsync(BaseUrl + "api/IsAuthenticated").Result.Dispose();
                        return;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            throw new InvalidOperationException("SystemManagementWeb did not start on " + BaseUrl);
        }
    }

    /// <summary>One HTTP client with its own session cookies.</summary>
    public class ApiClient
    {
        private readonly HttpClient http;

        public ApiClient(string baseUrl)
        {
            http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(baseUrl) };
        }

        public HttpResponseMessage Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return http.SendAsync(request).Result;
        }

        public static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        public JToken Json(HttpMethod method, string path, object body = null)
        {
            var response = Send(method, path, body);
            var text = Text(response);
            Assert.True(response.IsSuccessStatusCode, method + " " + path + ": " + (int)response.StatusCode + " " + text);
            return JToken.Parse(text);
        }

        public HttpStatusCode Login(string userName, string password)
        {
            return Send(HttpMethod.Post, "auth/credentials", new { UserName = userName, Password = password }).StatusCode;
        }
    }

    public class ManagementServiceTests : IClassFixture<ManagementHost>, IDisposable
    {
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly ManagementHost host;
        private readonly Guid adminId = Guid.NewGuid();

        /// <summary>Each test starts from one enabled system admin "admin" / "secret1" and no other file.</summary>
        public ManagementServiceTests(ManagementHost host)
        {
            this.host = host;
            Dispose();
            Assert.True(new SingleAuth().Add(new Administrator { Id = adminId, Username = "admin", Enabled = true, SystemAdmin = true }, "secret1"));
        }

        public void Dispose()
        {
            foreach (var file in new[] { "Auth.settings", "MultiAuth.settings", "MultiTenant.config", "Backup.settings" })
                File.Delete(Path.Combine(Dir, file));
        }

        private ApiClient LoggedIn(string userName, string password)
        {
            var client = new ApiClient(host.BaseUrl);
            Assert.Equal(HttpStatusCode.OK, client.Login(userName, password));
            return client;
        }

        [Fact]
        public void Credentials_login_is_checked_against_the_admin_file()
        {
            var client = new ApiClient(host.BaseUrl);
            Assert.False((bool)client.Json(HttpMethod.Get, "api/IsAuthenticated")["Authenticated"]);

            Assert.Equal(HttpStatusCode.Unauthorized, client.Login("admin", "wrong-password"));
            Assert.False((bool)client.Json(HttpMethod.Get, "api/IsAuthenticated")["Authenticated"]);

            Assert.Equal(HttpStatusCode.OK, client.Login("admin", "secret1"));
            var status = client.Json(HttpMethod.Get, "api/IsAuthenticated");
            Assert.True((bool)status["Authenticated"]);
            Assert.True((bool)status["SystemAdmin"]);
            Assert.False((bool)status["MultiTenant"]);
        }

        [Fact]
        public void Administrators_are_added_listed_updated_and_deleted_by_a_system_admin_only()
        {
            var admin = LoggedIn("admin", "secret1");
            var id = (string)admin.Json(HttpMethod.Post, "api/Administrators", new { Username = "clerk", Password = "clerk-pw", Enabled = true, SystemAdmin = false })["Id"];
            Assert.Equal(new[] { "admin", "clerk" }, admin.Json(HttpMethod.Get, "api/Administrators")["Administrators"].Select(a => (string)a["Username"]).OrderBy(n => n));

            admin.Json(HttpMethod.Put, "api/Administrators/" + id, new { Username = "clerk2", Enabled = true, SystemAdmin = false });
            Assert.Equal("clerk2", (string)admin.Json(HttpMethod.Get, "api/Administrators/" + id)["Administrator"]["Username"]);

            var clerk = LoggedIn("clerk2", "clerk-pw");
            Assert.False((bool)clerk.Json(HttpMethod.Get, "api/IsAuthenticated")["SystemAdmin"]);
            Assert.Equal(HttpStatusCode.Forbidden, clerk.Send(HttpMethod.Get, "api/Administrators").StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, clerk.Send(HttpMethod.Post, "api/Administrators", new { Username = "intruder", Password = "intruder", Enabled = true, SystemAdmin = true }).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, clerk.Send(HttpMethod.Delete, "api/Administrators/" + adminId).StatusCode);

            // The only enabled system admin stays.
            Assert.False(admin.Send(HttpMethod.Delete, "api/Administrators/" + adminId).IsSuccessStatusCode);
            admin.Json(HttpMethod.Delete, "api/Administrators/" + id);
            Assert.Equal(new[] { "admin" }, new SingleAuth().List().Select(a => a.Username));
        }

        [Theory]
        [InlineData("wrong-password", "secret2", "secret2")]
        [InlineData("secret1", "secret2", "secret3")]
        [InlineData("secret1", "short", "short")]
        public void ChangePassword_is_refused_and_the_password_kept(string current, string newPassword, string confirmation)
        {
            var admin = LoggedIn("admin", "secret1");
            var response = admin.Send(HttpMethod.Post, "api/ChangePassword", new { CurrentPassword = current, NewPassword = newPassword, NewPasswordConfirmation = confirmation });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(HttpStatusCode.OK, new ApiClient(host.BaseUrl).Login("admin", "secret1"));
        }

        [Fact]
        public void ChangePassword_with_the_current_password_replaces_it()
        {
            LoggedIn("admin", "secret1").Json(HttpMethod.Post, "api/ChangePassword", new { CurrentPassword = "secret1", NewPassword = "secret2", NewPasswordConfirmation = "secret2" });
            Assert.Equal(HttpStatusCode.Unauthorized, new ApiClient(host.BaseUrl).Login("admin", "secret1"));
            Assert.Equal(HttpStatusCode.OK, new ApiClient(host.BaseUrl).Login("admin", "secret2"));
        }

        [Fact]
        public void Tenants_are_read_from_the_multi_tenant_configuration_and_an_add_without_a_name_is_refused()
        {
            var manager = new MultiTenantConfigurationManager();
            var north = new MultiTenantConfigurationItem { Id = Guid.NewGuid(), Name = "North", Enabled = true, ConnectionString = @"Data Source=.\NORTH;Initial Catalog=North", EndPoints = { "north" }, PanelMACs = { "00A0B0C0D0E1" } };
            var south = new MultiTenantConfigurationItem { Id = Guid.NewGuid(), Name = "South", Enabled = false, ConnectionString = @"Data Source=.\SOUTH;Initial Catalog=South", EndPoints = { "south" } };
            manager.SaveConfiguration(new MultiTenantConfiguration { ConfigurationItems = { north, south } });

            var admin = LoggedIn("admin", "secret1");
            Assert.True((bool)admin.Json(HttpMethod.Get, "api/IsAuthenticated")["MultiTenant"]);
            Assert.Equal(new[] { "North", "South" }, admin.Json(HttpMethod.Get, "api/tenant").Select(t => (string)t["Name"]));

            var one = admin.Json(HttpMethod.Get, "api/tenant/" + south.Id);
            Assert.Equal("South", (string)one["Name"]);
            Assert.Equal(south.ConnectionString, (string)one["ConnectionString"]);
            Assert.Equal("south", (string)one["EndPoints"].Single());

            var refused = admin.Send(HttpMethod.Post, "api/tenant", new { ConnectionString = @"Data Source=.\EAST;Initial Catalog=East", Enabled = true, EndPoints = new[] { "east" }, PanelMACs = new string[0] });
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            var errors = JToken.Parse(ApiClient.Text(refused))["ResponseStatus"]["Errors"];
            Assert.Contains("Name", errors.Select(e => (string)e["FieldName"]));
            Assert.Equal(2, manager.LoadConfiguration().ConfigurationItems.Count);
        }

        [Fact]
        public void System_settings_are_written_to_the_multi_tenant_configuration_at_the_predefined_route()
        {
            var admin = LoggedIn("admin", "secret1");
            admin.Json(HttpMethod.Post, "json/reply/SetSystemSettings", new { ServerAddress = "server.local", DealerName = "Dealer" });

            var saved = new MultiTenantConfigurationManager().LoadConfiguration();
            Assert.Equal("server.local", saved.ServerAddress);
            Assert.Equal("Dealer", saved.DealerName);
        }

        [Fact]
        public void Backup_settings_are_read_from_and_written_to_their_file()
        {
            var settings = new BackupSettingsManager();
            settings.Save(new BackupRunnerSettings { OutputFolder = Dir, OutputFileName = "site_", BackupInterval = BackupIntervalMode.Weekly, WeeklyDayOfWeek = DayOfWeek.Friday, SelectedTime = new DateTime(2020, 1, 1, 2, 30, 0) });

            var admin = LoggedIn("admin", "secret1");
            var read = admin.Json(HttpMethod.Get, "api/BackupSettings");
            Assert.Equal("site_", (string)read["OutputFileName"]);
            Assert.Equal("Weekly", (string)read["BackupInterval"]);
            Assert.Equal("Friday", (string)read["WeeklyDayOfWeek"]);

            var response = admin.Send(HttpMethod.Post, "api/BackupSettings", new { OutputFolder = Dir, OutputFileName = "main_", BackupInterval = "Daily", SelectedTime = new DateTime(2020, 1, 1, 23, 0, 0) });
            var written = settings.Load();
            Assert.Equal("main_", written.OutputFileName);
            Assert.Equal(BackupIntervalMode.Daily, written.BackupInterval);
            Assert.Equal(23, written.SelectedTime.Value.Hour);
            // The scheduled task that runs the backups is Windows' Task Scheduler.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Assert.True(response.IsSuccessStatusCode);
            else
                Assert.Contains("Task Scheduler", ApiClient.Text(response));
        }
    }
}
