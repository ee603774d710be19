/*
 * Request and response messages for commands aimed at one panel, chosen by the MAC address in the
 * URL path: firmware update mode, disconnect, update, ResetAllAPB and GetTime. Two further
 * requests target one door by its id to query or reset an Aperio device. Most panel requests
 * inherit the validated MacAddress from PanelByMacAddressRequest. Most responses inherit
 * ResponseStatus and MacAddress, and their constructors let a handler echo the address back.
 */
namespace ProtectorNet.WebServices.PanelCommandsService
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface.ServiceModel;

    using ProtectorNet.StatusManager;

    #region Firmware Update Mode

    /// <summary>
    /// The {MacAddress} path segment fills the inherited MacAddress property, and that property's
    /// length rule then applies to it.
    /// </summary>
    [Route("/api/PanelCommands/{MacAddress}/FirmwareUpdate", "POST")]
    [IgnoreLicenseRequestFilter]
    public class FirmwareUpdateMode : PanelByMacAddressRequest
    {
    }

    public class FirmwareUpdateModeResponse : PanelByMacAddressResponse
    {
        /// <summary>
        /// Each response pairs this address-setting constructor with a parameterless one, which
        /// serializers need in order to create the object.
        /// </summary>
        public FirmwareUpdateModeResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public FirmwareUpdateModeResponse()
        {
        }
    }

    #endregion Firmware Update Mode

    #region Disconnect Panel

    [Route("/api/PanelCommands/{MacAddress}/Disconnect", "POST")]
    [IgnoreLicenseRequestFilter]
    public class DisconnectPanel : PanelByMacAddressRequest
    {
    }

    public class DisconnectPanelResponse : PanelByMacAddressResponse
    {
        public DisconnectPanelResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public DisconnectPanelResponse()
        {
        }
    }

    #endregion Disconnect Panel

    #region Update Panel

    [Route("/api/PanelCommands/{MacAddress}/Update", "POST")]
    [IgnoreLicenseRequestFilter]
    public class UpdatePanel : PanelByMacAddressRequest
    {
    }

    public class UpdatePanelResponse : PanelByMacAddressResponse
    {
        /// <summary>
        /// ValidationResults holds the DataAnnotations results for the update. Neither constructor
        /// sets it, so it stays null until a handler assigns it.
        /// </summary>
        public IEnumerable<ValidationResult> ValidationResults { get; set; }

        public UpdatePanelResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public UpdatePanelResponse()
        {
        }
    }

    #endregion Update Panel

    #region Reset APB

    [Route("/api/PanelCommands/{MacAddress}/ResetAllAPB", "POST")]
    [IgnoreLicenseRequestFilter]
    public class ResetAllAPB : PanelByMacAddressRequest
    {
    }

    /// <summary>
    /// ResetAllAPBResponse declares its own ResponseStatus and MacAddress instead of deriving from
    /// PanelByMacAddressResponse, yet it serializes to the same field names.
    /// </summary>
    public class ResetAllAPBResponse
    {
        /// <summary>
        /// Gets or sets a Response Status object ready for Serialization
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        [Description("MacAddress of affected panel")]
        public string MacAddress { get; set; }

        public ResetAllAPBResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public ResetAllAPBResponse()
        {
        }
    }

    #endregion Reset APB

    #region Get time

    [Route("/api/PanelCommands/{MacAddress}/GetTime", "POST")]
    [IgnoreLicenseRequestFilter]
    public class GetTime : PanelByMacAddressRequest
    {
    }

    /// <summary>
    /// Like ResetAllAPBResponse, GetTimeResponse repeats the base response fields rather than
    /// inheriting them.
    /// </summary>
    public class GetTimeResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("MacAddress of affected panel")]
        public string MacAddress { get; set; }

        public GetTimeResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        public GetTimeResponse()
        {
        }
    }
    #endregion Get Time

    #region Aperio Requests and Responses

    /// <summary>
    /// DoorId is bound from the path as an int. A segment that is not a number cannot bind, so the
    /// request never reaches a handler.
    /// </summary>
    [Route("/api/PanelCommands/{DoorId}/AperioVersion", "POST")]
    public class GetAperioVersion
    {
        [Description("Aperiod Door Unique Id")]
        public int DoorId { get; set; } 
    }

    /// <summary>
    /// This response carries only ResponseStatus.
    /// </summary>
    public class GetAperioVersionResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }
    #endregion Aperio

    #region Reset Aperio Device Battery

    [Route("/api/PanelCommands/{DoorId}/ResetAperioDevice", "POST")]
    public class ResetAperioDevice
    {
        [Description("Aperiod Door Unique Id")]
        public int DoorId { get; set; }
    }

    public class ResetAperioDeviceResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

    #endregion Reset Aperio Device Battery

    #region Base Classes

    /// <summary>
    /// A MacAddress is valid only if it has exactly 12 characters. Required also rejects null and
    /// empty strings, and the colon-separated form fails because it is 17 characters long.
    /// </summary>
    public abstract class PanelByMacAddressRequest
    {
        [Description("Panel Mac Address")]
        [Required]
        [StringLength(12, MinimumLength = 12)]
        public string MacAddress { get; set; }
    }

    /// <summary>
    /// A response that derives from this class returns the address the command targeted.
    /// </summary>
    public abstract class PanelByMacAddressResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("Panel Mac Address")]
        public string MacAddress { get; set; }
    }

    #endregion Base Classes
}
