namespace ProtectorNet.Linking.Actions
{
    using System.Net.NetworkInformation;

    /// <summary>
    /// results from c# ping isn't json serializeable, so we create our own
    /// </summary>
    public class PingActionResult : IActionResult
    {
        /// <summary>
        /// Gets our set the ip status 
        /// </summary>
        public IPStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the Round trip Time
        /// </summary>
        public long RoundTripTime {get;set;}
    }
}
