/*
 * Numbers the panel's sounds from 0x00 to 0x14 with no gaps, each with display text.
 */
using System.ComponentModel;

namespace ProtectorNet {
    public enum PanelSounds : int {
        [Description("Intro Sound")]
        Sound_Intro                 = 0x00,
        /// <summary>
        /// Key sounds take 0x01 to 0x05, and door alarm sounds take 0x06 to 0x09.
        /// </summary>
        [Description("Left/Down Key Sound")]
        Sound_Left_Down             = 0x01,
        [Description("Right/Up Key Sound")]
        Sound_Right_Up              = 0x02,
        [Description("Enter Key Sound")]
        Sound_Enter                 = 0x03,
        [Description("Escape Key Sound")]
        Sound_Esc                   = 0x04,
        [Description("Long Press Key Sound")]
        Sound_Long_Press            = 0x05,
        [Description("Held Open Sound")]
        Sound_HeldOpen              = 0x06,
        [Description("Pre-Held Open Sound")]
        Sound_PreHeldOpen           = 0x07,
        [Description("Forced Open Sound")]
        Sound_ForcedOpen            = 0x08,
        [Description("Cover Open Sound")]
        Sound_CoverOpen             = 0x09,
        /// <summary>
        /// Relay and input sounds occupy 0x0A to 0x0E, and this list has no input-off sound.
        /// </summary>
        [Description("Aux On Sound")]
        Sound_Aux_Relay_On          = 0x0A,
        [Description("Aux Off Sound")]
        Sound_Aux_Relay_Off         = 0x0B,
        [Description("Input On Sound")]
        Sound_Aux_Input_On          = 0x0C,
        [Description("Alarm Status On Sound")]
        Sound_Alarm_Status_On       = 0x0D,
        [Description("Alarm Status Off Sound")]
        Sound_Alarm_Status_Off      = 0x0E,
        /// <summary>
        /// The two Fur Elise entries are a quick version at 0x0F and a full version at 0x10.
        /// </summary>
        [Description("Fur Elise Quick Sound")]
        Sound_Fur_Elise_Quick       = 0x0F,
        [Description("Fur Elise Sound")]
        Sound_Fur_Elise             = 0x10,
        /// <summary>
        /// Doorbell members count from 0 in their names but from 1 in their display text, so
        /// Doorbell_Sound0 (0x11) shows as Doorbell 1.
        /// </summary>
        [Description("Doorbell 1 Sound")]
        Doorbell_Sound0             = 0x11,
        [Description("Doorbell 2 Sound")]
        Doorbell_Sound1             = 0x12,
        [Description("Doorbell 3 Sound")]
        Doorbell_Sound2             = 0x13,
        [Description("Doorbell 4 Sound")]
        Doorbell_Sound3             = 0x14
    }    
}
