/*
 * Starts a realtime status feed for one device type. The feed can be narrowed by partition ids and
 * by one panel or a list of panels, and it can be tied to an earlier request through ExistingId.
 * The response returns the status mode and a Guid Id.
 */
namespace ProtectorNet.WebServices.PanelCommandsService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    using ProtectorNet.StatusManager;

    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface.ServiceModel;

    /// <summary>
    /// The three routes let StatusMode, and optionally MacAddress, come from the URL path instead
    /// of the request body.
    /// </summary>
    [Route("/api/PanelCommands/StartRealtimeStatus", "POST,OPTIONS")]
    [Route("/api/PanelCommands/StartRealtimeStatus/{StatusMode}", "POST,OPTIONS")]
    [Route("/api/PanelCommands/StartRealtimeStatus/{MacAddress}/{StatusMode}", "POST,OPTIONS")]
    [IgnoreLicenseRequestFilter]
    public class StartRealtimeStatus
    {
        [Required]
        [Description("Status Mode")]
        public StatusDeviceType StatusMode { get; set; }

        [Description("Optional Partition Filter")]
        public List<int> PartitionIds { get; set; }

        /// <summary>
        /// The description requires that MacAddress and MacAddresses are never both given, but no
        /// attribute on this type checks that rule.
        /// </summary>
        [Description("Optional Panel Mac Address.  Use either MacAddress for singluar or MacAddresses for multiple, never both.")]
        public string MacAddress { get; set; }

        [Description("Optional List of Panel Mac Address. Use either MacAddress for singluar or MacAddresses for multiple, never both.")]
        public List<string> MacAddresses { get; set; }

        [Description("Existing Guid provided by previous status request")]
        public Guid? ExistingId { get; set; }
    }

    public class StartRealtimeStatusResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("Status Mode")]
        public StatusDeviceType StatusMode { get; set; }

        /// <summary>
        /// Id is the only Guid in this response, so it is the value that ExistingId's description
        /// refers to for later requests.
        /// </summary>
        public Guid Id { get; set; }
    }
}
