/*
 * Messages for bulk panel commands: disconnect all panels, optionally limited to one site, and
 * update all panels, filtered by site and partition ids. Both responses report affected panels as
 * MAC address strings. The update response also lists the panels that failed, each with its
 * validation results.
 */
namespace ProtectorNet.WebServices.PanelCommandsService
{
    using System.Collections.Generic;

    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface.ServiceModel;

    using ComponentModelDescription = System.ComponentModel.DescriptionAttribute;

    /// <summary>
    /// The second route binds SiteId from the path. Its description says a null SiteId leaves every
    /// panel in scope.
    /// </summary>
    [Route("/api/PanelCommands/DisconnectAll", "POST")]
    [Route("/api/PanelCommands/{SiteId}/DisconnectAll", "POST")]
    [IgnoreLicenseRequestFilter]
    public class DisconnectPanels
    {
        [ComponentModelDescription("Site unique id. if specified only panels within this site are disconnected")]
        public int? SiteId { get; set; }
    }

    public class DisconnectPanelsResponse
    {
        /// <summary>
        /// Gets or sets a Response Status object ready for Serialization
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        [ComponentModelDescription("List of mac addresses of affected panels")]
        public IEnumerable<string> MacAddresses { get; set; }

        /// <summary>
        /// This is a convenience constructor that lets a handler set the affected addresses. The
        /// parameterless overload below remains so the serializer can create the object.
        /// </summary>
        public DisconnectPanelsResponse(IEnumerable<string> macAddresses)
        {
            this.MacAddresses = macAddresses;
        }

        public DisconnectPanelsResponse()
        {
        }
    }

    /// <summary>
    /// There is only one route here, so SiteId and PartitionIds can come only from the request body
    /// or the query string.
    /// </summary>
    [Route("/api/PanelCommands/UpdateAll", "POST")]
    [IgnoreLicenseRequestFilter]
    public class UpdatePanels
    {
        [ComponentModelDescription("Site unique id. if specified only panels within this site are updated")]
        public int? SiteId { get; set; }

        public List<int> PartitionIds { get; set; }
    }

    public class UpdatePanelsResponse
    {

        /// <summary>
        /// Gets or sets a Response Status object ready for Serialization
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        [ComponentModelDescription("List of mac addresses of affected panels")]
        public IEnumerable<string> MacAddresses { get; set; }

        public List<FailedPanelResponse> FailedPanels { get; set; }

        /// <summary>
        /// Both constructors create an empty FailedPanels list. A handler can then add failures
        /// without a null check, and a run where every panel succeeds returns an empty list rather
        /// than null.
        /// </summary>
        public UpdatePanelsResponse(IEnumerable<string> macAddresses)
        {
            this.MacAddresses = macAddresses;
            this.FailedPanels = new List<FailedPanelResponse>();
        }

        public UpdatePanelsResponse()
        {
            this.FailedPanels = new List<FailedPanelResponse>();
        }

        /// <summary>
        /// Each failed panel is identified by id, name and MAC address, and carries the
        /// DataAnnotations results that explain why it failed.
        /// </summary>
        public class FailedPanelResponse
        {
            public int PanelId { get; set; }
            public string PanelName { get; set; }
            public string MacAddress { get; set; }
            public IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> ValidationResults { get; set; }
        }
    }
}
