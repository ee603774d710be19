/*
 * Stops realtime status with an empty request; the response reports the outcome only through
 * ResponseStatus.
 */
namespace ProtectorNet.WebServices.PanelCommandsService
{
    using ProtectorNet.StatusManager;

    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface.ServiceModel;

    [Route("/api/PanelCommands/StopRealtimeStatus", "POST")]
    [IgnoreLicenseRequestFilter]
    public class StopRealtimeStatus
    {

    }

    public class StopRealtimeStatusResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }
}
