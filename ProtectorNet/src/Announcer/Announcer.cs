using log4net;
using ProtectorNet.Resources;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.Announcer
{
    /// <summary>
    /// Contains logic for asyncronously broadcasting communication server information via UDP packets for a mobile client to receive
    /// </summary>
    public class Announcer : IDisposable, IAnnouncer, IAppComponent
    {
        /// <summary>
        /// Logs under the Announcer type so broadcast failures can be filtered in log4net.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(Announcer));
        /// <summary>
        /// Determines whether the system was initialized
        /// </summary>
        bool isInitialized;
        /// <summary>
        /// Configuration Parameters
        /// </summary>
        AnnouncerConfiguration config;
        /// <summary>
        /// Timer used to set when announcements are sent
        /// </summary>
        Timer announceTimer;

        /// <summary>
        /// Determines if the component is currently running
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Component description of the announcer
        /// </summary>
        public string Description { get { return WardenResource.ComponentAnnouncer; } }

        /// <summary>
        /// Sets up the timer to for announcement but only starts the timer when Start is invoked
        /// </summary>
        /// <param name="config">Configuration settings for the Announcer</param>
        public Announcer(AnnouncerConfiguration config)
        {
            this.config = config;

            // Timer is created stopped (infinite due time and period) and only fires after Start.
            // Each tick resolves the address again, so a changed network address is picked up on
            // the next broadcast.
            announceTimer = new Timer(o =>
            {
                IPAddress localIPaddress;
                if (CanAnnounce(config.AnnouncerAddress, out localIPaddress) && ShouldAnnounce())
                {
                    DoAnnounce(localIPaddress);
                }
            }, null, Timeout.Infinite, Timeout.Infinite);

            // Start throws unless this flag is set.
            isInitialized = true;
        }

        /// <summary>
        /// Determines if the announcer should announce based on server conditions
        /// (e.g. Force off conditions or Database connection problems)
        /// </summary>
        /// <returns></returns>
        private bool ShouldAnnounce()
        {
            // Always true at present, so only the address check gates a broadcast.
            return true;
        }

        /// <summary>
        /// Determines if you can announce by getting the local ip address of the server
        /// </summary>
        /// <returns>If the ip address attempt was successful</returns>
        private bool CanAnnounce(string localIP, out IPAddress localIPaddress)
        {
            localIPaddress = null;

            // if a local address has been specified manually, use that, otherwise try and get an automatic address
            if(!String.IsNullOrEmpty(localIP))
            {
                // A value that does not parse is logged and then autodetection is used instead, so
                // a bad setting does not stop broadcasting.
                if(IPAddress.TryParse(localIP, out localIPaddress))
                {
                    return true;
                }
                else if (!String.IsNullOrEmpty(localIP))
                {
                    log.WarnFormat("Invalid Announcer address of {0} specified. Ignoring and autodetecting address", localIP);
                }
            }

            try
            {
                localIPaddress = GetLocalIPAddress();
                if (localIPaddress == null)
                {
                    log.Warn("Announcer was unable to determine the local ip address of this computer. No announcement can be made");
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("Announcer encountered an error when trying to get the local ip address", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the local ip address of the computer
        /// </summary>
        /// <returns></returns>
        private static IPAddress GetLocalIPAddress(bool inetfacingOnly = true, bool allowRecursiveCheck = true)
        {
            var ipnetCard = inetfacingOnly
                ? System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .Cast<System.Net.NetworkInformation.NetworkInterface>()
                    .Where(netCard =>
                        netCard.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                        netCard.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv4) &&
                        /*OS X has multiple Ethernet and WiFi adapters listed. This filters the one through which we connect to the internet.*/
                        netCard.GetIPProperties().GatewayAddresses.Count > 0
                    )
                    .FirstOrDefault()
                : System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .Cast<System.Net.NetworkInformation.NetworkInterface>()
                    .Where(netCard =>
                        netCard.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                        netCard.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv4))
                    .FirstOrDefault();


            if (ipnetCard != null)
            {
                foreach (var ip in ipnetCard.GetIPProperties().UnicastAddresses)
                {
                    // Takes the first IPv4 unicast address that is not loopback and does not start
                    // with "169", so link-local 169.254.x.x addresses are skipped.
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork && !ip.Address.ToString().StartsWith("169") && !IPAddress.IsLoopback(ip.Address))
                    {
                        return ip.Address;
                    }
                }
            }

            if (allowRecursiveCheck)
            {
                return GetLocalIPAddress(false, false);
            }

            // Null means neither pass found a usable address.
            return null;
        }

        /// <summary>
        /// Broadcasts information over UDP that the Mobile Server can receive and verify server information
        /// </summary>
        /// <param name="localIPaddress"></param>
        private void DoAnnounce(IPAddress localIPaddress)
        {
            UdpClient client = null;
            try
            {
                log.InfoFormat("Announcing Server IP Address ({0}) via UDP to port {1}", localIPaddress, config.SendingPort);

                var packet = new IPAnnouncePacket(localIPaddress);
                var packetData = packet.GetPacketData();
                var ipEndpoint = new IPEndPoint(IPAddress.Broadcast, config.SendingPort);

                // Binds the local socket to the same port it sends to, so the broadcast leaves
                // from and goes to config.SendingPort.
                client = new UdpClient(config.SendingPort, AddressFamily.InterNetwork);
                client.Connect(ipEndpoint);
                // Broadcast must be enabled before the send, otherwise sending to the broadcast
                // address is refused.
                client.EnableBroadcast = true;

                // Wait keeps the client alive until the asynchronous send finishes, since the
                // finally block closes it.
                Task.Factory.FromAsync(client.BeginSend(packetData, packetData.Length, null, client), client.EndSend)
                    .ContinueWith(p => log.DebugFormat("Announcer command sent successfully"))
                    .Wait();
            }
            catch (Exception ex)
            {
                log.Error("Announcer Encountered an error sending announcement message", ex);
            }
            finally
            {
                if (client != null)
                {
                    try
                    {
                        client.Close();
                    }
                    catch (SocketException) {}
                    client.Close();
                }
            }
        }
        /// <summary>
        /// Starts the thread that announces the ip address of this server
        /// </summary>
        /// <returns></returns>
        public Task Start()
        {
            if (!isInitialized) { throw new InvalidOperationException("Announcer Not Initialized"); }

            if (!IsRunning && config.Enabled)
            {
                announceTimer.Change(0, config.MinimumTransmitFrequency);
                IsRunning = true;
            }
            return Task.FromResult(false);
        }
        /// <summary>
        /// Stops the Announce thread
        /// </summary>
        /// <returns></returns>
        public Task Stop()
        {
            announceTimer.Change(Timeout.Infinite, Timeout.Infinite);
            IsRunning = false;
            return Task.FromResult(false);
        }

        /// <summary>
        /// Implementation of IDisposable so the Timer is stopped when the server is shut down.
        /// As the server will be constantly running after a start, this does not need to be called by the developer
        /// </summary>
        public void Dispose()
        {
            announceTimer.Change(Timeout.Infinite, Timeout.Infinite);
            announceTimer.Dispose();
        }
    }
}
