using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading.Tasks;
using Moq;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Actions;
using ProtectorNet.Linking.ContentWrappers;
using ProtectorNet.Linking.Server;
using ProtectorNet.StartupHelpers;
using Xunit;

namespace ProtectorNet.Tests
{
    /// <summary>
    /// Tests for the HttpRequest and Email actions. Each test runs its own server on loopback, so
    /// no outside service is needed.
    /// </summary>
    public class LinkingHttpEmailTests
    {
        public LinkingHttpEmailTests()
        {
            // Calling the empty Ensure runs LinkingSetup's static constructor, so the notification
            // and logging managers are registered in IOC before any plan runs.
            LinkingSetup.Ensure();
        }

        /// <summary>
        /// Binding port 0 makes the OS choose an unused loopback port. HttpListener takes a URL
        /// prefix rather than a socket, so the port is read off and the socket released.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            // The socket must be stopped before returning, or HttpListener could not bind the same
            // port.
            l.Stop();
            return port;
        }

        /// <summary>
        /// Resolves an @{...} expression against the context through StringActionVariable.
        /// </summary>
        private static string Get(IActionContext context, string expression)
        {
            return new StringActionVariable(expression).GetValue(context);
        }

        /// <summary>
        /// The 200/JSON case must succeed. The 404/XML case must fail but still carry the response.
        /// Both check that the content wrapper follows the response content type.
        /// </summary>
        [Theory]
        [InlineData(200, "application/json", typeof(JSONContentWrapper))]
        [InlineData(404, "application/xml", typeof(XMLContentWrapper))]
        public async Task HttpRequest_sends_method_headers_and_body_and_exposes_the_response(int status, string responseType, Type wrapper)
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            try
            {
                // The server answers exactly one request on its own task and is awaited after the
                // action, so exceptions thrown on the server side reach the test.
                var served = Task.Run(async () =>
                {
                    var ctx = await listener.GetContextAsync();
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // The JSON echo inserts the request body unquoted. With door = 7 the body is
                    // {"door": 7 }, so body.door resolves to "7". The XML reply ignores the body
                    // and returns two fixed doors, for the indexed lookup below.
                    string echo = responseType.EndsWith("json")
                        ? string.Format("{{\"method\":\"{0}\",\"token\":\"{1}\",\"type\":\"{2}\",\"body\":{3}}}", ctx.Request.HttpMethod, ctx.Request.Headers["X-Token"], ctx.Request.ContentType, body)
                        : string.Format("<reply><method>{0}</method><token>{1}</token><type>{2}</type><doors><door><id>1</id></door><door><id>2</id></door></doors></reply>", ctx.Request.HttpMethod, ctx.Request.Headers["X-Token"], ctx.Request.ContentType);
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = responseType;
                    var bytes = Encoding.UTF8.GetBytes(echo);
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response sends it; without this the action would keep waiting
                    // for it.
                    ctx.Response.Close();
                });

                // @{Session.door} appears in the address, a header and the body, so all three are
                // checked for substitution: /door/7, tok-7 and {"door": 7 }. Method is given in
                // lower case, and the server must still see PUT.
                var plan = LinkingSetup.Parse(@"{ ""Action"": { ""_Type"": ""HttpRequest"", ""Parameters"": {
                    ""Address"": ""http://127.0.0.1:" + port + @"/door/@{Session.door}"", ""Method"": ""put"",
                    ""Headers"": { ""X-Token"": ""tok-@{Session.door}"" },
                    ""Body"": ""{\""door\"": @{Session.door} }"", ""ContentType"": ""application/json"" } },
                    ""InitVar"": { ""door"": ""7"" } }");
                // The plan's InitVar values become the context variables that @{Session.x} reads.
                var context = new ActionContext(null, plan, null, plan.InitialVariables);

                var result = await plan.StartingAction.Action(context);
                await served;

                // Only 200 counts as success. A 404 still returns an HttpRequestActionResult
                // rather than throwing.
                Assert.Equal(status == 200, result.IsSuccessful);
                var response = Assert.IsType<HttpRequestActionResult>(result.Result);
                Assert.Equal((HttpStatusCode)status, response.StatusCode);
                Assert.IsType(wrapper, response.Content);

                // After this, the response can be read through @{LastResult...} expressions.
                context.SetLastResult(result.Result);
                // XML content is addressed from its root element, so the same paths take a
                // "reply." prefix; JSON is addressed from the object itself.
                string root = responseType.EndsWith("json") ? "" : "reply.";
                // StatusCode resolves to the enum name, e.g. "OK" for 200 and "NotFound" for 404.
                Assert.Equal(((HttpStatusCode)status).ToString(), Get(context, "@{LastResult.StatusCode}"));
                Assert.Equal("PUT", Get(context, "@{LastResult.Content." + root + "method}"));
                Assert.Equal("tok-7", Get(context, "@{LastResult.Content." + root + "token}"));
                // StartsWith allows parameters, such as a charset, after the media type.
                Assert.StartsWith("application/json", Get(context, "@{LastResult.Content." + root + "type}"));
                // In the XML case an element comes back as a dictionary. doors[1] is zero-based,
                // so it is the second door, with id "2".
                if (root == "")
                    Assert.Equal("7", Get(context, "@{LastResult.Content.body.door}"));
                else
                    Assert.Equal("2", ((IDictionary<string, object>)context.GetLastResultVariable("Content.reply.doors[1]"))["id"]);
            }
            finally
            {
                // Releases the prefix even when an assertion fails.
                listener.Close();
            }
        }

        /// <summary>
        /// Answers only FindEmailConfiguration, with the given configuration.
        /// </summary>
        private class EmailConfigOnly : RealProxy
        {
            private readonly EmailConfiguration config;

            /// <summary>
            /// Proxying the interface lets the transparent proxy be cast to ILinkingDataManager
            /// without implementing every member.
            /// </summary>
            public EmailConfigOnly(EmailConfiguration config) : base(typeof(ILinkingDataManager))
            {
                this.config = config;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Any other member throws, so the test fails if the action touches other data.
                if (call.MethodName != "FindEmailConfiguration")
                    throw new NotSupportedException(call.MethodName);
                // The configuration is returned as an already completed task, with no out
                // arguments.
                return new ReturnMessage(Task.FromResult(config), null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public async Task Email_in_single_tenant_mode_looks_up_its_configuration_in_the_main_database()
        {
            // No SQL Server here: a listener at the main connection string's address sees the attempt.
            var database = new TcpListener(IPAddress.Loopback, 0);
            database.Start();
            try
            {
                // The accept is started before the action so the connection attempt is caught.
                // Closing the client at once makes SqlClient fail quickly with SqlException. In
                // the connection string below, "host,port" is the SqlClient form for a port, and
                // Connect Timeout=2 bounds the wait.
                var accepted = database.AcceptTcpClientAsync();
                accepted.ContinueWith(a => a.Result.Close());
                // The single tenant as HCAuthProvider builds it; MultiTenant.config lists no tenant.
                var tenant = new MultiTenantConfigurationItem { Id = Guid.Empty,
                    ConnectionString = "Data Source=127.0.0.1," + ((IPEndPoint)database.LocalEndpoint).Port + ";User Id=sa;Password=none;Connect Timeout=2" };
                // The dependencies are set through private fields. The names must match those
                // fields, or GetField returns null and SetValue throws. The configuration manager
                // returns a configuration with no tenants.
                var data = new LinkingDataManager();
                foreach (var field in new Dictionary<string, object> {
                    { "multiTenantConfigurationManager", Mock.Of<IMultiTenantConfigurationManager>(a => a.LoadConfiguration() == new MultiTenantConfiguration()) },
                    { "connectionFactory", new SqlConnectionFactory("") }, { "cacheClient", new TenantCacheClient() } })
                    typeof(LinkingDataManager).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(data, field.Value);
                // To and Subject are both given because a missing required parameter fails
                // validation before any lookup.
                var action = new EmailAction(new Dictionary<string, object> { { "To", "a@site.test" }, { "Subject", "s" } }, data);

                await Assert.ThrowsAsync<SqlException>(() => action.ToExecutable().Action(new ActionContext(tenant.AsTenantConfig(), null, null, new Dictionary<string, object>())));
                // True only if the lookup really connected to the listener's address; the 5 s wait
                // bounds the test.
                Assert.True(accepted.Wait(5000));
            }
            finally
            {
                database.Stop();
            }
        }

        /// <summary>
        /// A one-message SMTP server on loopback that takes mail only after AUTH LOGIN as door/s3cret:
        /// records the envelope recipients and the DATA text.
        /// </summary>
        private static async Task<Tuple<List<string>, string>> ServeOneMail(TcpListener listener)
        {
            var recipients = new List<string>();
            var data = new StringBuilder();
            using (var client = await listener.AcceptTcpClientAsync())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                // SMTP clients wait for the 220 greeting before sending anything.
                await writer.WriteLineAsync("220 localhost ready");
                string line;
                bool loggedIn = false;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    // Only the first word is compared, in upper case. AUTH LOGIN is matched only
                    // as the whole line.
                    string verb = line.Split(' ')[0].ToUpper();
                    // The multi-line reply ("250-" then "250 ") advertises LOGIN as the only auth
                    // mechanism.
                    if (verb == "EHLO" || verb == "HELO")
                        await writer.WriteLineAsync("250-localhost\r\n250 AUTH LOGIN");
                    else if (line == "AUTH LOGIN")
                    {
                        await writer.WriteLineAsync("334 VXNlcm5hbWU6");
                        // Each reply to a 334 prompt is a Base64 line, decoded as UTF-8.
                        string user = Encoding.UTF8.GetString(Convert.FromBase64String(await reader.ReadLineAsync()));
                        await writer.WriteLineAsync("334 UGFzc3dvcmQ6");
                        // Only the expected pair logs in. Anything else gets 535, and MAIL then
                        // keeps getting 530. After login, MAIL falls through to "250 OK".
                        loggedIn = user + ":" + Encoding.UTF8.GetString(Convert.FromBase64String(await reader.ReadLineAsync())) == "door:s3cret";
                        await writer.WriteLineAsync(loggedIn ? "235 accepted" : "535 refused");
                    }
                    else if (verb == "MAIL" && !loggedIn)
                        await writer.WriteLineAsync("530 authentication required");
                    else if (verb == "RCPT")
                    {
                        recipients.Add(line.Substring(line.IndexOf('<') + 1).TrimEnd('>'));
                        await writer.WriteLineAsync("250 OK");
                    }
                    else if (verb == "DATA")
                    {
                        await writer.WriteLineAsync("354 go ahead");
                        // Reads up to the lone "." that ends DATA; lines are stored as sent.
                        while ((line = await reader.ReadLineAsync()) != ".")
                            data.AppendLine(line);
                        await writer.WriteLineAsync("250 queued");
                    }
                    else if (verb == "QUIT")
                    {
                        await writer.WriteLineAsync("221 bye");
                        // Leaving the loop lets the using blocks close the connection, which
                        // completes the task the test awaits.
                        break;
                    }
                    else
                        await writer.WriteLineAsync("250 OK");
                }
            }
            return Tuple.Create(recipients, data.ToString());
        }

        [Fact]
        public async Task Email_is_sent_with_login_to_all_recipients_with_subject_body_and_attachment()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var server = ServeOneMail(listener);
                // The stored Password is Base64 of the plain text, while the server accepts only
                // the plain text, so login succeeds only if the action decodes it.
                var config = new EmailConfiguration { HostAddress = "127.0.0.1", HostPort = ((IPEndPoint)listener.LocalEndpoint).Port, ReplyAddress = "server@site.test",
                    Username = "door", Password = Convert.ToBase64String(Encoding.UTF8.GetBytes("s3cret")) };
                // The attachment reaches the action only as this wrapper's string form, passed in
                // a session variable, and the file name and content are expected in the mail. That
                // string must therefore lead back to the file.
                var file = new FileContentWrapper(new MemoryStream(Encoding.ASCII.GetBytes("badge log")), "log.txt", "application/octet-stream");

                // To holds two addresses separated by "; ", which must become two recipients.
                var action = new EmailAction(new Dictionary<string, object>
                {
                    { "To", "a@site.test; b@site.test" },
                    { "CC", "c@site.test" },
                    { "BCC", "d@site.test" },
                    { "Subject", "Door @{Session.door} forced" },
                    { "Body", "Door @{Session.door} was forced open" },
                    { "Attachment1", "@{Session.file}" },
                }, (ILinkingDataManager)new EmailConfigOnly(config).GetTransparentProxy());
                // No tenant and no plan: the proxy answers FindEmailConfiguration whatever the
                // context.
                var context = new ActionContext(null, null, null, new Dictionary<string, object> { { "door", "Front" }, { "file", file.ToString() } });

                var result = await action.ToExecutable().Action(context);
                // On failure, the assertion message shows the action's error result.
                Assert.True(result.IsSuccessful, result.ErrorResult == null ? "" : result.ErrorResult.ToString());
                var mail = await server;

                // Sorted because the order of the RCPT commands is not fixed. All four addresses,
                // BCC included, must be envelope recipients.
                Assert.Equal(new[] { "a@site.test", "b@site.test", "c@site.test", "d@site.test" }, mail.Item1.OrderBy(a => a).ToArray());
                string text = mail.Item2;
                Assert.Contains("From: server@site.test", text);
                Assert.Contains("Subject: Door Front forced", text);
                // The BCC address must not appear in the headers or body.
                Assert.DoesNotContain("d@site.test", text);
                Assert.Contains("Door Front was forced open", text);
                Assert.Contains("log.txt", text);
                // The attachment's Base64 content is checked, not just its name. The content is
                // short enough to fit on one line.
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("badge log")), text);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
