/*
 * Exercises a panel communication server from the outside: packet header parsing, panel message
 * parsing, the per-session outgoing queue over real loopback sockets, status subscriptions and
 * anti-passback, panel table updates, and table formatting. CommServerSetup's static constructor
 * fills the IOC container once per AppDomain, and every class that needs those services calls Init
 * first to force it. Call and Field reach private members by reflection, and ConnectedPanel
 * registers mocked sessions in the one PanelStateManager shared by all tests, so panels from
 * earlier tests stay registered. For that reason each test gives its panels their own tenant and
 * session ids. The panel update test runs in a separate AppDomain so that the program's IOC
 * configuration loads apart from these registrations.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Moq;
using ProtectorNet.AD;
using ProtectorNet.APB;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.ByteTable;
using ProtectorNet.CommServer;
using ProtectorNet.CommServer.Framework.Json.Tables;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Linking.Actions;
using ProtectorNet.StartupHelpers;
using ServiceStack.OrmLite;
using Xunit;

namespace ProtectorNet.Tests
{
    /// <summary>
    /// Services the communication server resolves when it is built. The panel registry is the real
    /// PanelStateManager; the database-backed ones are stand-ins, since no SQL Server runs here.
    /// </summary>
    internal static class CommServerSetup
    {
        /// <summary>
        /// The concrete registry, kept so ConnectedPanel can call AddConnection on it. The cast in
        /// the constructor throws InvalidCastException if IOC already held a different
        /// IPanelStateManager.
        /// </summary>
        internal static readonly PanelStateManager StateManager;

        /// <summary>
        /// Runs once per AppDomain, before any static member is first used. Every registration
        /// below goes through Ensure, so a service registered earlier in the domain is kept and not
        /// replaced.
        /// </summary>
        static CommServerSetup()
        {
            // Registered first so that the next line resolves the same instance the server code
            // will get from IOC.
            Ensure<IPanelStateManager>(() => new PanelStateManager());
            StateManager = (PanelStateManager)IOC.R<IPanelStateManager>();
            // Mock.Of gives loose mocks, which answer members that have no setup with default
            // values instead of throwing.
            Ensure(() => Mock.Of<IRealtimeNotificationReporter>());
            Ensure(() => Mock.Of<IPanelDataManager>());
            Ensure(() => Mock.Of<IPanelDirector>());
            Ensure(() => Mock.Of<INotificationManager>());
            Ensure(() => Mock.Of<IByteTableManager>());
            Ensure(() => Mock.Of<ITableUpdateManager>());
            Ensure(() => Mock.Of<IADDataManager>());
            Ensure(() => Mock.Of<IMultiTenantConfigurationManager>());
            Ensure(() => Mock.Of<IDbConnectionFactory>());
            Ensure(() => Mock.Of<ILicenseManager>());
            Ensure<ICommServerLink>(() => new LocalCommServerLink());
        }

        /// <summary>
        /// Has an empty body on purpose: calling any static member is what forces the static
        /// constructor to run.
        /// </summary>
        internal static void Init() { }

        /// <summary>
        /// Calls create only when the lookup with false yields null. A second Ensure for the same
        /// type therefore neither builds nor registers anything.
        /// </summary>
        private static void Ensure<T>(Func<T> create) where T : class
        {
            if (IOC.R<T>(false) == null)
                IOC.ManualRegister(create());
        }

        /// <summary>
        /// Picks the first instance method, public or not, whose name and parameter count match and
        /// whose first parameter accepts args[0]. Overloads are only told apart by that first
        /// argument. A null first argument never matches, because IsInstanceOfType(null) is false.
        /// If nothing matches, First throws InvalidOperationException. Private methods declared on
        /// a base class are not found.
        /// </summary>
        internal static object Call(object target, string method, params object[] args)
        {
            var m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(a => a.Name == method && a.GetParameters().Length == args.Length && (args.Length == 0 || a.GetParameters()[0].ParameterType.IsInstanceOfType(args[0])));
            return m.Invoke(target, args);
        }

        /// <summary>
        /// Looks only at non-public instance fields visible on the runtime type, which leaves out
        /// private fields of base classes. A wrong name makes GetField return null, and the
        /// GetValue call then throws NullReferenceException.
        /// </summary>
        internal static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Builds a panel session whose Send records each command in sent, in order, and returns a
        /// completed task. Tests can then inspect exactly what the server sent to that panel.
        /// </summary>
        internal static Mock<IPanelSession> ConnectedPanel(string tenantId, uint panelId, ushort sessionId, List<ICommand> sent)
        {
            var panel = new Mock<IPanelSession>();
            panel.SetupGet(a => a.TenantId).Returns(tenantId);
            panel.SetupGet(a => a.PanelId).Returns(panelId);
            panel.SetupGet(a => a.SessionId).Returns(sessionId);
            // The last part of the MAC comes from the session id in hex. "X2" only sets a minimum
            // width, so 4105 gives "1009", and distinct session ids give distinct MACs.
            panel.SetupGet(a => a.MacAddress).Returns("00:11:22:33:44:" + sessionId.ToString("X2"));
            panel.SetupGet(a => a.PanelModel).Returns(new PanelModel { FirmwareDeviceType = FirmwareVersion.FirmwareDeviceType.ODM });
            // Locks the list because server code may send to the panel from other threads while
            // the test reads it.
            panel.Setup(a => a.Send(It.IsAny<ICommand>())).Returns<ICommand>(c => { lock (sent) sent.Add(c); return Task.FromResult(0); });
            // Waits so the panel is in the registry before the caller triggers any server code
            // that looks it up.
            StateManager.AddConnection(panel.Object).Wait();
            return panel;
        }
    }

    public class CommServerPanelHeaderTests
    {
        /// <summary>
        /// Thirty-two bytes give a 256-bit AES key. The encryption test uses the same array that
        /// NewSession puts on the session, so the parser can decrypt what the test encrypted.
        /// </summary>
        private static readonly byte[] Key = Enumerable.Range(1, 32).Select(a => (byte)a).ToArray();

        /// <summary>
        /// No server and unused socket arguments: FromBytes only needs the session's format flag
        /// and key.
        /// </summary>
        private static PanelSession NewSession()
        {
            CommServerSetup.Init();
            return new PanelSession(null, new SocketAsyncEventArgs(), new SocketAsyncEventArgs()) { IsNewFormat = true, EncryptionKey = Key };
        }

        /// <summary>
        /// Builds an 8-byte header: a fixed first byte, the type byte, the panel id as four bytes
        /// and the length as two bytes, both in machine byte order. On little-endian hardware,
        /// 0x01020304 becomes 04 03 02 01.
        /// </summary>
        private static byte[] Header(PanelPacketType type, uint panelId, int length)
        {
            return new byte[] { 0xA5, (byte)type }.Concat(BitConverter.GetBytes(panelId)).Concat(BitConverter.GetBytes((short)length)).ToArray();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)] // before the packet id byte: all that follows the header is content
        public void PlainPacketGivesTypePanelIdPacketIdAndContent(bool newFormat)
        {
            // One packet and the first byte of the next.
            var data = Header(PanelPacketType.Event, 0x01020304, 4).Concat(new byte[] { 9, 0xAA, 0xBB, 0xCC, 0xA5 }).ToArray();
            // NewSession always turns on the new format, so the old-format case switches it off
            // here.
            var session = NewSession();
            session.IsNewFormat = newFormat;

            PanelHeader header;
            int processed;
            // The buffer holds 13 bytes: the 8-byte header, the 4 content bytes it declares, and
            // one byte of the next packet. Only the first 12 count as processed. The trailing byte
            // is left for the next call.
            var more = PanelHeader.FromBytes(session, data, 0, data.Length, out header, out processed);

            Assert.True(more);
            Assert.Equal(12, processed);
            Assert.Equal(PanelPacketType.Event, header.PacketType);
            Assert.Equal(0x01020304u, header.PanelId);
            Assert.Equal(newFormat ? (byte?)9 : null, header.PacketId);
            // In the new format the first content byte (9) is taken as the packet id, leaving
            // three content bytes. In the old format all four bytes are content.
            Assert.Equal(newFormat ? new byte[] { 0xAA, 0xBB, 0xCC } : new byte[] { 9, 0xAA, 0xBB, 0xCC }, header.Content);
            Assert.False(header.IsEncrypted);
        }

        [Fact]
        public void EncryptedPacketIsDecryptedWithThePanelKey()
        {
            // Session id 0, type, padding, packet id 7, three content bytes: 8 bytes, 8 of padding.
            var plain = new byte[16];
            // Inside the block, byte 2 carries the real packet type, and the outer header's type
            // only marks the packet as encrypted.
            plain[2] = (byte)PanelPacketType.IsServerThere;
            plain[3] = 8;
            plain[4] = 7;
            plain[5] = 1; plain[6] = 2; plain[7] = 3;
            byte[] cipher;
            // ECB without padding works because the plaintext is exactly one 16-byte AES block.
            // With PaddingMode.None, TransformFinalBlock needs a whole number of blocks.
            using (var aes = new AesManaged { Mode = CipherMode.ECB, Padding = PaddingMode.None, Key = Key })
                cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, 16);
            // The outer length is the cipher length, 16. The panel id 42 comes from this outer
            // header, not from the decrypted block.
            var data = Header(PanelPacketType.Encryped2, 42, 16).Concat(cipher).ToArray();

            PanelHeader header;
            int processed;
            PanelHeader.FromBytes(NewSession(), data, 0, data.Length, out header, out processed);

            Assert.True(header.IsEncrypted);
            Assert.Equal(PanelPacketType.IsServerThere, header.PacketType);
            Assert.Equal(42u, header.PanelId);
            Assert.Equal((byte?)7, header.PacketId);
            // Five bytes come before the content (session id, type, padding byte, length byte,
            // packet id). The inner length of 8 therefore leaves 3 content bytes, and the 8 bytes
            // that follow are ignored.
            Assert.Equal(new byte[] { 1, 2, 3 }, header.Content);
            // The 8-byte outer header plus the 16 cipher bytes.
            Assert.Equal(24, processed);
        }

        [Theory]
        [InlineData(7, 0)]   // shorter than the 8-byte header
        [InlineData(10, 4)]  // header says 4 bytes follow, only 2 arrived
        public void ShortPacketIsRefused(int available, int declaredLength)
        {
            // The header plus two bytes makes 10, cut to the number available. With 7 bytes the
            // header itself is incomplete. With 10, the header declares 4 content bytes but only 2
            // are present.
            var data = Header(PanelPacketType.Event, 1, declaredLength).Concat(new byte[] { 1, 2 }).Take(available).ToArray();

            PanelHeader header;
            int processed;
            // A refused buffer gives false, a null header and 0 processed, so none of its bytes
            // count as consumed.
            Assert.False(PanelHeader.FromBytes(NewSession(), data, 0, data.Length, out header, out processed));
            Assert.Null(header);
            Assert.Equal(0, processed);
        }
    }

    public class CommServerPanelMessageTests
    {
        [Fact]
        public void NewFormatLoginReadsThePanelNameAfterTheAreaName()
        {
            // The fields sit at fixed offsets in a zero-filled buffer: the area name has 16 bytes
            // from offset 6, so the panel name starts at 22. The assertions show that the trailing
            // zeros of each field are not part of the names read back.
            var data = new byte[97];
            new byte[] { 0, 0x11, 0x22, 0x33, 0x44, 0x55 }.CopyTo(data, 0);
            System.Text.Encoding.ASCII.GetBytes("Lobby").CopyTo(data, 6);
            System.Text.Encoding.ASCII.GetBytes("Front Door").CopyTo(data, 22);
            new byte[] { 0x40, 0x24, 0x09, 0x13 }.CopyTo(data, 75); // firmware 13092440
            new byte[] { 24, 3, 10, 12, 30, 0 }.CopyTo(data, 83);   // login time 2024-03-10 12:30:00

            // The second argument selects the new-format field layout.
            var login = LoginPanelCommand.PopulateFieldsFromData(data, true);

            Assert.Equal("Lobby", login.AreaName);
            Assert.Equal("Front Door", login.PanelName);
        }

        [Theory]
        [InlineData(typeof(GoFireAlarmModeCommand), ServerPacketType.Go_Fire_Alarm_Mode, PanelPacketType.Go_Fire_Alarm_Mode_Ack)]
        [InlineData(typeof(StopFireAlarmModeCommand), ServerPacketType.Stop_Fire_Alarm_Mode, PanelPacketType.Stop_Fire_Alarm_Mode_Ack)]
        public void FireAlarmModeCommandsGoOutAsTheirOwnPacketType(Type type, ServerPacketType sent, PanelPacketType answer)
        {
            // The session reports the old format, which the packet bytes below are built for.
            var session = Mock.Of<IPanelSession>(a => a.IsNewFormat == false);
            // Activator needs each command type to have a public parameterless constructor.
            var command = (CommandBase)Activator.CreateInstance(type);
            command.PanelId = 5;

            // Each fire alarm command becomes exactly one packet, and Single fails if there are
            // more.
            var packet = Assert.Single(command.ToServerCommand(session).Packets);

            // Byte 1 of the built packet is the server packet type, the same position the Header
            // helper uses for the panel's type byte.
            Assert.Equal((byte)sent, packet.GetBytes(session)[1]);
            // SuccessfullResponse is the panel packet type the queue treats as this command's
            // acknowledgement.
            Assert.Equal(answer, packet.SuccessfullResponse);
        }

        [Fact]
        public void DisplayStatusReadsThePanelClockOneBcdByteAField()
        {
            // The LCD text starts at offset 4 and the clock at offset 37. The zero bytes in
            // between belong to the display field.
            var data = new byte[44];
            System.Text.Encoding.ASCII.GetBytes("Door locked").CopyTo(data, 4);
            new byte[] { 0x24, 0x03, 0x10, 0, 0x12, 0x30, 0x45 }.CopyTo(data, 37); // 2024-03-10, Sunday, 12:30:45

            // Each clock byte is BCD: the high nibble gives tens and the low nibble gives units.
            // So 0x30 reads as 30 minutes and 0x45 as 45 seconds, not as their hex values.
            var status = SendMeDisplayStatusPanelCommand.PopulateFieldsFromData(data);

            Assert.Equal(new DateTime(2024, 3, 10, 12, 30, 45), status.CurrentTime);
            // The text is compared only at its start, up to the space that follows it, since the
            // rest of the fixed-width field is filler.
            Assert.StartsWith("Door locked ", status.LcdDisplay);
        }

        [Fact]
        public async Task IOBoardInputBlockOneStartsAtInput32()
        {
            CommServerSetup.Init();
            var reported = new List<uint>();
            var reporter = new Mock<IRealtimeNotificationReporter>();
            // The setup matches only calls whose last two arguments are null, so only plain status
            // reports are recorded, each by its input index in call order.
            reporter.Setup(a => a.InputStatus(It.IsAny<IPanelSession>(), It.IsAny<uint>(), It.IsAny<InputStatus?>(), null, null))
                .Callback<IPanelSession, uint, InputStatus?, OffOn?, OffOn?>((panel, index, status, overridden, enabled) => reported.Add(index))
                .Returns(Task.FromResult(0));
            // GetUninitializedObject skips every constructor and field initializer. The only
            // non-null field is the reporter that the next line sets by reflection.
            var director = (PanelDirectorV1)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(PanelDirectorV1));
            typeof(PanelDirectorV1).GetField("realtimeReporter", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(director, reporter.Object);
            // Content byte 0 selects the input block (1), and each following byte is the status of
            // one input. Two statuses should give two reports.
            var header = Mock.Of<IPanelHeader>(a => a.Content == new byte[] { 1, (byte)InputStatus.On, (byte)InputStatus.Off });

            // Call resolves the private handler by its two parameters, the first accepting the
            // mocked session. The returned task is awaited so that every report is in before the
            // assertion.
            await (Task)CommServerSetup.Call(director, "HandleChangedIOBoardInputStatus", Mock.Of<IPanelSession>(), header);

            // Inputs 32 and 33, zero-based.
            Assert.Equal(new uint[] { 31, 32 }, reported);
        }
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own listener and server.
    /// </summary>
    public class CommServerConnectionTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port, which the tests read back from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly CommunicationServer server;

        /// <summary>
        /// The short timing values keep the idle-disconnect test within a few seconds. At most four
        /// TCP clients are allowed.
        /// </summary>
        public CommServerConnectionTests()
        {
            CommServerSetup.Init();
            var config = new TCPServerConfiguration();
            config.SetDefaults();
            config.TimeToLiveInterval = 100;
            config.TimeBeforeAutoDisconnect = 300;
            config.MaxTCPClients = 4;
            server = new CommunicationServer(config);
            listener.Start();
        }

        /// <summary>
        /// Set once the listener's socket belongs to the server, so Dispose leaves it open.
        /// </summary>
        private bool listenerHandedToServer;

        public void Dispose()
        {
            // A listener the server accepts on stays open: closing it would fail the pending accept.
            if (!listenerHandedToServer)
                listener.Stop();
        }

        /// <summary>
        /// Makes one Receive of up to 288 bytes and has three outcomes: the bytes received, an
        /// empty array when the server closed the connection (Receive returns 0), or null when the
        /// timeout passes and Receive throws SocketException.
        /// </summary>
        private static byte[] Read(Socket client, int timeoutMs)
        {
            client.ReceiveTimeout = timeoutMs;
            // Matches the size of the send buffer that AcceptedSession gives the session, so one
            // read can hold a whole sent packet.
            var buffer = new byte[288];
            try
            {
                var n = client.Receive(buffer);
                return buffer.Take(n).ToArray();
            }
            catch (SocketException)
            {
                return null; // nothing arrived in time
            }
        }

        [Fact]
        public void AcceptsAConnectionAndDropsItWhenIdle()
        {
            // The server's own accept loop runs on a loopback listener (Start would bind every
            // address on the configured port).
            typeof(CommunicationServer).GetField("listenSocket", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(server, listener.Server);
            // Set before StartAccept, so Dispose does not stop the listener even if the test fails
            // after this point.
            listenerHandedToServer = true;
            // The accept loop's task is never awaited, so it keeps running until the listener
            // closes.
            var accepting = (Task)CommServerSetup.Call(server, "StartAccept");

            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);

                // Nothing is sent, so after TimeBeforeAutoDisconnect the server closes the socket.
                var started = DateTime.UtcNow;
                // The ten-second receive timeout is far longer than the server's disconnect delay.
                // A timeout would return null and fail the next assertion.
                var received = Read(client.Client, 10000);
                Assert.NotNull(received);
                Assert.Empty(received);
                // The window accepts a close near the 300 setting, allowing for timer slack, and
                // rules out an early drop or the ten-second receive timeout.
                Assert.InRange((DateTime.UtcNow - started).TotalMilliseconds, 200, 9000);
            }
        }

        /// <summary>
        /// The session as ProcessAccept builds it, on the accepted socket.
        /// </summary>
        private PanelSession AcceptedSession(Socket accepted)
        {
            // Mirrors the wiring the server would do: both event args carry the session as
            // UserToken, share the accepted socket, and the send args have a 288-byte buffer.
            var receiveArgs = new SocketAsyncEventArgs();
            var sendArgs = new SocketAsyncEventArgs();
            sendArgs.SetBuffer(new byte[288], 0, 288);
            var session = new PanelSession(server, receiveArgs, sendArgs) { IsNewFormat = true, PanelId = 77, MacAddress = "AA:BB:CC:DD:EE:FF" };
            receiveArgs.UserToken = session;
            sendArgs.UserToken = session;
            // IO_Send is private, so the delegate is bound by reflection. Without this handler, an
            // asynchronous SendAsync completion would run none of the server's code.
            sendArgs.Completed += (EventHandler<SocketAsyncEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<SocketAsyncEventArgs>), server,
                typeof(CommunicationServer).GetMethod("IO_Send", BindingFlags.Instance | BindingFlags.NonPublic));
            receiveArgs.AcceptSocket = accepted;
            sendArgs.AcceptSocket = accepted;
            return session;
        }

        [Fact]
        public async Task QueueSendsOnePacketAtATimeMatchesTheAckAndResendsAfterTheTimeout()
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                var accepted = listener.AcceptSocket();
                var session = AcceptedSession(accepted);

                // Both awaits return before any acknowledgement arrives: Send finishes once the
                // command is queued or sent, not when the panel answers.
                await session.Send(new WhatsYourTimeCommand(77));
                await session.Send(new WhatsYourTableVersionsCommand(77));

                var first = Read(client.Client, 3000);
                Assert.Equal((byte)ServerPacketType.WhatsYourTime, first[1]);
                // Bytes 2 to 5 hold the panel id, in the same layout the Header helper builds.
                Assert.Equal(77u, BitConverter.ToUInt32(first, 2));
                // The second waits for the panel's answer to the first.
                Assert.Null(Read(client.Client, 300));

                // An answer of another type is refused; the ack of the one in flight releases the next.
                await Assert.ThrowsAsync<InvalidOperationException>(() => session.ReceivedPacket(PanelPacketType.Logout));
                await session.ReceivedPacket(PanelPacketType.WhatsYourTime_Ack);
                var second = Read(client.Client, 3000);
                Assert.Equal((byte)ServerPacketType.WhatsYourTableVersions, second[1]);
                // Byte 8 is the first byte after the 8-byte header, which is where the header
                // parser reads the new-format packet id.
                Assert.NotEqual(first[8], second[8]); // each packet carries its own id

                // No answer: when the resend timer fires, the same packet goes out again.
                var queue = CommServerSetup.Field(session, "outgoingMessageQueue");
                Assert.True(((OutgoingMessageQueue)queue).IsPendingResponse);
                // Invokes the timer callback directly with the queue as its argument. Call matches
                // it because the queue is an instance of the callback's first parameter type.
                CommServerSetup.Call(queue, "TTLTimerElapsed", new object[] { queue });
                var resent = Read(client.Client, 3000);
                Assert.Equal((byte)ServerPacketType.WhatsYourTableVersions, resent[1]);

                await session.ReceivedPacket(PanelPacketType.WhatsYourTableVersions_Ack);
                // The acknowledgement for the resent packet clears the pending state, so nothing
                // is left in flight before Dispose.
                Assert.False(((OutgoingMessageQueue)queue).IsPendingResponse);
                session.Dispose();
                accepted.Close();
            }
        }

        [Fact]
        public async Task CommandsQueuedFromManyThreadsAreAllSent()
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                var accepted = listener.AcceptSocket();
                var session = AcceptedSession(accepted);
                // Reads the queue's internal collection so the test can check after each round
                // that nothing stayed queued.
                var queue = (BlockingCollection<TablePacket>)CommServerSetup.Field(CommServerSetup.Field(session, "outgoingMessageQueue"), "queue");

                // Acknowledgements need no answer, so each goes out as soon as the one before it.
                for (var round = 0; round < 200; round++)
                {
                    // A new four-party barrier for each round makes all four Send calls start
                    // together, which across 200 rounds gives 800 contended sends.
                    var start = new Barrier(4);
                    await Task.WhenAll(Enumerable.Range(0, 4).Select(a => Task.Run(() => { start.SignalAndWait(); return session.Send(new EventAcknowledgeCommand(77)); })));
                    // After all four sends of the round have completed, the collection must be
                    // empty. Any packet left behind would mean a send was never drained.
                    Assert.Empty(queue);
                }
                session.Dispose();
                accepted.Close();
            }
        }

        [Fact]
        public async Task ASendThatFailsLeavesNothingInFlight()
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                var accepted = listener.AcceptSocket();
                var session = AcceptedSession(accepted);
                var queue = (OutgoingMessageQueue)CommServerSetup.Field(session, "outgoingMessageQueue");

                // The send waits behind the one before it, and the socket closes meanwhile.
                session.Reset.WaitOne();
                var sending = Task.Run(() => queue.QueCommand(new WhatsYourTimeCommand(77)));
                // Waits up to 30 seconds for the queue to mark itself as sending, so the socket
                // closes while the send is held in the middle.
                Assert.True(SpinWait.SpinUntil(() => (bool)CommServerSetup.Field(queue, "isSending"), 30000));
                accepted.Close();
                session.Reset.Set();

                // The failed send ends as an UnknownError result, not as an exception.
                Assert.Equal(CommandDeniedReason.UnknownError, await sending);
                Assert.False(queue.IsPendingResponse);
                // Both flags must be cleared, or later commands would wait forever behind a send
                // that will never complete.
                Assert.False((bool)CommServerSetup.Field(queue, "isSending"));
                session.Dispose();
            }
        }

        /// <summary>
        /// Keeps what an async void method throws, which on a timer thread would end the process.
        /// </summary>
        private class PostedExceptions : SynchronizationContext
        {
            internal readonly List<Exception> Thrown = new List<Exception>();

            /// <summary>
            /// Runs each posted callback inline on the calling thread and records what it throws.
            /// An async void method posts its exception to the context that was current when it
            /// started.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); }
                catch (Exception ex) { Thrown.Add(ex); }
            }
        }

        [Fact]
        public async Task AResendThatFailsDoesNotEscapeTheTimerTick()
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                var accepted = listener.AcceptSocket();
                var session = AcceptedSession(accepted);
                var queue = CommServerSetup.Field(session, "outgoingMessageQueue");
                // Puts one packet in flight, so the timer tick below has something to resend.
                await session.Send(new WhatsYourTimeCommand(77));
                Assert.NotNull(Read(client.Client, 3000));

                // The tick's resend waits behind the send before it, and the socket closes meanwhile.
                session.Reset.WaitOne();
                var posted = new PostedExceptions();
                var tick = Task.Run(() =>
                {
                    // Set on the worker thread before the tick, so the async void callback
                    // captures this context. It is cleared in finally because pool threads are
                    // reused.
                    SynchronizationContext.SetSynchronizationContext(posted);
                    try { CommServerSetup.Call(queue, "TTLTimerElapsed", new object[] { queue }); }
                    finally { SynchronizationContext.SetSynchronizationContext(null); }
                });
                // The same handshake as in the failing-send test: the resend is held on Reset
                // while the socket closes.
                Assert.True(SpinWait.SpinUntil(() => (bool)CommServerSetup.Field(queue, "isSending"), 30000));
                accepted.Close();
                session.Reset.Set();
                await tick;

                // The failed resend must be handled inside the tick, so nothing reaches the
                // context.
                Assert.Empty(posted.Thrown);
                session.Dispose();
            }
        }
    }

    public class CommServerStatusAndApbTests
    {
        /// <summary>
        /// Builds an admin session of the given tenant, whose tenant configuration carries the same
        /// name.
        /// </summary>
        private static IAdminSession Admin(string tenantId)
        {
            var admin = new Mock<IAdminSession>();
            admin.SetupGet(a => a.TenantId).Returns(tenantId);
            admin.SetupGet(a => a.UserName).Returns("admin");
            admin.SetupGet(a => a.Tenant).Returns(new MultiTenantConfigurationItem { Name = tenantId });
            return admin.Object;
        }

        [Fact]
        public async Task SubscriptionStartsStatusOnThePanelAndRenewsOnlyItsOwnId()
        {
            CommServerSetup.Init();
            var sent = new List<ICommand>();
            // Two panels share the tenant, so the commands in sent show which of them each request
            // reached.
            CommServerSetup.ConnectedPanel("status-tenant", 5, 4105, sent);
            CommServerSetup.ConnectedPanel("status-tenant", 6, 4106, sent);
            var admin = Admin("status-tenant");
            var manager = new ProtectorNet.StatusManager.StatusManager();

            var id = await manager.Subscribe(admin, ProtectorNet.StatusManager.StatusDeviceType.Doors, 5);

            // Subscribing to doors on panel 5 sends exactly one command, a request for changes
            // with the door flag, and only to panel 5.
            var start = Assert.IsType<SendMeAllChangesCommand>(Assert.Single(sent));
            Assert.Equal(5u, start.PanelId);
            Assert.True(start.DeviceType.HasFlag(SendMeAllChangesCommand.RealtimeChangeModes.Door_Mode));
            Assert.True((await manager.Renew(admin, id, 5)).Single().Success);
            // Renewal succeeds only for the id that Subscribe returned. An unknown id fails.
            Assert.False((await manager.Renew(admin, Guid.NewGuid(), 5)).Single().Success);

            // A refresh restarts status where someone subscribes and stops it where nobody does.
            Assert.True(await manager.ForcePanelStatusRefresh(admin, 5));
            Assert.False(await manager.ForcePanelStatusRefresh(admin, 6));
            // Sends are recorded in call order: the restart for panel 5 comes second and the stop
            // for panel 6 third.
            Assert.IsType<SendMeAllChangesCommand>(sent[1]);
            Assert.IsType<StopSendingMeChangesCommand>(sent[2]);
        }

        [Fact]
        public void DisabledUserCardsGoOnlyToPanelsOfTheMainDatabase()
        {
            CommServerSetup.Init();
            var config = new TCPServerConfiguration();
            config.SetDefaults();
            // The server is built only so its private handler for disabled AD users can be called
            // directly, without starting it.
            var server = new CommunicationServer(config);
            var mainSent = new List<ICommand>();
            var otherSent = new List<ICommand>();
            // The empty-Guid tenant is the main database here. Panels connected by other tests
            // stay registered but send to their own lists.
            CommServerSetup.ConnectedPanel(Guid.Empty.ToString(), 11, 4111, mainSent);
            CommServerSetup.ConnectedPanel(Guid.NewGuid().ToString(), 12, 4112, otherSent);

            // The AD manager disables a user of the main database that has one card.
            CommServerSetup.Call(server, "adDataManager_UserDisabled", new object(), new UserDisabledEventArgs(new List<Card> { new Card { SiteCode = 12, CardNumber = 3456 } }));

            // Only panel 11 receives a UserDisableCommand, and panel 12 of the other tenant
            // receives nothing.
            Assert.Equal(11u, Assert.IsType<UserDisableCommand>(Assert.Single(mainSent)).PanelId);
            Assert.Empty(otherSent);
        }

        [Fact]
        public void UserInQueuesThePositionWithItsCardsAndOriginatingPanel()
        {
            CommServerSetup.Init();
            var apb = new APBManager();
            var panel = CommServerSetup.ConnectedPanel("apb-tenant", 9, 4109, new List<ICommand>());
            var when = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var user = new User { Id = 31 };
            var cards = new[] { new Card { SiteCode = 12, CardNumber = 3456 }, new Card { SiteCode = 12, CardNumber = 3457 } };
            var site = new Site("Main", "", "UTC") { Id = 4, CustomerId = 2 };
            var area = new Area { Id = 8, AreaNumber = 3 };

            // The call without a site queues nothing, so Single below sees only the position from
            // the second call.
            apb.UserIn(panel.Object, when, user, cards, null, area);
            apb.UserIn(panel.Object, when, user, cards, site, area);

            // Reads the manager's private queue directly, so the assertions inspect the queued
            // position before anything processes it.
            var queue = (BlockingCollection<APBUserPosition>)CommServerSetup.Field(apb, "processQueue");
            var position = Assert.Single(queue);
            Assert.Equal(31, position.UserId);
            Assert.Equal(4, position.SiteId);
            Assert.Equal(2, position.CustomerId);
            Assert.Equal(3, position.AreaNumber);
            Assert.Equal(9, position.OriginatingPanelId);
            Assert.Equal(when, position.UpdatedOn);
            // Each card becomes a tuple of site code and card number, in the order the cards were
            // given.
            Assert.Equal(new[] { Tuple.Create(12, 3456), Tuple.Create(12, 3457) }, position.Cards);
        }

        [Fact]
        public void DailyResetExpiryIsTheNextResetHourInTheSiteTimeZone()
        {
            // A site eight or more hours ahead of UTC: 04:00 there is past today's 03:00 reset.
            var zone = SystemTimeZoneHelper.FindTimeZoneByStandardName(TimeZoneInfo.GetSystemTimeZones().First(z => z.BaseUtcOffset >= TimeSpan.FromHours(8)).StandardName);
            var site = new Site("Main", "", zone.StandardName) { ResetAPBDaily = true, ResetAPBOnHour = 3 };
            // The update moment is the site's local 04:00, expressed in UTC as GetSiteExpiryTime
            // takes it.
            var update = TimeZoneInfo.ConvertTimeToUtc(new DateTime(2026, 1, 11, 4, 0, 0), zone);
            // No constructor runs. The call below only works if the method needs none of the
            // manager's constructed state.
            var apb = (APBManager)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(APBManager));

            var expiry = (DateTime?)CommServerSetup.Call(apb, "GetSiteExpiryTime", site, update);

            // The next reset is the following day's 03:00 in the site zone, converted back to UTC.
            Assert.Equal(TimeZoneInfo.ConvertTimeToUtc(new DateTime(2026, 1, 12, 3, 0, 0), zone), expiry);
        }
    }

    public class CommServerPanelUpdateTests
    {
        [Fact]
        public void PanelUpdateReportsForEachPanelThatNoTableWasMade()
        {
            // A domain of its own, with the program's config, takes the program's IOC registrations
            // without them reaching the stand-ins that the other tests register.
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            // The new domain reads the program's own configuration file from the test output
            // folder, so IOC configuration inside it has what it needs.
            var domain = AppDomain.CreateDomain("panel-update", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = System.IO.Path.Combine(bin, "ProtectorNet.exe.config") });
            try
            {
                // DoCallBack runs the static method inside the other domain. Its result comes back
                // through SetData and GetData as one string, which can cross domains.
                domain.DoCallBack(UpdateTwoPanels);
                // There is one report per panel, both flagged as errors, and the door panel's
                // report comes first.
                Assert.Equal("AA0000000001 TableUpdateProcess_TableCreationError True|AA0000000002 TableUpdateProcess_TableCreationError True", domain.GetData("reports"));
            }
            finally
            {
                // Unloaded in finally, so the domain's registrations do not outlive the test.
                AppDomain.Unload(domain);
            }
        }

        private static void UpdateTwoPanels()
        {
            var reports = new List<string>();
            var reporter = new Mock<IRealtimeNotificationReporter>();
            // Only reports for customer 3 and partition 4, which match both panels, are recorded.
            // Each is stored as its MAC, message and error flag.
            reporter.Setup(a => a.TableUpdateStatus(It.IsAny<ITenantConfig>(), 3, 4, It.IsAny<string>(), It.IsAny<string>(), It.IsAny<bool>()))
                .Callback<ITenantConfig, int, int, string, string, bool>((tenant, customer, partition, mac, message, isError) => { lock (reports) reports.Add(mac + " " + message + " " + isError); })
                .Returns(Task.FromResult(0));
            // Registered before Configure runs, so the updater resolves this reporter.
            IOC.ManualRegister(reporter.Object);
            IOCConfiguration.Configure(null);

            // The UpdatePanels action's updater, as an action plan runs it; it does not wait for the tables.
            new UpdatePanelsAction.DefaultTableUpdaterFactory().Create().Update(Mock.Of<ITenantConfig>(),
                new DoorPanel { CustomerId = 3, PartitionId = 4, PanelMacAddress = "AA0000000001" }, new IOPanel { CustomerId = 3, PartitionId = 4, PanelMacAddress = "AA0000000002" }).Wait();
            // Waits up to ten seconds for both reports. If time runs out, fewer reports are passed
            // back and the assertion in the calling test fails.
            SpinWait.SpinUntil(() => { lock (reports) return reports.Count == 2; }, 10000);
            AppDomain.CurrentDomain.SetData("reports", string.Join("|", reports));
        }
    }

    public class CommServerTableFormatterTests
    {
        /// <summary>
        /// Skips the 4-byte prefix (bank, sector, sector count, word count) and returns only the
        /// table bytes.
        /// </summary>
        private static byte[] Payload(TablePacket packet)
        {
            return packet.PacketData.Skip(4).ToArray();
        }

        [Fact]
        public void UserTimeZonesGoIntoTheirBankAndSector()
        {
            // The rows are given out of time order. The payload below shows the 08:00 entry placed
            // before the 17:30 one.
            var table = new ODMUserTimeZoneTableCollection(1, new[]
            {
                new ODMUserTimeZoneTable { Index = 0, DayOfWeek = DayOfWeek.Monday, Hour = 17, Min = 30, Mode = 0 },
                new ODMUserTimeZoneTable { Index = 0, DayOfWeek = DayOfWeek.Monday, Hour = 8, Min = 0, Mode = 1 },
            });
            var formatter = new ODMUserTimeZoneTableFormatter(1);
            formatter.PopulateDataArray(new Customer(), table);

            var packet = Assert.Single(formatter.GetTablePackets());
            Assert.Equal(ServerPacketType.UpdateFlashUserTzTable, packet.PacketType);
            Assert.Equal(PanelPacketType.UpdateFlashUserTzTable_Ack, packet.SuccessfullResponse);
            // Bank 106, sector 0, one sector, 19 words: Monday starts at byte 32, six bytes used.
            Assert.Equal(new byte[] { 106, 0, 1, 19 }, packet.PacketData.Take(4).ToArray());
            var payload = Payload(packet);
            // The 38 bytes are 19 two-byte words. The packet ends after the last byte in use.
            Assert.Equal(38, payload.Length);
            // Bytes that no row fills stay at 0xFF.
            Assert.All(payload.Take(32), b => Assert.Equal(0xFF, b));
            Assert.Equal(new byte[] { 8, 0, 1, 17, 30, 0 }, payload.Skip(32).ToArray());
        }

        [Fact]
        public void UserTimeZonesOfTheNextIndexOnTheSameDayGoIntoThatIndex()
        {
            var table = new ODMUserTimeZoneTableCollection(1, new[]
            {
                new ODMUserTimeZoneTable { Index = 0, DayOfWeek = DayOfWeek.Monday, Hour = 8, Min = 0, Mode = 1 },
                new ODMUserTimeZoneTable { Index = 1, DayOfWeek = DayOfWeek.Monday, Hour = 9, Min = 15, Mode = 1 },
            });
            var formatter = new ODMUserTimeZoneTableFormatter(1);
            formatter.PopulateDataArray(new Customer(), table);

            // Index 1, Monday starts at byte 224 + 32 = 256, the first byte of sector 1.
            var packets = formatter.GetTablePackets().ToList();
            // Packets are told apart by their sector byte. In sector 0, index 0's Monday starts at
            // byte 32.
            Assert.Equal(new byte[] { 8, 0, 1 }, Payload(packets.Single(p => p.PacketData[1] == 0)).Skip(32).Take(3).ToArray());
            // Index 1's Monday entry opens sector 1, at offset 0.
            Assert.Equal(new byte[] { 9, 15, 1 }, Payload(packets.Single(p => p.PacketData[1] == 1)).Take(3).ToArray());
        }

        [Fact]
        public async Task FormattedTableIsWrittenToItsFileAndReadBackForSending()
        {
            CommServerSetup.Init();
            // A unique temporary folder, deleted in finally, keeps runs from sharing files.
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cs-tables-" + Guid.NewGuid().ToString("N"));
            try
            {
                var manager = new ByteTableManager(dir);
                var tenant = new MultiTenantConfigurationItem();
                var config = Mock.Of<ITenantConfig>(a => a.Tenant == tenant);
                var table = new ODMUserTimeZoneTableCollection(21, new[] { new ODMUserTimeZoneTable { Index = 1, DayOfWeek = DayOfWeek.Sunday, Hour = 6, Min = 15, Mode = 1 } });

                var info = await manager.FormatAndWriteTable<ODMUserTimeZoneTableFormatter, ODMUserTimeZoneTableCollection, ODMUserTimeZoneTable>(
                    config, new Customer(), new DoorPanel { Id = 21 }, 1234u, table, (ushort)DoorPanelTables.UserTimeZoneTable);
                Assert.True(System.IO.File.Exists(info.PathToTable));

                var session = Mock.Of<IPanelSession>(a => a.PanelId == 21u && a.Tenant == tenant);
                // Reading back is keyed by the session's panel id and tenant, which match what was
                // written above.
                var read = await manager.GetTableData(session, DoorPanelTables.UserTimeZoneTable);
                // The version written with the table comes back as Verison.
                Assert.Equal(1234u, read.Verison);
                var packet = Assert.Single(read.Packets);
                Assert.Equal(ServerPacketType.UpdateFlashUserTzTable, packet.PacketType);
                Assert.Equal(PanelPacketType.UpdateFlashUserTzTable_Nack, packet.FailedResponse);
                Assert.Equal(106u, packet.BankNumber);
                // Index 1 starts at byte 224: the table's bytes come back as they were formatted.
                Assert.Equal(new byte[] { 6, 15, 1 }, Payload(packet).Skip(224).Take(3).ToArray());
            }
            finally
            {
                if (System.IO.Directory.Exists(dir)) System.IO.Directory.Delete(dir, true);
            }
        }

        [Theory]
        [InlineData(1, false)]
        [InlineData(2, true)]
        public void PanelConfigTableRefusesASecondRowAndRowsOfAnotherPanel(int secondPanelId, bool otherPanel)
        {
            // A panel has one configuration row, and every row must be of the panel the first names.
            var data = new ODMPanelConfigTableCollection(1, new[] { new ODMPanelConfigTable { PanelId = 1 }, new ODMPanelConfigTable { PanelId = secondPanelId } });

            // Null results are dropped before the messages are read.
            var errors = data.Validate(new System.ComponentModel.DataAnnotations.ValidationContext(data)).Where(a => a != null).Select(a => a.ErrorMessage).ToList();

            Assert.Contains(errors, e => e.Contains("at most 1"));
            Assert.Equal(otherPanel, errors.Any(e => e.Contains("PanelId must be 1 in every row")));
        }

        private static string AnyTimeZone()
        {
            // The formatters need a time zone name the system knows, so the first one the system
            // lists is used.
            return TimeZoneInfo.GetSystemTimeZones().First().StandardName;
        }

        [Fact]
        public void DoorPanelConfigFillsContiguousSectorsOfBank116()
        {
            CommServerSetup.Init();
            var config = new ODMPanelConfigTable { PanelId = 513, ServerAddress = "10.0.0.5", ServerPort = 9876, TimeZone = AnyTimeZone(), AreaName = "Lobby", PanelName = "Front", AesFlag = AESMode.Disabled };
            var formatter = new ODMPanelConfigTableFormatter(513);
            formatter.PopulateDataArray(new Customer(), new ODMPanelConfigTableCollection(513, new[] { config }));

            // Door panel configuration does not fit in one packet, so it spans several.
            var packets = formatter.GetTablePackets().ToList();
            Assert.True(packets.Count > 1);
            Assert.All(packets, p => Assert.Equal(ServerPacketType.UpdateFlashPanelCfgTable, p.PacketType));
            for (var i = 0; i < packets.Count; i++)
            {
                // Each packet's prefix gives bank 116, its own sector number i and the total
                // sector count, so the sectors run from 0 with no gaps.
                Assert.Equal(new byte[] { 116, (byte)i, (byte)packets.Count }, packets[i].PacketData.Take(3).ToArray());
                // Byte 3 counts two-byte words, so it always equals half the payload length.
                Assert.Equal(packets[i].PacketData[3] * 2, Payload(packets[i]).Length);
            }
            // The payload opens with the panel id as a little-endian Int32.
            Assert.Equal(513, BitConverter.ToInt32(Payload(packets[0]), 0));
            // The server address is written octet by octet at bytes 8 to 11.
            Assert.Equal(new byte[] { 10, 0, 0, 5 }, Payload(packets[0]).Skip(8).Take(4).ToArray());
        }

        [Fact]
        public void IOPanelConfigStartsWithThePanelIdAndAddresses()
        {
            CommServerSetup.Init();
            var config = new IO64PanelConfigTable { PanelId = 700, ServerAddress = "192.168.1.20", PanelIpAddress = "192.168.1.21", ServerPort = 9876, TimeZone = AnyTimeZone(), AreaName = "Yard", PanelName = "IO", AesFlag = AESMode.Disabled };
            var formatter = new IO64PanelConfigTableFormatter(700);
            formatter.PopulateDataArray(new Customer(), new IO64PanelConfigTableCollection(700, new[] { config }));

            var packets = formatter.GetTablePackets().ToList();
            // Every packet of the IO configuration expects the panel configuration
            // acknowledgement.
            Assert.All(packets, p => Assert.Equal(PanelPacketType.UpdateFlashPanelCfgTable_Ack, p.SuccessfullResponse));
            var first = Payload(packets[0]);
            Assert.Equal(new byte[] { 116, 0, (byte)packets.Count }, packets[0].PacketData.Take(3).ToArray());
            Assert.Equal(700, BitConverter.ToInt32(first, 0));
            // The panel's own address comes first, at bytes 4 to 7, and the server's follows at
            // bytes 8 to 11, whatever order the properties were set in.
            Assert.Equal(new byte[] { 192, 168, 1, 21 }, first.Skip(4).Take(4).ToArray());
            Assert.Equal(new byte[] { 192, 168, 1, 20 }, first.Skip(8).Take(4).ToArray());
        }

        [Fact]
        public void IOPanelConfigRowPassesTheMotionSamplingRange()
        {
            // A row with nothing set but the panel id is checked, so the default
            // MotionTotalSampling must lie within its allowed range.
            var data = new IO64PanelConfigTableCollection(700, new[] { new IO64PanelConfigTable { PanelId = 700 } });

            var errors = data.Validate(new System.ComponentModel.DataAnnotations.ValidationContext(data)).Where(a => a != null);

            // Only errors naming MotionTotalSampling matter here. Other fields of the bare row may
            // still fail their own checks.
            Assert.DoesNotContain(errors, e => e.MemberNames.Contains("MotionTotalSampling"));
        }
    }
}
