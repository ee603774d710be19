/*
 * Models a door-controller hardware panel record: six motion-sensor and door-timing settings with
 * declared ranges and defaults, and the panel's lists of input and relay configurations. The
 * constructors run the attribute-driven defaults pass through DefaultsModelManager and leave both
 * lists empty. SetupDefaultInputsAndRelays then appends sixteen inputs and sixteen relays, laid
 * out according to the panel model's firmware device type. Validate gathers into one list the base
 * panel checks, the cross checks between motion settings, per-door and per-panel uniqueness rules
 * for inputs and relays, and IP address syntax checks. Input validation also writes to the panel
 * and to its inputs, so calling Validate can change the object it checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;
using System.Linq;
using System.Diagnostics.SymbolStore;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Data;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Resources;
using ServiceStack.OrmLite;
using ServiceStack.DataAnnotations;
using Index = ServiceStack.DataAnnotations.IndexAttribute;
using Net = System.Net;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Stored under the table alias "HardwarePanels". The six settings above carry these ranges and
    /// defaults: total sampling 1–16 (default 8), on-detections 1–16 (default 5), off-detections
    /// 0–15 (default 3), minimum hold time and forced-open buzzer extra time 0–255 seconds (default
    /// 2 each), and blocking time after close 0–10 seconds (default 2). Each Range attribute checks
    /// one field alone. ValidatePIRMotions adds the links between fields: on ≤ total sampling and
    /// off &lt; on. The defaults 8, 5 and 3 satisfy both.
    /// </summary>
    [Serializable]
    [DataContract]
    [Alias("HardwarePanels")]
    public class DoorPanel : HardwarePanel, IValidatableObject, IAffectPanelChanges
    {
        #region PropertyImplentations

        /// <summary>
        /// See MotionTotalSampling description on Aperio 2/4/8 portal
        /// </summary>
        [Required]
        [Range(1, 16)]
        [DataMember]
        [DefaultValue((short)8)]
        [UnitType(UnitTypes.Generic, 1, 1)]
        [FieldDescription("DoorPanel_MotionTotalSampling_Description")]
        [PlaceHolder("DoorPanel_MotionTotalSampling_PlaceHolder")]
        [Display(Name = "DoorPanel_MotionTotalSampling_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public short MotionTotalSampling { get; set; }

        /// <summary>
        /// The number of sequential positive detections required within the total sampling to change motion detection to off
        /// </summary>
        [Required]
        [Range(1, 16)]
        [DataMember]
        [DefaultValue((short)5)]
        [UnitType(UnitTypes.Generic, 1, 1)]
        [FieldDescription("DoorPanel_MotionOnDetections_Description")]
        [PlaceHolder("DoorPanel_MotionOnDetections_PlaceHolder")]
        [Display(Name = "DoorPanel_MotionOnDetections_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public short MotionOnDetections { get; set; }

        /// <summary>
        /// The number of sequential detections required to reset the Motion On Counter
        /// </summary>
        [Required]
        [Range(0, 15)]
        [DataMember]
        [DefaultValue((short)3)]
        [UnitType(UnitTypes.Generic, 1, 1)]
        [FieldDescription("DoorPanel_MotionOffDetections_Description")]
        [PlaceHolder("DoorPanel_MotionOffDetections_PlaceHolder")]
        [Display(Name = "DoorPanel_MotionOffDetections_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public short MotionOffDetections { get; set; }

        /// <summary>
        /// The minimum amount of time that motion output is on
        /// </summary>
        [Required]
        [Range(0, 255)]
        [DataMember]
        [DefaultValue((short)2)]
        [UnitType(UnitTypes.Seconds, 1, 1)]
        [FieldDescription("DoorPanel_MotionMinimumHoldTime_Description")]
        [PlaceHolder("DoorPanel_MotionMinimumHoldTime_PlaceHolder")]
        [Display(Name = "DoorPanel_MotionMinimumHoldTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public short MotionMinimumHoldTime { get; set; }

        /// <summary>
        /// The amount of time that a door buzzer should remain on past the expected buzzer time when a door is held open past its allowed period.
        /// </summary>
        [Required]
        [Range(0, 255)]
        [DataMember]
        [DefaultValue((short)2)]
        [UnitType(UnitTypes.Seconds, 1, 1)]
        [FieldDescription("DoorPanel_ForcedOpenBuzzerAdditionalTime_Description")]
        [PlaceHolder("DoorPanel_ForcedOpenBuzzerAdditionalTime_PlaceHolder")]
        [Display(Name = "DoorPanel_ForcedOpenBuzzerAdditionalTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public short ForcedOpenBuzzerAdditionalTime { get; set; }

        /// <summary>
        /// The amount of time past entering Door Unlocked (Not shunted) after a subject has requested to exit. This will NOT block an additional request to exit during this time.
        /// </summary>
        [Required]
        [Range(0, 10)]
        [DataMember]
        [DefaultValue((short)2)]
        [UnitType(UnitTypes.Seconds, 1, 1)]
        [FieldDescription("DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Description")]
        [PlaceHolder("DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_PlaceHolder")]
        [Display(Name = "DoorPanel_ForcedOpenBlockingTimeAfterDoorClosed_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]
        public short ForcedOpenBlockingTimeAfterDoorClosed { get; set; }
        #endregion PropertyImplementations
        #region Constructors and Overrides

        /// <summary>
        /// Initializes a new instance of the <see cref="DoorPanel"/> class.
        /// </summary>
        /// <param name="customer">The customer.</param>
        /// <param name="partition">The partition.</param>
        /// <param name="model">The model.</param>
        /// <param name="site">The site.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="macAddress">The mac address.</param>
        /// <param name="password">The password.</param>
        public DoorPanel(Customer customer, Partition partition, PanelModel model, Site site, string name, string description, string macAddress, int password)
        {
            // SetDefaults runs before any argument is assigned, so every argument written below
            // replaces whatever the defaults pass put into that property.
            SetDefaults();
            Customer = customer;
            Partition = partition;
            Name = name;
            PanelMacAddress = macAddress;
            Description = description;
            PanelModel = model;
            Site = site;
            PanelPassword = password;

            // The lists are created after SetDefaults in this constructor, so the panel always
            // leaves it with empty input and relay lists. SetupDefaultInputsAndRelays fills them
            // later by appending, not replacing.
            InputConfigurationItems = new List<PanelInputConfiguration>();
            RelayConfigurationItems = new List<PanelRelayConfiguration>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoorPanel"/> class.
        /// </summary>
        public DoorPanel()
        {
            // Here the lists exist before SetDefaults runs, which is the reverse of the order in
            // the parameterised constructor.
            InputConfigurationItems = new List<PanelInputConfiguration>();
            RelayConfigurationItems = new List<PanelRelayConfiguration>();
            SetDefaults();
        }

        /// <summary>
        ///     This method assigns default values ONLY if the value of a property
        ///     is either undefined or was not set during construction.
        /// </summary>
        public override void SetDefaults()
        {
            // The type argument is fixed to DoorPanel, so the pass is made for this derived type
            // even when the call comes through a HardwarePanel reference. Being public, it can
            // also be called again after construction.
            DefaultsModelManager.SetToDefaults<DoorPanel>(this);
        }
        #endregion

        /// <summary>
        /// Validates the object.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns></returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Results accumulate in a fixed order: base panel, motion settings, inputs, relays,
            // then IP fields. Nothing returns early, so one call reports every failure it finds.
            // If nothing fails, the result is an empty list, never null.
            var results = new List<ValidationResult>();
            // The base class's own checks are kept, and their results come first in the returned
            // list.
            results.AddRange(base.Validate(validationContext));
            results.AddRange(ValidatePIRMotions(validationContext));
            // This step is not read-only. It turns IntegratedMotionEnabled off when a motion
            // sensor input exists and resets InputTarget on most inputs, so the panel can differ
            // after Validate returns even when no result is reported.
            results.AddRange(ValidateInputs(validationContext));
            results.AddRange(ValidateRelays(validationContext));

            //IP validation
            Net.IPAddress ip;
            // The four field names are looked up by reflection on the runtime type. A name that
            // matches no public property is skipped silently rather than failing, so renaming one
            // of these properties without updating this list would quietly stop its check.
            foreach (var ipField in new[] { "PanelIPAddress", "PanelSubnetMask", "GatewayIPAddress", "DnsIPAddress" })
            {
                // The name comparison is exact and case-sensitive. FirstOrDefault yields null when
                // no property carries that name, which the next line treats as "nothing to check".
                var prop = GetType().GetProperties().Where(a => a.Name == ipField).FirstOrDefault();
                if (prop != null)
                {
                    // The value is cast to string, so each listed property is read as text. Null
                    // or empty means "not set" and passes. Any other text must parse with
                    // IPAddress.TryParse: for example, "not-an-ip" adds an "Invalid IP Address"
                    // result tied to that field name, so the message can be attached to that
                    // member.
                    var fieldVal = (string)prop.GetValue(this, null);
                    if (!String.IsNullOrEmpty(fieldVal) && !Net.IPAddress.TryParse(fieldVal, out ip))
                        results.Add(new ValidationResult("Invalid IP Address", new[] { ipField }));
                }
            }

            // Every collected result is returned together. Callers see base, motion, input, relay
            // and IP failures in that order.
            return results;
        }

        /// <summary>
        /// Validates the relays.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns></returns>
        IEnumerable<ValidationResult> ValidateRelays(ValidationContext validationContext)
        {
            // A null or empty relay list yields no results. Only ODMRelayConfiguration entries are
            // taken as the subject of a check. The panel-wide branch below still counts relays of
            // any configuration type as possible duplicates.
            var results = new List<ValidationResult>();
            if (RelayConfigurationItems != null && RelayConfigurationItems.Count() > 0)
            {
                foreach (ODMRelayConfiguration item in RelayConfigurationItems.OfType<ODMRelayConfiguration>())
                {
                    // These four usages form the door-level group. Another ODM relay with the same
                    // DoorIndex, the same usage value and a different Id is a conflict. In the TDM
                    // layout, Door_Strike sits on relay 0 for door 0 and relay 1 for door 1, so no
                    // error arises. If both were on door 0, each relay would find the other and
                    // the same message would be added twice.
                    if (
                        new[]
                        {
                            IORelayUsageOld.Door_Strike,
                            IORelayUsageOld.Door_Opener,
                            IORelayUsageOld.Door_Unlocked_Or_Open,
                            IORelayUsageOld.Secondary_Door_Strike
                        }.Contains(item.RelayUsage)
                        )
                    {
                        // Items are told apart by Id, so a relay never matches itself. The
                        // duplicate search compares RelayUsageVal, while membership in the group
                        // above is decided by the RelayUsage enum.
                        if ((RelayConfigurationItems.OfType<ODMRelayConfiguration>().Where(
                            a => a.DoorIndex == item.DoorIndex && a.RelayUsageVal == item.RelayUsageVal && a.Id != item.Id)).ToList().Count > 0)
                        {
                            // The message names the usage through its enum description from
                            // DescriptiveEnumHelper. It names no member, so it is not attached to
                            // a specific field.
                            results.Add(new ValidationResult(String.Format("Only one Output of Type {0} is allowed per door", DescriptiveEnumHelper.GetDescriptionForEnum<IORelayUsageOld>(item.RelayUsage))));
                        }
                    }
                    else if (new[]
                    {
                        IORelayUsageOld.Alarm_Interface,
                        IORelayUsageOld.External_Buzzer
                    }.Contains(item.RelayUsage)
                        )
                    {
                        // This search runs over every entry in RelayConfigurationItems, not only
                        // ODM ones, and ignores DoorIndex. For example, External_Buzzer on relays
                        // 3 and 7 conflicts even when the two relays serve different doors.
                        if ((RelayConfigurationItems.Where(
                            a => a.RelayUsageVal == item.RelayUsageVal && a.Id != item.Id)).ToList().Count > 0)
                        {
                            results.Add(new ValidationResult(String.Format("Only one Output of Type {0} is allowed per panel", DescriptiveEnumHelper.GetDescriptionForEnum<IORelayUsageOld>(item.RelayUsage))));
                        }
                    }
                    else if (item.RelayUsage == IORelayUsageOld.Secondary_Door_Strike && (RelayConfigurationItems.Where(
                            a => a.RelayUsageVal == item.RelayUsageVal && a.Id != item.Id)).ToList().Count > 1)
                    {
                        results.Add(new ValidationResult(String.Format("Only two Output of Type {0} are allowed per panel", DescriptiveEnumHelper.GetDescriptionForEnum<IORelayUsageOld>(item.RelayUsage))));
                    }
                }
            }
            // Returns the collected relay errors, which may be empty.
            return results;

        }

        /// <summary>
        /// Validates the inputs.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns></returns>
        IEnumerable<ValidationResult> ValidateInputs(ValidationContext validationContext)
        {
            // A null or empty input list yields no results and also skips every side effect below,
            // so IntegratedMotionEnabled and InputTarget stay untouched.
            var results = new List<ValidationResult>();
            if (InputConfigurationItems != null && InputConfigurationItems.Count() > 0)
            {
                // Door-level input usages: at most one Door_Contact, one Request_to_Exit, one
                // Motion_Sensor and one Auto_Exit per DoorIndex.
                var usageTypes = new[] { IOInputUsageOld.Door_Contact, IOInputUsageOld.Request_to_Exit, IOInputUsageOld.Motion_Sensor, IOInputUsageOld.Auto_Exit };
                // Panel-wide input usages: at most one Fire_Alarm and one External_Alarm_Status
                // input on the whole panel.
                var types = new[] { IOInputUsageOld.Fire_Alarm, IOInputUsageOld.External_Alarm_Status };
                // Only ODMInputConfiguration entries are checked or changed. Inputs of other
                // configuration types pass through untouched, though they still count in the
                // panel-wide search.
                foreach (ODMInputConfiguration item in InputConfigurationItems.OfType<ODMInputConfiguration>())
                {
                    // Any motion sensor input turns the panel's integrated motion off. This method
                    // never sets it back to true, so removing the motion input later does not
                    // re-enable it here.
                    if (item.InputUsage == IOInputUsageOld.Motion_Sensor)
                        IntegratedMotionEnabled = false;

                    // These are the eight action codes that drive an Aux output: on, off, toggle
                    // and pulse, each with and without sound. The array is rebuilt for every item
                    // but never changes.
                    var nonDoorErrorNeeded = new[] {
                        InputActionCodeOld.Relay_on_Aux_Out,
                        InputActionCodeOld.Relay_off_Aux_Out,
                        InputActionCodeOld.Relay_toggle_Aux_Out,
                        InputActionCodeOld.Relay_pulse_Aux_Out,
                        InputActionCodeOld.Relay_on_Aux_Out_with_Sound,
                        InputActionCodeOld.Relay_off_Aux_Out_with_Sound,
                        InputActionCodeOld.Relay_toggle_Aux_Out_with_Sound,
                        InputActionCodeOld.Relay_pulse_Aux_Out_with_Sound
                    };

                    // An Aux_In input whose action drives an Aux output must target a relay that
                    // is an Aux output. The test looks for any relay whose IndexOnPanel equals
                    // InputTarget but whose usage value is not Aux_Out. A target index that
                    // matches no relay raises nothing, and a null InputTarget skips the check. In
                    // the fallback layout, targeting index 2 (Aux_Out) passes and targeting index
                    // 0 (Door_Strike) fails.
                    if (item.InputUsage == IOInputUsageOld.Aux_In && item.InputTarget != null && nonDoorErrorNeeded.Contains(item.InputActionCode) && (RelayConfigurationItems.Where(a => a.IndexOnPanel == item.InputTarget && a.RelayUsageVal != (byte)IORelayUsageOld.Aux_Out)).Any())
                    {
                        // The message names the offending input by its Name, but like the others
                        // it is not tied to a member name.
                        results.Add(new ValidationResult(String.Format("Aux Input {0} targets an a output that is not an Aux output", item.Name)));
                    }


                    // For example, in the TDM layout input 1 is Request_to_Exit on door 0 and
                    // input 3 is Request_to_Exit on door 1. Their DoorIndex values differ, so no
                    // error arises. Moving input 3 to door 0 would make both inputs report, giving
                    // two identical messages.
                    if (usageTypes.Contains(item.InputUsage))
                    {
                        // Matching is on InputUsageVal within the same DoorIndex, and an input is
                        // excluded from its own search by Id.
                        if ((InputConfigurationItems.OfType<ODMInputConfiguration>().Where(
                            a => a.DoorIndex == item.DoorIndex && a.InputUsageVal == item.InputUsageVal && a.Id != item.Id)).ToList().Count > 0)
                        {
                            results.Add(new ValidationResult(String.Format("Only one Input of Type {0} is allowed per door", DescriptiveEnumHelper.GetDescriptionForEnum<IOInputUsageOld>(item.InputUsage))));
                        }
                    }
                    else if (types.Contains(item.InputUsage))
                    {
                        // The panel-wide search covers all inputs of any configuration type and
                        // ignores DoorIndex.
                        if ((InputConfigurationItems.Where(
                            a => a.InputUsageVal == item.InputUsageVal && a.Id != item.Id)).ToList().Count > 0)
                        {
                            results.Add(new ValidationResult(String.Format("Only one Input of Type {0} is allowed per panel", DescriptiveEnumHelper.GetDescriptionForEnum<IOInputUsageOld>(item.InputUsage))));
                        }
                    }


                    // After the checks, InputTarget is reset to 0 for every input except Aux_In
                    // and Fire_Alarm, so a target survives only on those two usages. The reset
                    // comes after the Aux target check for the same item, and that check only
                    // reads targets of Aux_In inputs, which are never reset.
                    if (!(new[] { IOInputUsageOld.Aux_In, IOInputUsageOld.Fire_Alarm }).Contains(item.InputUsage))
                    {
                        item.InputTarget = 0;
                    }
                }
            }
            // Returns the collected input errors. The in-place changes above remain whether or not
            // any error was found.
            return results;
        }

        /// <summary>
        /// Validates the PIR motion settings.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns></returns>
        IEnumerable<ValidationResult> ValidatePIRMotions(ValidationContext validationContext)
        {
            // Both rules are checked independently, so one call can add zero, one or two results.
            var results = new List<ValidationResult>();
            // With the defaults (total 8, on 5, off 3), both rules pass. On = 9 with total = 8
            // fails this rule. Total 4, on 6 and off 6 fails both rules.
            if (this.MotionOnDetections > this.MotionTotalSampling)
                results.Add(new ValidationResult("Motion On Detections must be less then or equal to the the value of Total Sampling"));
            // The comparison is strict, so off must be at least one below on. The field ranges
            // alone (off 0–15, on 1–16) would allow off ≥ on. For example, on = 5 and off = 5
            // fails here.
            if (this.MotionOffDetections >= this.MotionOnDetections)
                results.Add(new ValidationResult("Motion Off Detections must be less then On Detections"));
            // Returns the motion-setting errors, which are empty when both relations hold.
            return results;
        }

        /// <summary>
        /// Defaults the inputs and relays.
        /// </summary>
        public void SetupDefaultInputsAndRelays()
        {
            // The layout is chosen only by PanelModel.FirmwareDeviceType. Each layout appends
            // exactly sixteen inputs and sixteen relays, with IndexOnPanel 0–15 on each side.
            // Nothing clears the lists first, so a second call doubles them and repeats every
            // IndexOnPanel. Every entry gets this panel's Customer and ParentPanel set to this
            // panel.
            var door = this;
            // TDM layout with two doors. Door 0 has request-to-exit on input 1 and its contact on
            // input 2. Door 1 has the same pair on inputs 3 and 4. Relay 0 strikes door 0, relay 1
            // strikes door 1, and relay 2 is an Aux output. Input 0 is added disabled, with
            // Disable as its default too.
            if (PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM)
            {
                //set up
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 0,
                    InputUsage = IOInputUsageOld.Disable,
                    DefaultInputUsage = IOInputUsageOld.Disable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 0"
                });
                // Input 1 is request-to-exit for door 0, and its live usage equals its default.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 1,
                    InputUsage = IOInputUsageOld.Request_to_Exit,
                    DefaultInputUsage = IOInputUsageOld.Request_to_Exit,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 1"
                });
                // Input 2 is the door 0 contact. It is inverted and has DoNotReportEvents set. In
                // this layout only the two contact inputs, 2 and 4, suppress event reporting.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 2,
                    InputUsage = IOInputUsageOld.Door_Contact,
                    DefaultInputUsage = IOInputUsageOld.Door_Contact,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = true,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 2",
                    DoNotReportEvents = true
                });
                // Input 3 is live as request-to-exit on door 1, while its stored DefaultInputUsage
                // is Auto_Exit, so live usage and default differ.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 3,
                    InputUsage = IOInputUsageOld.Request_to_Exit,
                    DefaultInputUsage = IOInputUsageOld.Auto_Exit,
                    DoorIndex = 1,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 3"
                });
                // Input 4 is live as the door 1 contact, inverted, while its default is Aux_In.
                // Together with input 2, each door has exactly one Door_Contact, so the per-door
                // rule holds.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 4,
                    InputUsage = IOInputUsageOld.Door_Contact,
                    DefaultInputUsage = IOInputUsageOld.Aux_In,
                    DoorIndex = 1,
                    IsSupervised = false,
                    IsInverted = true,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 4",
                    DoNotReportEvents = true
                });
                // Inputs 5 through 15 are placeholders with usage Not_exist and DoorIndex 15,
                // identical apart from index and name. Not_exist is in no uniqueness group, so
                // eleven of them raise no duplicate errors.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 5,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 5"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 6,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 6"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 7,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 7"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 8,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 8"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 9,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 9"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 10,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 10"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 11,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 11"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 12,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 12"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 13,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 13"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 14,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 14"
                });
                // Input 15 is the last of the sixteen inputs. Input names match IndexOnPanel,
                // running from "Input 0" to "Input 15".
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 15,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 15"
                });


                // Relay names run one above IndexOnPanel, from "Output 1" to "Output 16", unlike
                // input names. Relay 0 is the door 0 strike and does not report events.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {

                    IndexOnPanel = 0,
                    RelayUsage = IORelayUsageOld.Door_Strike,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Door_Strike,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 1"
                });
                // Relay 1 is live as a strike for door 1, while its default is Door_Opener.
                // Because it is on a different door from relay 0, the per-door rule for
                // Door_Strike passes.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {

                    IndexOnPanel = 1,
                    RelayUsage = IORelayUsageOld.Door_Strike,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Door_Opener,
                    DoorIndex = 1,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 2"
                });
                // Relay 2 is the Aux output and the only relay in this layout with
                // DoNotReportEvents false. It is the relay that Aux_In inputs with Aux-output
                // actions can target without error.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 2,
                    RelayUsage = IORelayUsageOld.Aux_Out,
                    DoNotReportEvents = false,
                    DefaultRelayUsage = IORelayUsageOld.Aux_Out,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 3"
                });
                // Relays 3 and 4 are Not_exist placeholders that keep DoorIndex 0, whereas relays
                // 5 and up use DoorIndex 15.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 3,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 4"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 4,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 5"
                });
                // Relays 5 through 15 are Not_exist placeholders with DoorIndex 15, matching the
                // input placeholders.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 5,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 6"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 6,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 7"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 7,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 8"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 8,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 9"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 9,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 10"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 10,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 11"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 11,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 12"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 12,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 13"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 13,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 14"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 14,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 15"
                });
                // Relay 15 completes the sixteen TDM relays. At this point the method has appended
                // thirty-two entries in total.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 15,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 16"
                });

                // The early return keeps a TDM panel from reaching the if/else below. Without it,
                // the else branch would run as well and append a second set of thirty-two entries.
                return;
            }

            // Aperio 2, 4 and 8 share one layout. It has the same physical inputs 0–4 and relays
            // 0–2, with the same defaults, door assignments and inversion as the TDM defaults.
            // Every live usage on those entries is Disable. Disable belongs to no uniqueness
            // group, so a fresh Aperio panel passes the input and relay uniqueness rules.
            if (PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO2 || PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO4 || PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO8)
            {
                //set up
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 0,
                    InputUsage = IOInputUsageOld.Disable,
                    DefaultInputUsage = IOInputUsageOld.Disable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 0"
                });
                // Input 1 starts disabled, with request-to-exit on door 0 recorded only as its
                // default.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 1,
                    InputUsage = IOInputUsageOld.Disable,
                    DefaultInputUsage = IOInputUsageOld.Request_to_Exit,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 1"
                });
                // Input 2 is inverted, with Door_Contact as its default. Unlike the TDM and
                // fallback layouts, DoNotReportEvents is left unset on the Aperio inputs.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 2,
                    InputUsage = IOInputUsageOld.Disable,
                    DefaultInputUsage = IOInputUsageOld.Door_Contact,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = true,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 2"
                });
                // Input 3 is on door 1, disabled, with Auto_Exit as its default.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 3,
                    InputUsage = IOInputUsageOld.Disable,
                    DefaultInputUsage = IOInputUsageOld.Auto_Exit,
                    DoorIndex = 1,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 3"
                });
                // Input 4 is on door 1, inverted and disabled, with Aux_In as its default. Since
                // it is not live Aux_In, the Aux target check skips it.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 4,
                    InputUsage = IOInputUsageOld.Disable,
                    DefaultInputUsage = IOInputUsageOld.Aux_In,
                    DoorIndex = 1,
                    IsSupervised = false,
                    IsInverted = true,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 4"
                });
                // Inputs 5 through 15 are Not_exist placeholders with DoorIndex 15, as in the
                // other layouts.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 5,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 5"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 6,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 6"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 7,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 7"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 8,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 8"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 9,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 9"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 10,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 10"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 11,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 11"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 12,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 12"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 13,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 13"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 14,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 14"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 15,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 15"
                });
                // Relay 0 is disabled with Door_Strike as its default. It has DoNotReportEvents
                // set, as the first relay does in every layout.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {

                    IndexOnPanel = 0,
                    RelayUsage = IORelayUsageOld.Disable,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Door_Strike,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 1"
                });
                // Relay 1 is on door 1, disabled, with Door_Opener as its default.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {

                    IndexOnPanel = 1,
                    RelayUsage = IORelayUsageOld.Disable,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Door_Opener,
                    DoorIndex = 1,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 2"
                });
                // Relay 2 is disabled with Aux_Out as its default, and it is the one Aperio relay
                // that reports events. While disabled, its usage value is not Aux_Out, so an
                // Aux_In input targeting index 2 with an Aux-output action would fail validation.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 2,
                    RelayUsage = IORelayUsageOld.Disable,
                    DoNotReportEvents = false,
                    DefaultRelayUsage = IORelayUsageOld.Aux_Out,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 3"
                });
                // Relays 3 and 4 are Not_exist placeholders on DoorIndex 0.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 3,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 4"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 4,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 5"
                });
                // Relays 5 through 15 are Not_exist placeholders on DoorIndex 15.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 5,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 6"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 6,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 7"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 7,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 8"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 8,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 9"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 9,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 10"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 10,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 11"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 11,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 12"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 12,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 13"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 13,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 14"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 14,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 15"
                });
                // Relay 15 completes the Aperio set. Control then leaves the if, skipping the else
                // branch.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 15,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 16"
                });
            }
            else
            {
                //set up
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 0,
                    InputUsage = IOInputUsageOld.Disable,
                    DefaultInputUsage = IOInputUsageOld.Disable,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 0"
                });
                // Fallback layout for every other device type, for a single door. All physical
                // inputs and relays sit on door 0, and each live usage equals its default. Input 0
                // is disabled, and input 1 is request-to-exit.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 1,
                    InputUsage = IOInputUsageOld.Request_to_Exit,
                    DefaultInputUsage = IOInputUsageOld.Request_to_Exit,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 1"
                });
                // Input 2 is the door 0 contact, inverted and not reporting events, as in the TDM
                // layout.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 2,
                    InputUsage = IOInputUsageOld.Door_Contact,
                    DefaultInputUsage = IOInputUsageOld.Door_Contact,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = true,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 2",
                    DoNotReportEvents = true
                });
                // Input 3 is Auto_Exit on door 0. It shares the door with request-to-exit on input
                // 1, but the usages differ, so the per-door rule holds.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 3,
                    InputUsage = IOInputUsageOld.Auto_Exit,
                    DefaultInputUsage = IOInputUsageOld.Auto_Exit,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 3"
                });
                // Input 4 is live Aux_In and, unlike the other two layouts, not inverted. No
                // InputTarget is set here, so whether the Aux target check applies depends on the
                // value InputTarget already holds.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 4,
                    InputUsage = IOInputUsageOld.Aux_In,
                    DefaultInputUsage = IOInputUsageOld.Aux_In,
                    DoorIndex = 0,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 4"
                });
                // Inputs 5 through 15 are Not_exist placeholders on DoorIndex 15.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 5,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 5"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 6,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 6"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 7,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 7"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 8,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 8"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 9,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 9"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 10,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 10"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 11,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 11"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 12,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 12"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 13,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 13"
                });
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 14,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 14"
                });
                // Input 15 is the last input placeholder in the fallback layout, which also
                // appends sixteen inputs.
                door.InputConfigurationItems.Add(new ODMInputConfiguration
                {
                    IndexOnPanel = 15,
                    InputUsage = IOInputUsageOld.Not_exist,
                    DefaultInputUsage = IOInputUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsSupervised = false,
                    IsInverted = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Input 15"
                });
                // Relay 0 is the door 0 strike and does not report events.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {

                    IndexOnPanel = 0,
                    RelayUsage = IORelayUsageOld.Door_Strike,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Door_Strike,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 1"
                });
                // Relay 1 is Door_Opener on door 0, not on door 1 as in the other layouts. Its
                // usage differs from relay 0's, so the per-door relay rule passes.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {

                    IndexOnPanel = 1,
                    RelayUsage = IORelayUsageOld.Door_Opener,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Door_Opener,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 2"
                });
                // Relay 2 is the Aux output. An Aux_In input with Relay_pulse_Aux_Out and
                // InputTarget 2 passes validation. InputTarget 1 fails, because relay 1 is
                // Door_Opener.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 2,
                    RelayUsage = IORelayUsageOld.Aux_Out,
                    DoNotReportEvents = false,
                    DefaultRelayUsage = IORelayUsageOld.Aux_Out,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 3"
                });
                // Relays 3 and 4 are Not_exist placeholders on DoorIndex 0.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 3,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 4"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 4,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 0,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 5"
                });
                // Relays 5 through 15 are Not_exist placeholders on DoorIndex 15.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 5,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 6"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 6,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 7"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 7,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 8"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 8,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 9"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 9,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 10"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 10,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 11"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 11,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 12"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 12,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 13"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 13,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 14"
                });
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 14,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 15"
                });
                // Relay 15 ends the fallback layout. The method then returns with thirty-two new
                // entries appended, as in the other two layouts.
                door.RelayConfigurationItems.Add(new ODMRelayConfiguration
                {
                    IndexOnPanel = 15,
                    RelayUsage = IORelayUsageOld.Not_exist,
                    DoNotReportEvents = true,
                    DefaultRelayUsage = IORelayUsageOld.Not_exist,
                    DoorIndex = 15,
                    IsNormallyClosed = false,
                    Customer = Customer,
                    ParentPanel = door,
                    Name = "Output 16"
                });
            }
        }
    }
}
