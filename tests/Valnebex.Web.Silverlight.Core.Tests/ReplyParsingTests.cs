/*
 * Tests the client's HTTP helpers, LoginService.TryLogin and the EventsManager media channel
 * against ReplyServer, a local HttpListener that answers every request with one fixed body and
 * records the last request's path, body and Authorization header. The login tests either parse the
 * reply through ResponseHelper or inspect only what the client sent. The media tests register a
 * RecordingHandler with the EventsManager singleton, initialize it and poll until the handler has
 * seen enough or ten seconds pass. Static state (SourceHost.BasicUrl, the browser product name,
 * the synchronization context and the singleton) is changed per test and put back in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Browser;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.Alarms;
using Valnebex.Web.Silverlight.Core.Events;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.Login;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Streams;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
using Xunit;

namespace Valnebex.Web.Silverlight.Core.Tests
{
    /// <summary>
    /// The client's requests and its reading of server replies: the XML replies of the HTTP layer
    /// and the parts of the media channel, served from 127.0.0.1.
    /// </summary>
    public class ReplyParsingTests
    {
        /// <summary>
        /// The cases cover a good reply, the same reply with a line break before the XML
        /// declaration, an error result with an empty Data element, and a cut-off document that
        /// must come back as a Failed result.
        /// </summary>
        [Theory]
        [InlineData("<?xml version=\"1.0\" encoding=\"utf-8\"?><Response><Header><Result>0</Result><Description>OK</Description><Context>0</Context></Header>" +
                    "<Data><User>admin</User><ServerTime>2026-12-13</ServerTime><ValnebexId>abc123</ValnebexId></Data></Response>", 0, "abc123")]
        [InlineData("\r\n<?xml version=\"1.0\" encoding=\"utf-8\"?><Response><Header><Result>0</Result><Description>OK</Description><Context>0</Context></Header>" +
                    "<Data><User>admin</User><ServerTime>2026-12-13</ServerTime><ValnebexId>abc123</ValnebexId></Data></Response>", 0, "abc123")]
        [InlineData("<Response><Header><Result>1002</Result><Description>bad password</Description><Context>0</Context></Header><Data /></Response>", 1002, null)]
        [InlineData("<Response><Header><Result>0</Result></Head", (int)ReportResults.Failed, null)]
        public void LoginReplyIsReadThroughTheHttpLayer(string body, int expectedResult, string expectedId)
        {
            // keepOpen false makes the server send a Content-Length and close, so the whole reply
            // can be read.
            using (var server = new ReplyServer(body, keepOpen: false))
            {
                HeaderedResponse response = null;
                // The callback runs on another thread, and the event lets the test block until it
                // has stored the parsed response.
                var done = new ManualResetEvent(false);
                HttpUtil.RequestGetWebResponse(server.BaseUrl + "session?type=webclient", HttpUtil.POST, null, (webResponse, state) =>
                {
                    response = ResponseHelper.GetResponseFromWebResponse(webResponse, typeof(GetLoginResponseData));
                    done.Set();
                }, null);

                // If the callback never runs, the test fails here after ten seconds instead of
                // hanging, with response still null.
                Assert.True(done.WaitOne(10000));
                var login = Assert.IsType<GetLoginResponseData>(response);
                Assert.Equal(expectedResult, login.Header.Result);
                // IsResponseOk must be true exactly when Result is 0: true for the first two cases
                // and false for 1002 and for Failed.
                Assert.Equal(expectedResult == 0, ResponseHelper.IsResponseOk(login));
                // Data is dereferenced in every case, so parsing must yield a Data object even for
                // the error and truncated replies, with a null id there.
                Assert.Equal(expectedId, login.Data.ValnebexId);
            }
        }

        /// <summary>
        /// One browser name expects the credentials form-encoded in the body and no Authorization
        /// header; the other expects an empty body and a Basic header. The @, &amp; and = in the
        /// test credentials show that escaping is applied.
        /// </summary>
        [Theory]
        [InlineData("Safari", "username=ann%40site&password=p%26ss%3D1", null)]
        [InlineData("Chrome", "", "Basic YW5uQHNpdGU6cCZzcz0x")]
        public void LoginKeepsTheCredentialsOutOfTheUrl(string browser, string expectedBody, string expectedAuthorization)
        {
            // Only the request is checked: Mono's dispatcher cannot hand the reply to a UI thread, so
            // the reply's callback throws. TryLogin runs under a context of its own, so that the
            // callback is never posted to the test's context, which would fail the test with it.
            using (var server = new ReplyServer("<Response />", keepOpen: false))
            {
                // Both values are static and shared with other tests, so they are saved here and
                // restored in the finally block.
                string previous = SourceHost.BasicUrl;
                SynchronizationContext testContext = SynchronizationContext.Current;
                SourceHost.BasicUrl = server.BaseUrl;
                // The product name picks which of the two credential forms TryLogin sends.
                HtmlPage.BrowserInformation.ProductName = browser;
                SynchronizationContext.SetSynchronizationContext(new QuietContext());
                try
                {
                    // TryLogin is private and static, so it is reached by reflection with a user
                    // name and a password that need escaping.
                    typeof(LoginService).GetMethod("TryLogin", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "ann@site", "p&ss=1" });
                    // Received is set once the server has read the request, so this waits for the
                    // request only, not for the client to handle the reply.
                    Assert.True(server.Received.WaitOne(10000));
                }
                finally
                {
                    // The test's own context is restored before the static values, undoing the
                    // setup in reverse order.
                    SynchronizationContext.SetSynchronizationContext(testContext);
                    HtmlPage.BrowserInformation.ProductName = string.Empty;
                    SourceHost.BasicUrl = previous;
                }
                // The values were recorded by the server thread before Received was set, so they
                // can be read after the wait.
                Assert.Equal("/session?type=webclient", server.LastPathAndQuery);
                Assert.Equal(expectedBody, server.LastBody);
                Assert.Equal(expectedAuthorization, server.LastAuthorization);
            }
        }

        [Fact]
        public void MediaChannelDeliversFramesAndAlarms()
        {
            // The smallest byte run that begins and ends with the JPEG start and end markers.
            byte[] jpeg = { 0xFF, 0xD8, 0x01, 0x02, 0xFF, 0xD9 };
            // Two parts in one body: a frame for context 12, then an alarm part whose key=value
            // lines end with a blank line.
            string body = FramePart("MJPEG", 12, 1000, 320, 240, jpeg) +
                "--myboundry\r\nContentType=ALARM\r\nAlarmType=4\r\nAlarmValue=1\r\nTimeZone=0\r\nGmtTime=0\r\nLocalTime=0\r\n" +
                "SiteName=Site A\r\nDeviceName=Camera 1\r\nSiteUri=s1\r\nDeviceUri=d1\r\n\r\n";

            // Waits until at least one frame and one alarm have arrived, or until the deadline.
            var handler = RunMediaChannel(body, h => h.Frames.Count >= 1 && h.Alarms.Count >= 1);

            // Assert.Single also fails if the frame was delivered twice.
            var frame = Assert.Single(handler.Frames);
            Assert.Equal(jpeg, frame.Bytes);
            // The MJPEG content type is expected to surface as VideoFormat.JPEG, and the part's
            // header values as the frame's fields.
            Assert.Equal(VideoFormat.JPEG, frame.Format);
            Assert.Equal(1000UL, frame.TimeStamp);
            Assert.Equal(320, frame.Width);
            Assert.Equal(240, frame.Height);
            var alarm = Assert.Single(handler.Alarms);
            Assert.Equal(AlarmType.AlarmVideoLoss, alarm.AlarmType);
            Assert.Equal("Camera 1", alarm.DeviceName);
        }

        [Fact]
        public void MediaChannelSkipsAMalformedPartAndReadsTheNextOne()
        {
            byte[] good = { 1, 2, 3 };
            // This part's TimeStamp cannot be read as a number, yet its Length and payload are
            // well formed, so only the header parse can fail.
            string malformed = "--myboundry\r\nContentType=MJPEG\r\nContext=12\r\nTimeStamp=not-a-number\r\nWidth=1\r\nHeight=1\r\nSampleRate=0\r\nLength=4\r\n\r\nAQID\r\n";
            // The third part is for context 99, which the handler does not report, so it must be
            // filtered out.
            string body = malformed + FramePart("MJPEG", 12, 2000, 1, 1, good) + FramePart("MJPEG", 99, 3000, 1, 1, good);

            var handler = RunMediaChannel(body, h => h.Frames.Count >= 1);
            // Gives the later parts time to arrive, so a single frame shows the context-99 part
            // was dropped rather than not yet read.
            Thread.Sleep(200);

            // Only the well-formed part for the handler's own context arrives.
            var frame = Assert.Single(handler.Frames);
            Assert.Equal(2000UL, frame.TimeStamp);
            Assert.Equal(good, frame.Bytes);
        }

        /// <summary>
        /// Length is the length of the base64 text, not of the payload: 3 payload bytes give 4
        /// characters and Length=4. The payload is followed by CRLF before the next boundary.
        /// </summary>
        private static string FramePart(string contentType, int context, ulong timeStamp, int width, int height, byte[] payload)
        {
            string base64 = Convert.ToBase64String(payload);
            return string.Format("--myboundry\r\nContentType={0}\r\nContext={1}\r\nTimeStamp={2}\r\nWidth={3}\r\nHeight={4}\r\nSampleRate=0\r\nLength={5}\r\n\r\n{6}\r\n",
                contentType, context, timeStamp, width, height, base64.Length, base64);
        }

        /// <summary>
        /// The handler's context, 12, matches the frame parts the tests build. The loop does not
        /// assert the condition itself, so a timeout shows up as a failed assertion in the caller.
        /// </summary>
        private static RecordingHandler RunMediaChannel(string body, Func<RecordingHandler, bool> until)
        {
            var handler = new RecordingHandler(12);
            using (var server = new ReplyServer(body, keepOpen: true))
            {
                string previous = SourceHost.BasicUrl;
                SourceHost.BasicUrl = server.BaseUrl;
                try
                {
                    // The handler is registered under both interfaces so that frames and alarms
                    // both reach it.
                    EventsManager.Instance.Register((IFrameHandler)handler);
                    EventsManager.Instance.Register((IEventHandler)handler);
                    // The id passed here must come back as the media request's query string, which
                    // is checked below.
                    Assert.True(EventsManager.Instance.Initialize("abc123"));
                    DateTime deadline = DateTime.UtcNow.AddSeconds(10);
                    while (!handler.Check(until) && DateTime.UtcNow < deadline)
                    {
                        Thread.Sleep(20);
                    }
                    // Checked after the wait, once the channel's request has certainly reached the
                    // server.
                    Assert.Equal("/media?valnebex_id=abc123", server.LastPathAndQuery);
                }
                finally
                {
                    // The finally runs before the using block disposes the server, so the channel
                    // is torn down before its open reply is aborted.
                    EventsManager.Destroy();
                    SourceHost.BasicUrl = previous;
                }
            }
            return handler;
        }

        /// <summary>
        /// Its lists are written from the channel's thread while the test thread polls them, so
        /// every access goes through lock (this).
        /// </summary>
        private sealed class RecordingHandler : IFrameHandler, IEventHandler
        {
            private readonly ulong _context;
            public readonly List<(byte[] Bytes, VideoFormat Format, ulong TimeStamp, int Width, int Height)> Frames = new List<(byte[], VideoFormat, ulong, int, int)>();
            public readonly List<Alarm> Alarms = new List<Alarm>();

            public RecordingHandler(ulong context) { _context = context; }

            /// <summary>
            /// Runs the caller's condition under the same lock as the writers, so the counts it
            /// reads are consistent.
            /// </summary>
            public bool Check(Func<RecordingHandler, bool> condition) { lock (this) return condition(this); }

            /// <summary>
            /// The only context this handler reports; frames tagged with other contexts are
            /// expected not to reach it.
            /// </summary>
            public IEnumerable<ulong> GetContextIds() { return new[] { _context }; }
            public void HandleNewVideoFrame(byte[] aFrameBytes, VideoFormat format, ulong timeStamp, int width, int height)
            {
                lock (this) Frames.Add((aFrameBytes, format, timeStamp, width, height));
            }
            public void HandleNewAlarm(Alarm alarm) { lock (this) Alarms.Add(alarm); }
            /// <summary>
            /// The remaining callbacks are not checked by these tests and do nothing.
            /// </summary>
            public void HandleNewAudioFrame(byte[] aFrameBytes, int sampleRate, ulong timeStamp) { }
            public void OnEventEndOfFile(ulong nContextId) { }
            public void OnEventEndOfPlaybackChunk(ulong nContextId) { }
            public void OnEventEndOfStream(ulong nContextId) { }
            public void OnEventNoPlaybackRecord(ulong nContextId) { }
            public void OnEventUnsupportedResolution(ulong nContextId) { }
            public void OnEventUnsupportedFormat(ulong nContextId) { }
            public void OnEventUnauthorizedAction(ulong nContextId) { }
        }

        /// <summary>
        /// Runs what is posted to it at once, as the current context, so that the request's later
        /// steps post to it too, and drops what they throw.
        /// </summary>
        private sealed class QuietContext : SynchronizationContext
        {
            /// <summary>
            /// Runs the callback at once on the posting thread with this context set as current, so
            /// later posts it makes also run inline. Anything thrown is dropped, and the previous
            /// context is restored even on failure.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                SynchronizationContext previous = Current;
                SetSynchronizationContext(this);
                try { d(state); }
                catch (Exception) { }
                finally { SetSynchronizationContext(previous); }
            }
        }

        /// <summary>
        /// Answers every request on 127.0.0.1 (a free port) with the body; keepOpen leaves the
        /// reply open after it, as the media channel's is, until disposed.
        /// </summary>
        private sealed class ReplyServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly List<HttpListenerResponse> _open = new List<HttpListenerResponse>();

            public ReplyServer(string body, bool keepOpen)
            {
                // Binding port 0 makes the system pick a free port, which is read and released for
                // the HttpListener to use.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseUrl = "http://127.0.0.1:" + port + "/";
                _listener.Prefixes.Add(BaseUrl);
                _listener.Start();
                // A background thread, so a listener still blocked in GetContext does not keep the
                // test process alive.
                new Thread(() =>
                {
                    try
                    {
                        while (_listener.IsListening)
                        {
                            // Blocks until a request arrives. Once the listener is closed it
                            // throws, and the catch below ends the thread.
                            HttpListenerContext context = _listener.GetContext();
                            // Overwritten on each request, so these always describe the most
                            // recent one.
                            LastPathAndQuery = context.Request.Url.PathAndQuery;
                            LastAuthorization = context.Request.Headers["Authorization"];
                            using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                            {
                                LastBody = reader.ReadToEnd();
                            }
                            // Set after the body has been read but before the reply is written, so
                            // waiters see the request fields already filled in.
                            Received.Set();
                            byte[] bytes = Encoding.UTF8.GetBytes(body);
                            if (keepOpen)
                            {
                                // Chunked encoding with an explicit flush delivers the body now
                                // while the response stays open, as a streaming channel would.
                                context.Response.SendChunked = true;
                                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                                context.Response.OutputStream.Flush();
                                // Kept so that Dispose can abort it; without that, the client's
                                // read would stay open.
                                lock (_open) _open.Add(context.Response);
                            }
                            else
                            {
                                // A fixed length followed by Close gives the client a complete,
                                // ended reply.
                                context.Response.ContentLength64 = bytes.Length;
                                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                                context.Response.Close();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // The listener was stopped.
                    }
                }) { IsBackground = true }.Start();
            }

            public string BaseUrl { get; private set; }
            public string LastPathAndQuery { get; private set; }
            public string LastBody { get; private set; }
            public string LastAuthorization { get; private set; }
            /// <summary>
            /// A ManualResetEvent stays set once set, so a wait that starts after the request still
            /// returns at once.
            /// </summary>
            public readonly ManualResetEvent Received = new ManualResetEvent(false);

            /// <summary>
            /// Aborts the held-open responses under the same lock used to add them, then closes the
            /// listener, which unblocks the accept loop.
            /// </summary>
            public void Dispose()
            {
                lock (_open)
                {
                    foreach (var response in _open)
                    {
                        try { response.Abort(); } catch (Exception) { }
                    }
                }
                _listener.Close();
            }
        }
    }
}
