/*
 * Int32 action codes in which an output number is added to a per-action base, so one code fixes
 * both the action and its target output. Door override codes follow a similar scheme, adding a
 * fixed offset to a base mode for auto-resume and toggle variants.
 */
using System;
using System.ComponentModel;

namespace ProtectorNet
{
    /// <summary>
    /// Reader action codes are grouped by range: 0 to 3 activate, 64 + n deactivate, 128 + n
    /// toggle, 160 + n pulse, 0xC0 to 0xC3 are alarm actions, 210 to 242 are door overrides, and
    /// 255 is no action.
    /// </summary>
    public enum ReaderSpecialActionCode : Int32
    {
        // Output Control
        [Description("Activate Aux Output 1")]
        Relay_on_Aux_Out0                                   = 0,
        /// <summary>
        /// Output indices are zero-based in names but one-based in display text, so
        /// Relay_on_Aux_Out1 (1) shows as Activate Aux Output 2.
        /// </summary>
        [Description("Activate Aux Output 2")]
        Relay_on_Aux_Out1                                   = 1,
        [Description("Activate Aux Output 3")]
        Relay_on_Aux_Out2                                   = 2,
        [Description("Activate Aux Output 4")]
        Relay_on_Aux_Out3                                   = 3,
        /// <summary>
        /// Deactivate adds 64 to the activate code, so output 2 gives 64 + 2 = 66.
        /// </summary>
        [Description("Deactivate Aux Output 1")]
        Relay_off_Aux_Out0                                  = 64,
        [Description("Deactivate Aux Output 2")]
        Relay_off_Aux_Out1                                  = 65,
        [Description("Deactivate Aux Output 3")]
        Relay_off_Aux_Out2                                  = 66,
        [Description("Deactivate Aux Output 4")]
        Relay_off_Aux_Out3                                  = 67,
        /// <summary>
        /// Toggle adds 128, so toggling output 3 gives 131. Because 64 and 128 are single bits, the
        /// activate, deactivate and toggle codes never overlap.
        /// </summary>
        [Description("Toggle Aux Output 1")]
        Relay_toggle_Aux_Out0                               = 128,
        [Description("Toggle Aux Output 2")]
        Relay_toggle_Aux_Out1                               = 129,
        [Description("Toggle Aux Output 3")]
        Relay_toggle_Aux_Out2                               = 130,
        [Description("Toggle Aux Output 4")]
        Relay_toggle_Aux_Out3                               = 131,
        /// <summary>
        /// Pulse starts at 160 (0xA0). For every output code from 0 to 163, the low two bits give
        /// the output index; for example, 162 &amp; 3 = 2, shown as output 3.
        /// </summary>
        [Description("Pulse Aux Output 1")]
        Relay_pulse_Aux_Out0                                = 160,
        [Description("Pulse Aux Output 2")]
        Relay_pulse_Aux_Out1                                = 161,
        [Description("Pulse Aux Output 3")]
        Relay_pulse_Aux_Out2                                = 162,
        [Description("Pulse Aux Output 4")]
        Relay_pulse_Aux_Out3                                = 163,

        // Alarm Interface Control
        [Description("Activate Alarm Interface (if input disarmed)")]
        Alarm_Interface_TurnOn                              = 0xC0,
        /// <summary>
        /// The alarm codes 0xC0 to 0xC3 equal 192 to 195. They are written in hex, unlike the
        /// decimal door codes that follow.
        /// </summary>
        [Description("Deactivate Alarm Interface (if input armed)")]
        Alarm_Interface_TurnOff                             = 0xC1,
        [Description("Toggle Alarm Interface (regardless of armed state)")]
        Alarm_Interface_Toggle                              = 0xC2,

        // Indoor Alarm Interface Reset
        [Description("Disengage Emergency Alarm")]
        Disengage_Emergency_Alarm                           = 0xC3,

        // Door Overrides
        [Description("Override Lockdown")]
        Door_override_Lockdown                              = 210,
        /// <summary>
        /// Door override modes run from 210 to 216 in a fixed order: lockdown, card, pin, card or
        /// pin, card and pin, unlock, then first card in.
        /// </summary>
        [Description("Override Card")]
        Door_override_Card                                  = 211,
        [Description("Override Pin")]
        Door_override_Pin                                   = 212,
        [Description("Override Card or Pin")]
        Door_override_CardOrPin                             = 213,
        [Description("Override Card and Pin")]
        Door_override_CardAndPin                            = 214,
        [Description("Override Unlock")]
        Door_override_Unlock                                = 215,
        [Description("Override First Card In")]
        Door_override_UnlockWithFirstCardIn                 = 216,

        // Door Overrides with Auto Resume
        [Description("Override Lockdown with Auto-Resume")]
        Door_over_auto_rel_Lockdown                         = 220,
        /// <summary>
        /// Each auto-resume variant adds 10 to the plain override, so Door_override_Pin 212 becomes
        /// Door_over_auto_rel_Pin 222.
        /// </summary>
        [Description("Override Card with Auto-Resume")]
        Door_over_auto_rel_Card                             = 221,
        [Description("Override Pin with Auto-Resume")]
        Door_over_auto_rel_Pin                              = 222,
        [Description("Override Card or Pin with Auto-Resume")]
        Door_over_auto_rel_CardOrPin                        = 223,
        [Description("Override Card and Pin with Auto-Resume")]
        Door_over_auto_rel_CardAndPin                       = 224,
        [Description("Override Unlock with Auto-Resume ")]
        Door_over_auto_rel_Unlock                           = 225,
        [Description("Override First Card In with Auto-Resume")]
        Door_over_auto_rel_UnlockWithFirstCardIn            = 226,

        // Overrides Cancellation
        [Description("Cancel Override")]
        Door_override_cancel                                = 230,
        /// <summary>
        /// Cancellation codes 230 and 231 cover door overrides and output overrides respectively.
        /// </summary>
        [Description("Cancel Output Overrides")]
        Relay_override_cancel_all                           = 231,

        // Toggle Overrides
        [Description("Override Toggle Lockdown")]
        Door_over_toggle_Lockdown                           = 235,
        /// <summary>
        /// Each toggle variant adds 25 to the plain override, so Door_override_Card 211 gives
        /// Door_over_toggle_Card 236. Code 242, for dual credential, has no plain or auto-resume
        /// counterpart.
        /// </summary>
        [Description("Override Toggle Card")]
        Door_over_toggle_Card                               = 236,
        [Description("Override Toggle Pin")]
        Door_over_toggle_Pin                                = 237,
        [Description("Override Toggle Card or Pin")]
        Door_over_toggle_CardOrPin                          = 238,
        [Description("Override Toggle Card and Pin")]
        Door_over_toggle_CardAndPin                         = 239,
        [Description("Override Toggle Unlock")]
        Door_over_toggle_Unlock                             = 240,
        [Description("Override Toggle First Card In")]
        Door_over_toggle_UnlockWithFirstCardIn              = 241,
        [Description("Override Toggle Dual Credential")]
        Door_over_toggle_DualCard                           = 242,

        /// <summary>
        /// 255 is the only no-action code, and values between the named ranges, such as 100, have
        /// no member.
        /// </summary>
        [Description("No Action")]
        Do_nothing                                          = 255,
    }    
}
