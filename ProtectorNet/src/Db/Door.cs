/*
 * Holds one door's settings as a data model: anti-passback switches, timing values in
 * milliseconds, alarm and auto-opener options, and links to time zones, areas and a panel.
 * Attributes on each property supply the range and required checks, the resource keys for labels
 * and help text, the declared defaults and the serialization membership. Both constructors call
 * SetDefaults before anything else, so declared defaults are in place before caller values are
 * assigned. Validate returns the base class results first and then adds two checks that span
 * several fields: reader port clash and unlock time versus handicap timing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;
using System.Web;
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db {
    /// <summary>
    /// DataContract means a DataContractSerializer writes only the DataMember properties, so the
    /// time zone navigation objects and OTRTimeZones are left out and only their Id values travel,
    /// while InsideArea and OutsideArea are written in full.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Door : DoorBase, ISupportDefaultValues, IValidatableObject {
        /// <summary>
        /// When extended Overlapping option is activated, extra time is given to generate the 
        /// handicap events in the panel before the on-panel unlock event occurs.
        /// </summary>
        public const uint MinDiffBetweenUnlockTimeAndHandicapTime = 100;

        #region Access Privilege Block

        /// <summary>
        /// On a non-nullable bool, Required never fails, because RequiredAttribute rejects only
        /// null (and empty strings); both true and false pass, so these anti-passback flags are
        /// never reported as missing.
        /// </summary>
        [Required]
        [DataMember]
        [FieldDescription("Door_EnableAPB_Description")]
        [PlaceHolder("Door_EnableAPB_PlaceHolder")]
        [Display(Name = "Door_EnableAPB_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool EnableAPB { get; set; }

        [Required]
        [DataMember]
        [FieldDescription("Door_APBReportUserLocation_Description")]
        [PlaceHolder("Door_APBReportUserLocation_PlaceHolder")]
        [Display(Name = "Door_APBReportUserLocation_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool APBReportUserLocation { get; set; }

        /// <summary>
        /// Unlike its sibling flags, it carries no FieldDescription, PlaceHolder or Display keys,
        /// so any label shown for it has to come from somewhere other than these attributes.
        /// </summary>
        [Required]
        [DataMember]
        [SupportsModelBinding]
        public bool OverrideSiteAPBSettings { get; set; }

        /// <summary>
        /// The PlaceHolder key spells "AAPB" while the other keys for this flag spell "APB";
        /// resource lookups use the key exactly as written.
        /// </summary>
        [Required]
        [DataMember]
        [FieldDescription("Door_APBIgnoreDoorContact_Description")]
        [PlaceHolder("Door_AAPBIgnoreDoorContact_PlaceHolder")]
        [Display(Name = "Door_APBIgnoreDoorContact_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool APBIgnoreDoorContact { get; set; }

        [Required]
        [DataMember]
        [FieldDescription("Door_APBSoft_Description")]
        [PlaceHolder("Door_APBSoft_PlaceHolder")]
        [Display(Name = "Door_APBSoft_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool APBSoft { get; set; }

        [Required]
        [DataMember]
        [FieldDescription("Door_APBExcludeSecurity_Description")]
        [PlaceHolder("Door_APBExcludeSecurity_PlaceHolder")]
        [Display(Name = "Door_APBExcludeSecurity_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool APBExcludeSecurity { get; set; }

        [Required]
        [DataMember]
        [FieldDescription("Door_APBExcludeSupervisor_Description")]
        [PlaceHolder("Door_APBExcludeSupervisor_PlaceHolder")]
        [Display(Name = "Door_APBExcludeSupervisorLabel", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool APBExcludeSupervisor { get; set; }

        #endregion

        #region Timing Block

        /// <summary>
        /// Takes part in the cross-field check in Validate: the declared default of 500 plus
        /// HandicapUnlockDelay's default of 100 plus 100 gives 700, which the default UnlockTime of
        /// 5000 clears.
        /// </summary>
        [Required]
        [Range(100, 20000)]
        [DataMember]
        [DefaultValue(500)]
        [UnitType(UnitTypes.MilliSeconds, 100, 100)]
        [FieldDescription("Door_HandicapUnlockTime_Description")]
        [PlaceHolder("Door_HandicapUnlockTime_PlaceHolder")]
        [Display(Name = "Door_HandicapUnlockTime_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public int HandicapUnlockTime { get; set; }

        /// <summary>
        /// Like the other flags in this block it declares false as its default.
        /// </summary>
        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_DualCredentialFirstCardMustBeSupervisor_Description")]
        [PlaceHolder("Door_DualCredentialFirstCardMustBeSupervisor_PlaceHolder")]
        [Display(Name = "Door_DualCredentialFirstCardMustBeSupervisor_Label",
            ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DualCredentialFirstCardMustBeSupervisor { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_PlaySoundOnDoorOpen_Description")]
        [PlaceHolder("Door_PlaySoundOnDoorOpen_PlaceHolder")]
        [Display(Name = "Door_PlaySoundOnDoorOpen_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool PlaySoundOnDoorOpen { get; set; }


        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_DisableForcedOpen_Description")]
        [PlaceHolder("Door_DisableForcedOpen_PlaceHolder")]
        [Display(Name = "Door_DisableForcedOpen_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DisableForcedOpen { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_DisableHeldOpen_Description")]
        [PlaceHolder("Door_DisableHeldOpen_PlaceHolder")]
        [Display(Name = "Door_DisableHeldOpen_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DisableHeldOpen { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_DisableForcedOpenBuzzer_Description")]
        [PlaceHolder("Door_DisableForcedOpenBuzzer_PlaceHolder")]
        [Display(Name = "Door_DisableForcedOpenBuzzer_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DisableForcedOpenBuzzer { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_DisableHeldOpenBuzzer_Description")]
        [PlaceHolder("Door_DisableHeldOpenBuzzer_PlaceHolder")]
        [Display(Name = "Door_DisableHeldOpenBuzzer_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DisableHeldOpenBuzzer { get; set; }

        /// <summary>
        /// One of only two flags in this block that declare true as the default, so a defaulted
        /// door starts with this option on.
        /// </summary>
        [DataMember]
        [Required]
        [DefaultValue(true)]
        [FieldDescription("Door_DisableUnlockByMotion_Description")]
        [PlaceHolder("Door_DisableUnlockByMotion_PlaceHolder")]
        [Display(Name = "Door_DisableUnlockByMotion_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DisableUnlockByMotion { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_DisableHeldOpenBuzzerStoppedByDoorClose_Description")]
        [PlaceHolder("Door_DisableHeldOpenBuzzerStoppedByDoorClose_PlaceHolder")]
        [Display(Name = "Door_DisableHeldOpenBuzzerStoppedByDoorClose_Label",
            ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DisableHeldOpenBuzzerStoppedByDoorClose { get; set; }

        /// <summary>
        /// Nullable, with a declared default of null, so an unset address is kept apart from
        /// address 0; the parameterised constructor still assigns 0 when its optional argument is
        /// left out.
        /// </summary>
        [DataMember]
        [DefaultValue(null)]
        [FieldDescription("Door_AperioAddress_Description")]
        [PlaceHolder("Door_AperioAddress_PlaceHolder")]
        [Display(Name = "Door_AperioAddress_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public byte? AperioAddress { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_DisableForcedOpenBuzzerStoppedByDoorClose_Description")]
        [PlaceHolder("Door_DisableForcedOpenBuzzerStoppedByDoorClose_PlaceHolder")]
        [Display(Name = "Door_DisableForcedOpenBuzzerStoppedByDoorClose_Label",
            ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DisableForcedOpenBuzzerStoppedByDoorClose { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_DisableLockAfterDoorOpen_Description")]
        [PlaceHolder("Door_DisableLockAfterDoorOpen_PlaceHolder")]
        [Display(Name = "Door_DisableLockAfterDoorOpen_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DisableLockAfterDoorOpen { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_HandicapOpenerExists_Description")]
        [PlaceHolder("Door_HandicapOpenerExists_PlaceHolder")]
        [Display(Name = "Door_HandicapOpenerExists_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool HandicapOpenerExists { get; set; }

        /// <summary>
        /// The second flag in this block that declares true as the default; note that the property
        /// name says "OpenedWithCard" while its resource keys say "OpenedByCard".
        /// </summary>
        [DataMember]
        [Required]
        [DefaultValue(true)]
        [FieldDescription("Door_AutoOpenerNotOpenedByCard_Description")]
        [PlaceHolder("Door_AutoOpenerNotOpenedByCard_PlaceHolder")]
        [Display(Name = "Door_AutoOpenerNotOpenedByCard_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool AutoOpenerNotOpenedWithCard { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_DoNotUnlockIfPairedDoorOpen_Description")]
        [PlaceHolder("Door_DoNotUnlockIfPairedDoorOpen_PlaceHolder")]
        [Display(Name = "Door_DoNotUnlockIfPairedDoorOpen_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DoNotUnlockIfPairedDoorOpen { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_AutoOpenerOpenWithRex_Description")]
        [PlaceHolder("Door_AutoOpenerOpenWithRex_PlaceHolder")]
        [Display(Name = "Door_AutoOpenerOpenWithRex_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool AutoOpenerOpenWithRex { get; set; }

        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_AutoOpenerOpenWithMotion_Description")]
        [PlaceHolder("Door_AutoOpenerOpenWithMotion_PlaceHolder")]
        [Display(Name = "Door_AutoOpenerOpenWithMotion_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool AutoOpenerOpenWithMotion { get; set; }

        /// <summary>
        /// Last flag in the timing block, again declaring false as its default.
        /// </summary>
        [DataMember]
        [Required]
        [DefaultValue(false)]
        [FieldDescription("Door_DoNotUnlockOnEmergencyAlarm_Description")]
        [PlaceHolder("Door_DoNotUnlockOnEmergencyAlarm_PlaceHolder")]
        [Display(Name = "Door_DoNotUnlockOnEmergencyAlarm_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public bool DoNotUnlockOnEmergencyAlarm { get; set; }

        #endregion

        #region Deprecated XPort Member

        /// <summary>
        /// Range 0 to 15 allows sixteen positions. Bindable(false), together with the absence of
        /// SupportsModelBinding, keeps it out of model binding, so it is set through the
        /// constructor argument or in code.
        /// </summary>
        [Required]
        [Range(0, 15)]
        [DataMember]
        [Bindable(false)]
        [FieldDescription("Door_IndexOnPanel_Description")]
        [PlaceHolder("Door_IndexOnPanel_PlaceHolder")]
        [Display(Name = "Door_IndexOnPanel_Label", ResourceType = typeof (ModelFieldDescriptions))]
        public int IndexOnPanel { get; set; }
        
        #endregion Deprecated XPort Member

        /// <summary>
        /// Validate does not use it; the check there compares UnlockTime only against the two
        /// handicap values.
        /// </summary>
        [Required]
        [Range(0, 60000)]
        [DataMember]
        [DefaultValue(0)]
        [UnitType(UnitTypes.MilliSeconds, 100, 100)]
        [FieldDescription("Door_UnlockDelay_Description")]
        [PlaceHolder("Door_UnlockDelay_PlaceHolder")]
        [Display(Name = "Door_UnlockDelay_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public int UnlockDelay { get; set; }

        /// <summary>
        /// The lower bound of 700 equals the smallest total the check in Validate can demand (100 +
        /// 100 + 100 plus the 100 constant is 400, so any value in range clears the minimum case).
        /// A value in range can still fail Validate when the handicap fields are raised.
        /// </summary>
        [Required]
        [Range(700, 60000)]
        [DataMember]
        [DefaultValue(5000)]
        [UnitType(UnitTypes.MilliSeconds, 100, 100)]
        [FieldDescription("Door_UnlockTime_Description")]
        [PlaceHolder("Door_UnlockTime_PlaceHolder")]
        [Display(Name = "Door_UnlockTime_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public int UnlockTime { get; set; }

        /// <summary>
        /// Range 2000 to 25500 ms, default 5000; it has no display or description keys, unlike the
        /// other timers.
        /// </summary>
        [Required]
        [Range(2000, 25500)]
        [DataMember]
        [DefaultValue(5000)]
        [UnitType(UnitTypes.MilliSeconds, 100, 100)]
        [SupportsModelBinding]
        public int RexTimeout { get; set; }

        /// <summary>
        /// Nullable with no default. RangeAttribute treats null as valid, so only values outside 0
        /// to 3 are rejected.
        /// </summary>
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 3)]
        public int? KeepDoorUnlockedWhileInputActive { get; set; }

        /// <summary>
        /// Range 1000 to 300000 ms, that is 1 second to 5 minutes, default 20000 (20 seconds).
        /// </summary>
        [Required]
        [Range(1000, 300000)]
        [DataMember]
        [DefaultValue(20000)]
        [UnitType(UnitTypes.MilliSeconds, 100, 100)]
        [FieldDescription("Door_AllowedHeldOpenTime_Description")]
        [PlaceHolder("Door_AllowedHeldOpenTime_PlaceHolder")]
        [Display(Name = "Door_AllowedHeldOpenTime_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public int AllowedHeldOpenTime { get; set; }

        /// <summary>
        /// Added to HandicapUnlockTime and MinDiffBetweenUnlockTimeAndHandicapTime in Validate;
        /// with the largest values (1000 + 20000 + 100 = 21100), UnlockTime must be at least 21100.
        /// </summary>
        [Required]
        [Range(100, 1000)]
        [DataMember]
        [DefaultValue(100)]
        [UnitType(UnitTypes.MilliSeconds, 100, 100)]
        [FieldDescription("Door_HandicapUnlockDelay_Description")]
        [PlaceHolder("Door_HandicapUnlockDelay_PlaceHolder")]
        [Display(Name = "Door_HandicapUnlockDelay_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public int HandicapUnlockDelay { get; set; }

        /// <summary>
        /// Controls the RequiredIf on APBTimeOut: when this is true, a null APBTimeOut fails
        /// validation; when false, APBTimeOut may stay null.
        /// </summary>
        [DataMember]
        [Required]
        [DefaultValue(false)]
        [SupportsModelBinding]
        public bool EnableAPBTimeOut { get; set; }

        /// <summary>
        /// New in PNet 4.1.x - Specifies in minutes when a deactivation of a security credential should be issued by the system from an acceptable 
        /// anti-passback violation that occurred from that credential trying to perform an exit operation without having performed a previous entry operation first.
        /// In other words this is the number of minutes that have to pass before a security credential can exit the door successfully when engaged in an anti-passback credential live.
        /// </summary>
        [RequiredIf("EnableAPBTimeOut", true)]
        [Range(30, 2550)]
        [DataMember]
        [DefaultValue(null)]
        [UnitType(UnitTypes.Minutes, 10, 10)]
        [FieldDescription("Door_APBTimeOut_Description")]
        [PlaceHolder("Door_APBTimeOut_PlaceHolder")]
        [Display(Name = "Door_APBTimeOut_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        public int? APBTimeOut { get; set; }

        // ForeignKeys

        [Bindable(false)]
        [Ignore]
        public virtual HolidayDoorGroup HolidayTimeZoneGroup { get; set; }

        /// <summary>
        /// Required on an int cannot fail, so a zero Id passes annotation checks; it is paired with
        /// the HolidayTimeZoneGroup navigation property named in ForeignKey.
        /// </summary>
        [DataMember]
        [Required]
        [ForeignKey("HolidayTimeZoneGroup")]
        [FieldDescription("Door_HolidayTimeZoneGroupId_Description")]
        [PlaceHolder("Door_HolidayTimeZoneGroupId_PlaceHolder")]
        [Display(Name = "Door_HolidayTimeZoneGroupId_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        [Bindable(false)]
        public int HolidayTimeZoneGroupId { get; set; }

        /// <summary>
        /// Not a DataMember, so it is not serialized with the door; DoorTimeZoneId carries the link
        /// instead.
        /// </summary>
        [Bindable(false)]
        [Ignore]
        public virtual DoorTimeZone DoorTimeZone { get; set; }

        /// <summary>
        /// Same pattern as HolidayTimeZoneGroupId: Required, paired with the navigation property
        /// named in ForeignKey, and excluded from binding through Bindable(false).
        /// </summary>
        [DataMember]
        [Required]
        [ForeignKey("DoorTimeZone")]
        [FieldDescription("Door_DoorTimeZoneId_Description")]
        [PlaceHolder("Door_DoorTimeZoneId_PlaceHolder")]
        [Display(Name = "Door_DoorTimeZoneId_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        [Bindable(false)]
        public int DoorTimeZoneId { get; set; }

        /// <summary>
        /// Unlike the time zone navigation properties, this one is a DataMember and not virtual, so
        /// a serialized door carries the whole Area object.
        /// </summary>
        [Bindable(false)]
        [DataMember]
        [Ignore]
        public Area InsideArea { get; set; }

        /// <summary>
        /// Carries no Required attribute, unlike the time zone Ids.
        /// </summary>
        [DataMember]
        [ForeignKey("InsideArea")]
        [FieldDescription("Door_InsideAreaId_Description")]
        [PlaceHolder("Door_InsideAreaId_PlaceHolder")]
        [Display(Name = "Door_InsideAreaId_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        [Bindable(false)]
        public int InsideAreaId { get; set; }

        [Bindable(false)]
        [DataMember]
        [Ignore]
        public Area OutsideArea { get; set; }

        /// <summary>
        /// Paired with OutsideArea. Nothing in Validate compares it with InsideAreaId, so both may
        /// hold the same value.
        /// </summary>
        [DataMember]
        [ForeignKey("OutsideArea")]
        [FieldDescription("Door_OutsideAreaId_Description")]
        [PlaceHolder("Door_OutsideAreaId_PlaceHolder")]
        [Display(Name = "Door_OutsideAreaId_Label", ResourceType = typeof (ModelFieldDescriptions))]
        [SupportsModelBinding]
        [Bindable(false)]
        public int OutsideAreaId { get; set; }

        #region Navigation Only

        /// <summary>
        /// Not a DataMember, so it is not serialized; it is marked Ignore and Bindable(false) and
        /// holds only the related one-time run time zones.
        /// </summary>
        [Bindable(false)]
        [Ignore]
        public virtual ICollection<DoorOneTimeRunTimeZone> OTRTimeZones { get; set; }

        #endregion Navigation Only

        /// <summary>
        /// Used by both constructors as their first step after the base constructor, so every new
        /// Door has its declared defaults before any other value is assigned.
        /// </summary>
        public void SetDefaults() {
            // Basic defaults:
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// Called through IValidatableObject. It collects every problem rather than stopping at the
        /// first, and returns an empty list when everything is valid.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
            var result = new List<ValidationResult>();
            // The base class results come first, so callers see them ahead of the door-specific
            // messages.
            result.AddRange(base.Validate(validationContext));

            // The port clash check runs only when both readers are set; with one or neither
            // reader, no message is added.
            if ((InsideReader != null) && (OutsideReader != null)) {
                // Two readers sharing an IndexOnPanel would occupy the same port. For example,
                // inside port 2 and outside port 2 produce the message, while ports 2 and 3 do
                // not.
                if (OutsideReader.IndexOnPanel == InsideReader.IndexOnPanel) {
                    result.Add(new ValidationResult("The first and second readers cannot be assigned to the same port"));
                }
            }

            // Adding the uint constant to an int sum promotes the arithmetic to long, so the
            // comparison cannot wrap around. Example: delay 100 plus handicap time 600 plus 100
            // gives 800, so an UnlockTime of 700 fails and one of 800 passes, because equality is
            // allowed.
            if (UnlockTime < HandicapUnlockDelay + HandicapUnlockTime + MinDiffBetweenUnlockTimeAndHandicapTime) {
                // The message text builds in the constant's current value through string.Format,
                // so changing MinDiffBetweenUnlockTimeAndHandicapTime updates the message as well.
                result.Add(
                    new ValidationResult(
                        string.Format(
                            "The value of the unlock time timer must be greater then or equal to the value of your Handicap Unlock Time and Delay plus {0}",
                            MinDiffBetweenUnlockTimeAndHandicapTime)));
            }

            // The list is fully built before it is returned; nothing is produced lazily.
            return result;
        }

        #region Constructors

        /// <summary>
        /// The parameterless path calls the base constructor and then applies the declared
        /// defaults; relationships and IndexOnPanel stay at whatever the defaults leave them.
        /// </summary>
        public Door() : base() {
            SetDefaults();
        }

        /// <summary>
        /// The optional aperioAddress is a non-nullable byte, so a door built through this overload
        /// always ends with a non-null AperioAddress, 0 when the argument is omitted.
        /// </summary>
        public Door(Customer customer, DoorPanel parentPanel, DoorTimeZone timeZone, HolidayDoorGroup hdg, string name,
            string description, int indexOnPanel, byte aperioAddress = 0) : base(customer, name, description) {
            // SetDefaults runs first, so no constructor argument is overwritten by a declared
            // DefaultValue such as AperioAddress's null.
            SetDefaults();
            // The navigation objects are assigned directly; the matching Id properties are not set
            // here.
            DoorTimeZone = timeZone;
            HolidayTimeZoneGroup = hdg;
            // ParentPanel is declared in the base class; this constructor only assigns it.
            ParentPanel = parentPanel;
            // The index is stored as given; the 0 to 15 Range is checked only when the object is
            // validated.
            IndexOnPanel = indexOnPanel;
            // The byte argument converts implicitly to byte?, replacing the declared null default.
            AperioAddress = aperioAddress;
        }

        #endregion Constructors
    }
}
