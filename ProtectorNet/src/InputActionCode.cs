/*
 * Byte codes for what an input does to outputs: single-output actions 0x01 to 0x06, multi-output
 * actions 0x07 to 0x09, and cancel at 0x0A.
 */
using System.ComponentModel;

namespace ProtectorNet
{
    public enum InputActionCode : byte
    {
        /// <summary>
        /// Both 0x00 and 0xFF are named as doing nothing, and unlike the other members neither has
        /// a Description.
        /// </summary>
        Do_Nothing = 0x00,

        [Description("Activate Selected Output")]
        Relay_Turn_On = 0x01,

        [Description("Deactivate Selected Output")]
        Relay_Turn_Off = 0x02,

        [Description("Toggle Selected Output")]
        Relay_Toggle = 0x03,

        /// <summary>
        /// The three pulse codes, 0x04 to 0x06, differ only in the pulse level their display text
        /// names.
        /// </summary>
        [Description("Pulse Selected Output (High)")]
        Relay_Pulse_High = 0x04,

        [Description("Pulse Selected Output (Low)")]
        Relay_Pulse_Low = 0x05,

        [Description("Pulse Selected Output (Opposite)")]
        Relay_Pulse_Opposite = 0x06,

        [Description("Activate Multiple Outputs")]
        Relay_Turn_On_Multi = 0x07,

        [Description("Deactivate Multiple Outputs")]
        Relay_Turn_Off_Multi = 0x08,

        [Description("Toggle Multiple Outputs")]
        Relay_Toggle_Multi = 0x09,

        [Description("Cancel Running Actions")]
        Relay_Stop_Running_Actions = 0x0A, // Cancel any currently active actions

        Do_Nothing2 = 0xFF,
    }    
}
