using System.Net;

namespace ProtectorNet.Announcer
{
    /// <summary>
    /// Contains the packet and send logic for a UDP packet with information about the local computer that this server
    /// is running on
    /// </summary>
    public class IPAnnouncePacket : AnnouncePacket
    {
        /// <summary>
        /// Builds the IP Annoucement packet using the local ip address received automatically by the puppeteer
        /// </summary>
        /// <param name="serverIP">Local IP address received by the puppeteer on server start</param>
        public IPAnnouncePacket(IPAddress serverIP)
            :base(AnnouncerType.ODMServer, AnnouncerType.AnyPanel, AnnounceCommand.SendIPToPanel, serverIP.GetAddressBytes())
        {

        }
    }
}
