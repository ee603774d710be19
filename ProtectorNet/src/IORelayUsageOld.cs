/*
 * Relay usage codes 0x00 to 0x07 with display text, plus 0x0F for a position with no device.
 */
using System.ComponentModel;

namespace ProtectorNet {
    public enum IORelayUsageOld : int {
        [Description("Disabled")]
        Disable                 = 0x00,

        [Description("Door Strike")]
        Door_Strike             = 0x01,
        
        [Description("Door Opener")]
        Door_Opener             = 0x02,

        [Description("External Buzzer")]
        External_Buzzer         = 0x03,
        
        [Description("Alarm Interface")]
        Alarm_Interface         = 0x04,

        /// <summary>
        /// Aux_Out is 0x05 here but 0x10 in IORelayUsage, so a raw value only has meaning with the
        /// enum it came from.
        /// </summary>
        [Description("Aux Output")]
        Aux_Out                 = 0x05,
        
        [Description("Secondary Door Strike")]
        Secondary_Door_Strike   = 0x06,

        [Description("Door unlocked or open")]
        Door_Unlocked_Or_Open   = 0x07,

        [Description("Does Not Exist")]
        Not_exist = 0x0F, // No IO device configured there
    }

}
