/*
 * Annotates the DoorPanel entity for editing: model and mode codes, name and description, network
 * addressing, panel and Wi-Fi credentials, and AES settings. It also covers card formats, LCD
 * backlight, tamper and motion tuning, the warranty date, the site link and an anti-passback reset
 * flag. Every attribute reaches the entity through the MetadataType buddy mechanism, which matches
 * by property name only. Most numeric codes carry just a label key and a description string, so
 * these annotations neither bound nor validate them.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(DoorPanelMetadata))]
    public partial class DoorPanel
    {
    }

    public partial class DoorPanelMetadata
    {
        /// <summary>
        /// PanelModel is an int code with no Range or enumeration attribute, so every integer
        /// passes these annotations.
        /// </summary>
        [Display(Name = "DoorPanel_PanelModel_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_PanelModel_Description")]
        public int PanelModel { get; set; }
        /// <summary>
        /// Name is capped at 128 characters and uses the String template; null passes the length
        /// check.
        /// </summary>
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        [Display(Name = "DoorPanel_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_Name_Description")]
        public string Name { get; set; }
        [Display(Name = "DoorPanel_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// A byte array with only a label and a description. No template hint is given, so how the
        /// bytes are shown depends on the template MVC picks for byte[].
        /// </summary>
        [Display(Name = "DoorPanel_PanelMacAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_PanelMacAddress_Description")]
        public byte[] PanelMacAddress { get; set; }
        /// <summary>
        /// IP fields are int arrays, and no attribute here limits the array length or the range of
        /// each element.
        /// </summary>
        [Display(Name = "DoorPanel_PanelIPAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_PanelIPAddress_Description")]
        public int[] PanelIPAddress { get; set; }
        [Display(Name = "DoorPanel_PanelSubnetMask_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_PanelSubnetMask_Description")]
        public int[] PanelSubnetMask { get; set; }
        /// <summary>
        /// Gateway and DNS addresses have the same int[] shape as PanelIPAddress and the same lack
        /// of checks.
        /// </summary>
        [Display(Name = "DoorPanel_GatewayIPAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_GatewayIPAddress_Description")]
        public int[] GatewayIPAddress { get; set; }
        [Display(Name = "DoorPanel_DnsIPAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_DnsIPAddress_Description")]
        public int[] DnsIPAddress { get; set; }
        /// <summary>
        /// PanelPassword is rendered with the plain String template, not Password, so its value is
        /// visible in the editor; the cap is 128 characters.
        /// </summary>
        [Display(Name = "DoorPanel_PanelPassword_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_PanelPassword_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string PanelPassword { get; set; }
        [Display(Name = "DoorPanel_CommunicationServerId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_CommunicationServerId_Description")]
        public Nullable<int> CommunicationServerId { get; set; }
        /// <summary>
        /// HTTPServerMode, RunningMode and ConnectionMode are integer codes whose allowed values
        /// these attributes do not list.
        /// </summary>
        [Display(Name = "DoorPanel_HTTPServerMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_HTTPServerMode_Description")]
        public int HTTPServerMode { get; set; }
        [Display(Name = "DoorPanel_Priority_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_Priority_Description")]
        public Nullable<int> Priority { get; set; }
        [Display(Name = "DoorPanel_RunningMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_RunningMode_Description")]
        public int RunningMode { get; set; }
        [Display(Name = "DoorPanel_ConnectionMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_ConnectionMode_Description")]
        public Nullable<int> ConnectionMode { get; set; }
        /// <summary>
        /// AesKey has no StringLength, DataType or UIHint, so there is no length cap here and it
        /// renders as an ordinary value.
        /// </summary>
        [Display(Name = "DoorPanel_AesKey_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_AesKey_Description")]
        public string AesKey { get; set; }
        /// <summary>
        /// AesFlag is a plain int, and these annotations express no relation between it and AesKey.
        /// </summary>
        [Display(Name = "DoorPanel_AesFlag_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_AesFlag_Description")]
        public int AesFlag { get; set; }
        /// <summary>
        /// The two card-format flags are annotated independently, so as far as this metadata is
        /// concerned both may be true.
        /// </summary>
        [Display(Name = "DoorPanel_Fairway37BitFormat_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_Fairway37BitFormat_Description")]
        public Nullable<bool> Fairway37BitFormat { get; set; }
        [Display(Name = "DoorPanel_Vertex36BitFormat_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_Vertex36BitFormat_Description")]
        public Nullable<bool> Vertex36BitFormat { get; set; }
        [Display(Name = "DoorPanel_IntegratedMotionEnabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_IntegratedMotionEnabled_Description")]
        public bool IntegratedMotionEnabled { get; set; }
        /// <summary>
        /// The two forced-open timings are declared as Nullable&lt;byte&gt;. Because the buddy type
        /// is not used, byte's 0 to 255 range applies only if the entity's own property is a byte.
        /// </summary>
        [Display(Name = "DoorPanel_ForcedOpenBuzzerAdditionalTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_ForcedOpenBuzzerAdditionalTime_Description")]
        public Nullable<byte> ForcedOpenBuzzerAdditionalTime { get; set; }
        [Display(Name = "DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Description")]
        public Nullable<byte> ForcedOpenBlockingTimeAfterDoorClosed { get; set; }
        /// <summary>
        /// The resource keys spell BackLight with a capital L, while the property spells Backlight.
        /// The key is looked up case-sensitively, so it must be written exactly as
        /// ModelFieldDescriptions declares it.
        /// </summary>
        [Display(Name = "DoorPanel_LcdBackLightMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_LcdBackLightMode_Description")]
        public int LcdBacklightMode { get; set; }
        [Display(Name = "DoorPanel_LcdBackLightDuty_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_LcdBackLightDuty_Description")]
        public Nullable<byte> LcdBacklightDuty { get; set; }
        [Display(Name = "DoorPanel_LcdBackLightOnTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_LcdBackLightOnTime_Description")]
        public Nullable<byte> LcdBacklightOnTime { get; set; }
        [Display(Name = "DoorPanel_EnableDoorContact_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_EnableDoorContact_Description")]
        public Nullable<bool> EnableDoorContact { get; set; }
        /// <summary>
        /// TamperSensorEnabled and TamperSensorSensitivity are annotated separately; no attribute
        /// disables the sensitivity field when the sensor is off.
        /// </summary>
        [Display(Name = "DoorPanel_TamperSensorEnabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_TamperSensorEnabled_Description")]
        public bool TamperSensorEnabled { get; set; }
        [Display(Name = "DoorPanel_TamperSensorSensitivity_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_TamperSensorSensitivity_Description")]
        public int TamperSensorSensitivity { get; set; }
        /// <summary>
        /// The four motion tuning values, from here through MotionOffDetections, have a label and a
        /// description only, so no ordering between the on and off detection counts is checked.
        /// </summary>
        [Display(Name = "DoorPanel_MotionOnDetections_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_MotionOnDetections_Description")]
        public Nullable<int> MotionOnDetections { get; set; }
        [Display(Name = "DoorPanel_MotionTotalSampling_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_MotionTotalSampling_Description")]
        public Nullable<int> MotionTotalSampling { get; set; }
        [Display(Name = "DoorPanel_MotionMinimumHoldTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_MotionMinimumHoldTime_Description")]
        public Nullable<int> MotionMinimumHoldTime { get; set; }
        [Display(Name = "DoorPanel_MotionOffDetections_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_MotionOffDetections_Description")]
        public Nullable<int> MotionOffDetections { get; set; }
        /// <summary>
        /// WifiSSID is capped at 32 characters, while the passphrase below allows 128.
        /// </summary>
        [StringLength(32)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        [Display(Name = "DoorPanel_WifiSSID_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_WifiSSID_Description")]
        public string WifiSSID { get; set; }
        /// <summary>
        /// DataType.Password with UIHint("Password") renders the passphrase as a masked input;
        /// StringLength still applies, and null passes.
        /// </summary>
        [StringLength(128)]
        [DataType(DataType.Password)]
        [UIHint("Password")]
        [Display(Name = "DoorPanel_WifiPassphrase_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_WifiPassphrase_Description")]
        public string WifiPassphrase { get; set; }
        /// <summary>
        /// The network and security types are integer codes, and no values for them are listed
        /// here.
        /// </summary>
        [Display(Name = "DoorPanel_WifiNetworkType_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_WifiNetworkType_Description")]
        public int WifiNetworkType { get; set; }
        [Display(Name = "DoorPanel_WifiSecurityType_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_WifiSecurityType_Description")]
        public int WifiSecurityType { get; set; }
        [Display(Name = "DoorPanel_WifiHiddenSSID_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_WifiHiddenSSID_Description")]
        public Nullable<bool> WifiHiddenSSID { get; set; }
        [Display(Name = "DoorPanel_WifiDisablePowerSaving_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_WifiDisablePowerSaving_Description")]
        public bool WifiDisablePowerSaving { get; set; }
        /// <summary>
        /// Declared as uint in the buddy class; no Range attribute applies.
        /// </summary>
        [Display(Name = "DoorPanel_AllowedCardFormatFlag_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_AllowedCardFormatFlag_Description")]
        public uint AllowedCardFormatFlag { get; set; }
        /// <summary>
        /// A nullable date with no DataType hint, so the editor template is chosen from the entity
        /// property's type.
        /// </summary>
        [Display(Name = "DoorPanel_WarrantyStartDate_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_WarrantyStartDate_Description")]
        public Nullable<System.DateTime> WarrantyStartDate { get; set; }
        [Display(Name = "DoorPanel_SiteId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_SiteId_Description")]
        public int SiteId { get; set; }
        /// <summary>
        /// A flag with only a label and a description; no attribute links it to the door-level APB
        /// settings.
        /// </summary>
        [Display(Name = "DoorPanel_ResetAPBAtMidnight_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("DoorPanel_ResetAPBAtMidnight_Description")]
        public Nullable<bool> ResetAPBAtMidnight { get; set; }
    }
}
