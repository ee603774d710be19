/*
 * A parameterless GET request whose response splits panel MAC addresses into online and offline
 * lists, alongside a ResponseStatus that carries any error.
 */
namespace ProtectorNet.WebServices.PanelCommandsService
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface.ServiceModel;

    using ProtectorNet.StatusManager;

    [Route("/api/PanelCommands/PanelsOnline", "Get")]
    [IgnoreLicenseRequestFilter]
    public class PanelsOnline
    {

    }

    public class PanelsOnlineResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("List of Mac Addresses of panels online")]
        public List<string> PanelsOnline { get; set; }

        [Description("List of Mac Addresses of panels offline")]
        public List<string> PanelsOffline { get; set; }
    }
}
