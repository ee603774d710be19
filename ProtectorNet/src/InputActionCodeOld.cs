/*
 * Byte action codes laid out in bands of ten: plain output actions from 0x00, the same with sound
 * from 0x0A, alarm interface actions from 0x14 and with sound from 0x1E, emergency alarm disengage
 * at 0x28, buzzer sounds from 0x32, then override and emergency unlock codes from 0xDC.
 */
using System;
using System.ComponentModel;

namespace ProtectorNet {
    /// <summary>
    /// Unlike InputActionCode, 0x00 here activates an output and only 0xFF is no action, so a zero
    /// byte must not be read as empty.
    /// </summary>
    public enum InputActionCodeOld : byte {
        // Output Control
        [Description("Activate Selected Output")]
        Relay_on_Aux_Out = 0x00,
        
        [Description("Deactivate Selected Output")]
        Relay_off_Aux_Out = 0x01,
        
        [Description("Toggle Selected Output")]
        Relay_toggle_Aux_Out = 0x02,
        
        [Description("Pulse Selected Output")]
        Relay_pulse_Aux_Out = 0x03,

        /// <summary>
        /// Each with-sound code is its plain counterpart plus 0x0A; for example,
        /// Relay_toggle_Aux_Out 0x02 becomes 0x0C.
        /// </summary>
        [Description("Activate Selected Output with Sound")]
        Relay_on_Aux_Out_with_Sound           = 0x0A,
        
        [Description("Deactivate Selected Output with Sound")]
        Relay_off_Aux_Out_with_Sound          = 0x0B,
        
        [Description("Toggle Selected Output with Sound")]
        Relay_toggle_Aux_Out_with_Sound       = 0x0C,
        
        [Description("Pulse Selected Output with Sound")]
        Relay_pulse_Aux_Out_with_Sound        = 0x0D,

        // Alarm Interface Control
        [Description("Activate Alarm Interface")]
        Alarm_Interface_Turn_On  = 0x14,
        
        [Description("Deactivate Alarm Interface")]
        Alarm_Interface_Turn_Off = 0x15,
        
        [Description("Toggle Alarm Interface")]
        Alarm_Interface_Toggle = 0x16,

        /// <summary>
        /// The same 0x0A offset applies to the alarm interface codes: Alarm_Interface_Turn_On 0x14
        /// plus 0x0A gives 0x1E.
        /// </summary>
        [Description("Activate Alarm Interface with Sound")]
        Alarm_Interface_Turn_On_with_Sound  = 0x1E,
        
        [Description("Deactivate Alarm Interface with Sound")]
        Alarm_Interface_Turn_Off_with_Sound = 0x1F,
        
        [Description("Toggle Alarm Interface with Sound")]
        Alarm_Interface_Toggle_with_Sound = 0x20,

        [Description("Disengage Emergency Alarm")]
        Disengage_Fire_Alarm = 0x28,

        // Play a given sound
        [Description("Play Sound 0")]
        Buzzer_play_sound_0 = 0x32,
        
        [Description("Play Sound 1")]
        Buzzer_play_sound_1 = 0x33,
        
        [Description("Play Sound 2")]
        Buzzer_play_sound_2 = 0x34,
        
        [Description("Play Sound 3")]
        Buzzer_play_sound_3 = 0x35,
        
        [Description("Play Sound 4")]
        Buzzer_play_sound_4 = 0x36,

        /// <summary>
        /// Sounds 0 to 4 run from 0x32 to 0x36, so sound n is 0x32 plus n. The warning sound
        /// follows at 0x37.
        /// </summary>
        [Description("Play Warning Sound")]
        Buzzer_play_sound_warning = 0x37,

        [Description("Override Doors with Crisis Level")]
        Override_All_Doors_Card_with_Security_Level     = 0xDC,

        /// <summary>
        /// Codes 0xE6 to 0xE9 cover all doors or only unprotected doors, each with a buzzer or
        /// silent; 0xEA sounds the buzzer only.
        /// </summary>
        [Description("Emergency Alarm - Unlock Doors with Buzzer")]
        Fire_Unlock_All_Doors_With_Buzzer               = 0xE6,

        [Description("Emergency Alarm - Unlock Doors")]
        Fire_Unlock_All_Doors_Silently                  = 0xE7,

        [Description("Emergency Alarm - Unlock Unprotected Doors with Buzzer")]
        Fire_Unlock_Unprotected_Doors_With_Buzzer       = 0xE8,

        [Description("Emergency Alarm - Unlock Unprotected Doors")]
        Fire_Unlock_Unprotected_Doors_Silently          = 0xE9,

        [Description("Emergency Alarm - Buzzer Only")]
        Fire_Buzzer_Only                                = 0xEA,

        [Description("No Action")]
        Do_nothing = 0xFF,
    }
}
