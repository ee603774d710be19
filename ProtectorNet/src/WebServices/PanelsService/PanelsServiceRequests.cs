/*
 * Request and response types for the panel handlers, holding only data. QueryPanels ties its paged
 * query to the Manage_Panels permission through its base constructor. The two connection-info
 * responses are filled through constructors that store their arguments.
 */
namespace ProtectorNet.WebServices.PanelsService
{
    using System.Collections.Generic;
    using Db;

    // Requests and responses of PanelsService handlers that no file held, with the members the
    // handlers read; the code shows no route for them.

    public class QueryPanels : PermissionBasedGenericPagedRequest<HardwarePanel>
    {
        /// <summary>
        /// Both filters are nullable, so a query can leave either unset.
        /// </summary>
        public PanelClassification? PanelType { get; set; }
        public int? PartitionId { get; set; }

        /// <summary>
        /// The permission is fixed to Manage_Panels here, unlike FindPanel and QueryPanelInputs,
        /// which carry an optional Permission set by the request.
        /// </summary>
        public QueryPanels()
            : base(Permissions.Manage_Panels)
        {
        }
    }

    public class FindPanel : GenericFindRequest
    {
        public Permissions? Permission { get; set; }
    }

    public class FindElevatorPanelFloorMap : GenericFindRequest
    {
    }

    public class QueryPanelInputs : GenericFindRequest
    {
        public Permissions? Permission { get; set; }
    }

    public class QueryPanelRelays : GenericFindRequest
    {
    }

    public class AddPanel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int SiteId { get; set; }
        public int PanelModelId { get; set; }
        public string PanelMacAddress { get; set; }
        public int PanelPassword { get; set; }
        public string WifiSSID { get; set; }
        public string WifiPassphrase { get; set; }
        public WifiSecurityType WifiSecurityType { get; set; }
        /// <summary>
        /// The connection mode travels as a raw integer rather than an enum.
        /// </summary>
        public int ConnectionModeVal { get; set; }
        public string PanelIPAddress { get; set; }
        public string PanelSubnetMask { get; set; }
        public string GatewayIPAddress { get; set; }
        public string DnsIPAddress { get; set; }
        public bool AutoAddDoors { get; set; }
        /// <summary>
        /// Nullable, so a request may leave the expander count out.
        /// </summary>
        public int? NumberOfIO8Expanders { get; set; }
        public bool EnableDoorContact { get; set; }
        public bool EnableTamperSensor { get; set; }
        public bool Installed { get; set; }
    }

    public class UpdatePanel : GenericUpdateRequest
    {
    }

    /// <summary>
    /// Carries the input and relay settings for one panel in one request. Nothing here requires
    /// either list to be non-null.
    /// </summary>
    public class UpdateDoorIO
    {
        public int PanelId { get; set; }
        public List<ODMInputConfiguration> Inputs { get; set; }
        public List<ODMRelayConfiguration> Relays { get; set; }
    }

    public class DeletePanel : GenericDeleteRequest
    {
    }

    public class QueryPanelModels : GenericPagedRequest<PanelModel>
    {
        public int? ModelId { get; set; }
    }

    public class GetDoorConnectionInfo
    {
        public int? DoorId { get; set; }
        /// <summary>
        /// PanelId is a plain int, so it always has a value, 0 when unset, while DoorId may be
        /// absent.
        /// </summary>
        public int PanelId { get; set; }
        public Permissions? Permission { get; set; }
    }

    public class GetDoorConnectionInfoResponse
    {
        public PanelModel PanelModel { get; set; }
        public List<int> FreeStrikes { get; set; }
        public List<int> Readers { get; set; }
        public List<int> OutsideReaders { get; set; }

        /// <summary>
        /// The lists are stored as given, not copied, so later changes to them show in the
        /// response.
        /// </summary>
        public GetDoorConnectionInfoResponse(PanelModel panelModel, List<int> freeStrikes, List<int> readers, List<int> outsideReaders)
        {
            PanelModel = panelModel;
            FreeStrikes = freeStrikes;
            Readers = readers;
            OutsideReaders = outsideReaders;
        }
    }

    public class GetElevatorConnectionInfo
    {
        public int? ElevatorId { get; set; }
        public int PanelId { get; set; }
        public Permissions? Permission { get; set; }
    }

    public class GetElevatorConnectionInfoResponse
    {
        public PanelModel PanelModel { get; set; }
        public List<int> Readers { get; set; }

        public GetElevatorConnectionInfoResponse(PanelModel panelModel, List<int> readers)
        {
            PanelModel = panelModel;
            Readers = readers;
        }
    }
}
