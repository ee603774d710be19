/*
 * Supplies editor metadata for the Door entity: label resource keys, description strings, length
 * caps and template hints. It covers the reader and area links, the panel position, timing values,
 * held-open and forced-open alarm flags, anti-passback options, and the auto-opener and handicap
 * settings. The MetadataType buddy mechanism copies each attribute set onto the entity property
 * with the same name, so every name here must match an entity property. The Nullable and plain
 * types written here are not carried over to the entity.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(DoorMetadata))]
    public partial class Door
    {
    }

    public partial class DoorMetadata
    {
        /// <summary>
        /// Carries no attributes; the attribute block below it belongs to OutsideReaderId.
        /// </summary>
        public int InsideReaderId { get; set; }
        /// <summary>
        /// AdditionalMetadata stores the string value "true" under the key HideSurroundingHtml in
        /// ModelMetadata.AdditionalValues. It does not set ModelMetadata.HideSurroundingHtml
        /// itself, so the surrounding HTML is hidden only by templates that read this key.
        /// </summary>
        [AdditionalMetadata("HideSurroundingHtml","true")]
        [Display(Name = "Door_InsideReaderId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_InsideReaderId_Description")]
        public int OutsideReaderId { get; set; }
        /// <summary>
        /// The area links carry only a label key and a description; with no Required or Range
        /// attribute, these annotations accept any integer, including zero.
        /// </summary>
        [Display(Name = "Door_InsideAreaId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_InsideAreaId_Description")]
        public int InsideAreaId { get; set; }
        [Display(Name = "Door_OutsideAreaId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_OutsideAreaId_Description")]
        public int OutsideAreaId { get; set; }
        /// <summary>
        /// No Range attribute bounds the position on the panel, so any integer passes these
        /// annotations.
        /// </summary>
        [Display(Name = "Door_IndexOnPanel_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_IndexOnPanel_Description")]
        public int IndexOnPanel { get; set; }
        /// <summary>
        /// Links the door to its panel by id; like the area ids, it is not checked here.
        /// </summary>
        [Display(Name = "Door_ParentPanelId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_ParentPanelId_Description")]
        public int ParentPanelId { get; set; }
        /// <summary>
        /// Attribute order does not matter, because the framework reads every attribute on the
        /// property regardless of the order they are listed in.
        /// </summary>
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        [Display(Name = "Door_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_Name_Description")]
        public string Name { get; set; }
        /// <summary>
        /// Rendered as a multi-line text area; values over 1024 characters fail validation, and
        /// null passes.
        /// </summary>
        [Display(Name = "Door_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// UnlockDelay is declared as a plain int while UnlockTime below is Nullable, but only the
        /// name matters for the metadata match, so these types do not change the entity.
        /// </summary>
        [Display(Name = "Door_UnlockDelay_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_UnlockDelay_Description")]
        public int UnlockDelay { get; set; }
        /// <summary>
        /// These attributes set no unit and no bound.
        /// </summary>
        [Display(Name = "Door_UnlockTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_UnlockTime_Description")]
        public Nullable<int> UnlockTime { get; set; }
        /// <summary>
        /// Uses the _LabelShort key variant, so the shorter resource string is shown as this
        /// field's display name.
        /// </summary>
        [Display(Name = "Door_AllowedHeldOpenTime_LabelShort", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_AllowedHeldOpenTime_Description")]
        public Nullable<int> AllowedHeldOpenTime { get; set; }
        /// <summary>
        /// From here on, each held-open and forced-open flag gets only a label key and a
        /// description string, so none of them adds a validation rule.
        /// </summary>
        [Display(Name = "Door_DisableHeldOpenBuzzer_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DisableHeldOpenBuzzer_Description")]
        public Nullable<bool> DisableHeldOpenBuzzer { get; set; }
        [Display(Name = "Door_DisableHeldOpen_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DisableHeldOpen_Description")]
        public Nullable<bool> DisableHeldOpen { get; set; }
        /// <summary>
        /// This long key must exist as a static property of ModelFieldDescriptions; otherwise
        /// reading the display name throws InvalidOperationException.
        /// </summary>
        [Display(Name = "Door_DisableHeldOpenBuzzerStoppedByDoorClose_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DisableHeldOpenBuzzerStoppedByDoorClose_Description")]
        public Nullable<bool> DisableHeldOpenBuzzerStoppedByDoorClose { get; set; }
        [Display(Name = "Door_DisableForcedOpenBuzzer_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DisableForcedOpenBuzzer_Description")]
        public Nullable<bool> DisableForcedOpenBuzzer { get; set; }
        [Display(Name = "Door_DisableForcedOpen_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DisableForcedOpen_Description")]
        public Nullable<bool> DisableForcedOpen { get; set; }
        [Display(Name = "Door_DisableForcedOpenBuzzerStoppedByDoorClose_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DisableForcedOpenBuzzerStoppedByDoorClose_Description")]
        public Nullable<bool> DisableForcedOpenBuzzerStoppedByDoorClose { get; set; }
        [Display(Name = "Door_DisableUnlockByMotion_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DisableUnlockByMotion_Description")]
        public Nullable<bool> DisableUnlockByMotion { get; set; }
        /// <summary>
        /// Another _LabelShort key; HandicapUnlockDelay below uses the same variant.
        /// </summary>
        [Display(Name = "Door_HandicapUnlockTime_LabelShort", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_HandicapUnlockTime_Description")]
        public Nullable<int> HandicapUnlockTime { get; set; }
        [Display(Name = "Door_HandicapUnlockDelay_LabelShort", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_HandicapUnlockDelay_Description")]
        public Nullable<int> HandicapUnlockDelay { get; set; }
        [Display(Name = "Door_HandicapOpenerExists_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_HandicapOpenerExists_Description")]
        public Nullable<bool> HandicapOpenerExists { get; set; }
        /// <summary>
        /// The anti-passback block starts here. EnableAPB and the APB options after it are
        /// annotated independently, so nothing in the metadata hides or disables them when
        /// EnableAPB is false.
        /// </summary>
        [Display(Name = "Door_EnableAPB_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_EnableAPB_Description")]
        public Nullable<bool> EnableAPB { get; set; }
        [Display(Name = "Door_APBSoft_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_APBSoft_Description")]
        public Nullable<bool> APBSoft { get; set; }
        /// <summary>
        /// The time-out is an int with no Range attribute, so these annotations do not reject
        /// negative numbers.
        /// </summary>
        [Display(Name = "Door_APBTimeOut_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_APBTimeOut_Description")]
        public Nullable<int> APBTimeOut { get; set; }
        [Display(Name = "Door_APBReportUserLocation_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_APBReportUserLocation_Description")]
        public Nullable<bool> APBReportUserLocation { get; set; }
        [Display(Name = "Door_APBIgnoreDoorContact_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_APBIgnoreDoorContact_Description")]
        public Nullable<bool> APBIgnoreDoorContact { get; set; }
        [Display(Name = "Door_APBExcludeSupervisor_PlaceHolder", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_APBExcludeSupervisor_Description")]
        public Nullable<bool> APBExcludeSupervisor { get; set; }
        [Display(Name = "Door_APBExcludeSecurity_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_APBExcludeSecurity_Description")]
        public Nullable<bool> APBExcludeSecurity { get; set; }
        /// <summary>
        /// Each auto-opener flag gets its own label and description, and no rule links them.
        /// </summary>
        [Display(Name = "Door_AutoOpenerNotOpenedByCard_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_AutoOpenerNotOpenedByCard_Description")]
        public Nullable<bool> AutoOpenerNotOpenedByCard { get; set; }
        [Display(Name = "Door_AutoOpenerOpenWithRex_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_AutoOpenerOpenWithRex_Description")]
        public Nullable<bool> AutoOpenerOpenWithRex { get; set; }
        [Display(Name = "Door_AutoOpenerOpenWithMotion_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_AutoOpenerOpenWithMotion_Description")]
        public Nullable<bool> AutoOpenerOpenWithMotion { get; set; }
        [Display(Name = "Door_DualCredentialFirstCardMustBeSupervisor_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DualCredentialFirstCardMustBeSupervisor_Description")]
        public Nullable<bool> DualCredentialFirstCardMustBeSupervisor { get; set; }
        [Display(Name = "Door_DoNotUnlockIfPairedDoorOpen_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DoNotUnlockIfPairedDoorOpen_Description")]
        public Nullable<bool> DoNotUnlockIfPairedDoorOpen { get; set; }
        /// <summary>
        /// Unlike the HolidayTimeZoneGroupId on AccessPrivilegeGroup, DoorTimeZoneId has no UIHint,
        /// so it falls back to the default template for its type.
        /// </summary>
        [Display(Name = "Door_DoorTimeZoneId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DoorTimeZoneId_Description")]
        public Nullable<int> DoorTimeZoneId { get; set; }
        [Display(Name = "Door_DoNotUnlockOnEmergencyAlarm_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DoNotUnlockOnEmergencyAlarm_Description")]
        public bool DoNotUnlockOnEmergencyAlarm { get; set; }
        /// <summary>
        /// This HolidayTimeZoneGroupId also lacks a UIHint, so it does not get the
        /// HolidayTimeZoneGroup template that AccessPrivilegeGroup's property of the same name
        /// uses.
        /// </summary>
        [Display(Name = "Door_HolidayTimeZoneGroupId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_HolidayTimeZoneGroupId_Description")]
        public int HolidayTimeZoneGroupId { get; set; }
        [Display(Name = "Door_DisableLockAfterDoorOpen_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_DisableLockAfterDoorOpen_Description")]
        public Nullable<bool> DisableLockAfterDoorOpen { get; set; }
        [Display(Name = "Door_PlaySoundOnDoorOpen_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_PlaySoundOnDoorOpen_Description")]
        public Nullable<bool> PlaySoundOnDoorOpen { get; set; }
        /// <summary>
        /// Priority has no Range attribute, so these annotations put no limit on its value.
        /// </summary>
        [Display(Name = "Door_Priority_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_Priority_Description")]
        public Nullable<int> Priority { get; set; }
        /// <summary>
        /// AperioAddress is capped at 32 characters, less than the 128 allowed for Name; null and
        /// empty values pass.
        /// </summary>
        [StringLength(32)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        [Display(Name = "Door_AperioAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Door_AperioAddress_Description")]
        public string AperioAddress { get; set; }
    }
}
