/*
 * Request and response messages for panel commands that act on doors, floors, relays and inputs.
 * Each request is served at two POST routes, and one of them takes the site id from the URL path.
 * Every request inherits an optional SiteId and a list of device ids from its base class. Every
 * response inherits a ResponseStatus and a map from panel MAC address to the ids affected on that
 * panel. Override requests add mode and type fields, and their responses echo those fields back to
 * the caller.
 */
namespace ProtectorNet.WebServices.PanelCommandsService
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    using ProtectorNet.StatusManager;

    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface.ServiceModel;

    using ComponentModelDescriptionAttribute = System.ComponentModel.DescriptionAttribute;

    #region DoorAffects

    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // Door Flow

    #region PulseDoor

    [Route("/api/PanelCommands/PulseDoor", "POST,OPTIONS")]
    [Route("/api/PanelCommands/{SiteId}/PulseDoor", "POST,OPTIONS")]
    [IgnoreLicenseRequestFilter]
    public class PulseDoor : AffectDoorsRequestBase
    {
    }

    /// <summary>
    /// ServiceStack pairs this type with PulseDoor through the Response suffix naming convention,
    /// and the same convention pairs every other request in this namespace with its response.
    /// </summary>
    public class PulseDoorResponse : AffectDoorsResponseBase
    {
    }

    #endregion PulseDoor

    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // Floor Resume/Restore

    #region ResumeFloor

    [Route("/api/PanelCommands/ResumeFloor", "POST,OPTIONS")]
    [Route("/api/PanelCommands/{SiteId}/ResumeFloor", "POST,OPTIONS")]
    [IgnoreLicenseRequestFilter]
    public class ResumeFloor : AffectFloorsRequestBase
    {

    }

    /// <summary>
    /// Affected floors come back in the inherited FloorsByPanel map, grouped by the MAC address of
    /// the panel that holds them.
    /// </summary>
    public class ResumeFloorResponse : AffectFloorsResponseBase
    {
    }
    #endregion ResumeFloor

    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // Door Resume/Restore

    #region ResumeDoor

    [Route("/api/PanelCommands/ResumeDoor", "POST,OPTIONS")]
    [Route("/api/PanelCommands/{SiteId}/ResumeDoor", "POST,OPTIONS")]
    [IgnoreLicenseRequestFilter]
    public class ResumeDoor : AffectDoorsRequestBase
    {
    }

    public class ResumeDoorResponse : AffectDoorsResponseBase
    {
    }

    #endregion ResumeDoor

    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // Door Override

    #region OverrideDoor

    [Route("/api/PanelCommands/OverrideDoor", "POST,OPTIONS")]
    [Route("/api/PanelCommands/{SiteId}/OverrideDoor", "POST,OPTIONS")]
    [IgnoreLicenseRequestFilter]
    public class OverrideDoor : AffectDoorsRequestBase
    {
        /// <summary>
        /// Required comes from DataAnnotations, so it has an effect only when something validates
        /// the deserialized request.
        /// </summary>
        [ComponentModelDescription("Door timeZone mode")]
        [Required]
        public DoorTimeZoneMode TimeZoneMode { get; set; }

        [ComponentModelDescription("Type of override")]
        [Required]
        public OverrideTypes OverrideType { get; set; }

        /// <summary>
        /// Minutes is nullable, so an omitted value stays null and can be told apart from an
        /// explicit 0. A body with no Minutes gives null, while "Minutes":0 gives 0.
        /// </summary>
        [ComponentModelDescription("Number of minutes until override resumes")]
        public int? Minutes { get; set; }
    }

    /// <summary>
    /// The response echoes TimeZoneMode and OverrideType from the request but has no Minutes field.
    /// </summary>
    public class OverrideDoorResponse : AffectDoorsResponseBase
    {
        [ComponentModelDescription("Door timeZone mode")]
        public DoorTimeZoneMode TimeZoneMode { get; set; }

        [ComponentModelDescription("Type of override")]
        public OverrideTypes OverrideType { get; set; }
    }

    #endregion OverrideDoor

    #endregion DoorAffects

    #region RelayAffects

    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // Relay Affects

    #region OverrideRelay

    [Route("/api/PanelCommands/OverrideRelay", "POST,OPTIONS")]
    [Route("/api/PanelCommands/{SiteId}/OverrideRelay", "POST,OPTIONS")]
    [IgnoreLicenseRequestFilter]
    public class OverrideRelay : AffectRelaysRequestBase
    {
        /// <summary>
        /// The enum type here is RelayOverrideType, which is separate from the door and floor
        /// OverrideTypes.
        /// </summary>
        [ComponentModelDescription("Output override mode")]
        [Required]
        public RelayOverrideType OverrideType { get; set; }
    }

    public class OverrideRelayResponse : AffectRelaysResponseBase
    {
        [ComponentModelDescription("Output override mode")]
        public RelayOverrideType OverrideType { get; set; }
    }

    #endregion OverrideRelay

    #endregion RelayAffects

    #region InputAffects

    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // Input Affects

    #region OverrideInput

    [Route("/api/PanelCommands/OverrideInput", "POST,OPTIONS")]
    [Route("/api/PanelCommands/{SiteId}/OverrideInput", "POST,OPTIONS")]
    [IgnoreLicenseRequestFilter]
    public class OverrideInput : AffectInputsRequestBase
    {
        /// <summary>
        /// OverrideType has type InputOverrideType, so the values it accepts differ from those of
        /// the relay override.
        /// </summary>
        [ComponentModelDescription("Output override mode")]
        [Required]
        public InputOverrideType OverrideType { get; set; }
    }

    public class OverrideInputResponse : AffectInputsResponseBase
    {
        [ComponentModelDescription("Output override mode")]
        public InputOverrideType OverrideType { get; set; }
    }

    #endregion OverrideInput

    #endregion InputAffects

    #region FloorAffects

    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // Floor Affects

    #region OverrideFloor

    [Route("/api/PanelCommands/OverrideFloor", "POST,OPTIONS")]
    [Route("/api/PanelCommands/{SiteId}/OverrideFloor", "POST,OPTIONS")]
    [IgnoreLicenseRequestFilter]
    public class OverrideFloor : AffectFloorsRequestBase
    {
        /// <summary>
        /// Floors use FloorTimeZoneMode, not the DoorTimeZoneMode used by OverrideDoor, even though
        /// the request shape is otherwise the same.
        /// </summary>
        [ComponentModelDescription("Floor TimeZone mode")]
        [Required]
        public FloorTimeZoneMode TimeZoneMode { get; set; }

        [ComponentModelDescription("Type of override")]
        [Required]
        public OverrideTypes OverrideType { get; set; }

        /// <summary>
        /// As on doors, a null Minutes means the value was not supplied, which is different from
        /// zero.
        /// </summary>
        [ComponentModelDescription("Number of minutes until override resumes")]
        public int? Minutes { get; set; }
    }

    /// <summary>
    /// The response echoes the floor mode and override type, but not Minutes.
    /// </summary>
    public class OverrideFloorResponse : AffectFloorsResponseBase
    {
        [ComponentModelDescription("Floor timeZone mode")]
        public FloorTimeZoneMode TimeZoneMode { get; set; }

        [ComponentModelDescription("Type of override")]
        public OverrideTypes OverrideType { get; set; }
    }
    #endregion OverrideFloor

    #endregion FloorAffects    

    #region Base Classes

    /// <summary>
    /// Both SiteId and InputIds may be absent. The description attributes publish the rule that a
    /// SiteId takes precedence over the id list.
    /// </summary>
    public abstract class AffectInputsRequestBase
    {
        /// <summary>
        /// When the request arrives on the route that contains {SiteId}, ServiceStack fills this
        /// property from that path segment.
        /// </summary>
        [Description("Site id to affect. If specificed InputIds is ignored.")]
        public int? SiteId { get; set; }

        [Description("List of unique ids of inputs. Ignored if SiteId is specified")]
        public List<int> InputIds { get; set; }
    }

    public abstract class AffectInputsResponseBase
    {
        /// <summary>
        /// By ServiceStack convention, when a handler throws, the error code, message and field
        /// errors are serialized into a property with this exact name.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The key is a panel MAC address and the value lists input ids on that panel. For example,
        /// two entries, one with [4, 9] and one with [2], report three inputs spread over two
        /// panels.
        /// </summary>
        [Description("Inputs affected organized by panel")]
        public Dictionary<string /*macAddress*/, List<int>> InputIds { get; set; }
    }

    public abstract class AffectRelaysRequestBase
    {
        /// <summary>
        /// As with inputs, this nullable id can also be bound from the {SiteId} route segment.
        /// </summary>
        [Description("Site id to affect. If specificed RelayIds is ignored.")]
        public int? SiteId { get; set; }

        [Description("List of unique ids of relays. Ignored if SiteId is specified")]
        public List<int> RelayIds { get; set; }
    }

    public abstract class AffectRelaysResponseBase
    {
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Relay and input responses name their map after the ids (RelayIds, InputIds), while floor
        /// and door responses use FloorsByPanel and DoorsByPanel. Clients must therefore read a
        /// different property name for each device kind.
        /// </summary>
        [Description("Relays affected organized by panel")]
        public Dictionary<string /*macAddress*/, List<int>> RelayIds { get; set; }
    }

    public abstract class AffectFloorsRequestBase
    {
        /// <summary>
        /// Floor requests share the same SiteId-or-ids shape as the other device kinds.
        /// </summary>
        [Description("Site id to affect. If specificed FloorIds is ignored.")]
        public int? SiteId { get; set; }

        [Description("List of unique ids of floors. Ignored if SiteId is specified")]
        public List<int> FloorIds { get; set; }
    }

    public abstract class AffectFloorsResponseBase
    {
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The floor ids here are grouped per panel MAC address, in the same layout as the other
        /// response maps.
        /// </summary>
        [Description("Floors affected organized by panel")]
        public Dictionary<string /*macAddress*/, List<int>> FloorsByPanel { get; set; }
    }

    public abstract class AffectDoorsRequestBase
    {
        /// <summary>
        /// PulseDoor, ResumeDoor, OverrideDoor and SetCrisisLevelOnDoor all inherit this SiteId and
        /// DoorIds pair.
        /// </summary>
        [Description("Site id to affect. If specificed DoorIds is ignored.")]
        public int? SiteId { get; set; }

        [Description("List of unique ids of doors. Ignored if SiteId is specified")]
        public List<int> DoorIds { get; set; }
    }

    public abstract class AffectDoorsResponseBase
    {
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The door response map has the same shape as the floor map: MAC address key and a list of
        /// door ids.
        /// </summary>
        [Description("Doors affected organized by panel")]
        public Dictionary<string /*macAddress*/, List<int>> DoorsByPanel { get; set; }
    }

    #endregion Base Classes

}
