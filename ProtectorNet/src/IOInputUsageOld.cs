/*
 * Maps input usage numbers 0x0 to 0x9, plus 0xF, to names. Each has Description text for display,
 * and some also carry a label attribute for the panel.
 */
using System.ComponentModel;

namespace ProtectorNet {
    public enum IOInputUsageOld : int {
        [Description("Disabled")]
        [ProtectorNet.Common.Data.LabeledOnPanelAs("N/A")]
        Disable                =  0x0,

        [Description("Request To Exit")]
        [ProtectorNet.Common.Data.LabeledOnPanelAs("Request To Exit")]
        Request_to_Exit        =  0x1,

        [Description("Door Contact")]
        [ProtectorNet.Common.Data.LabeledOnPanelAs("Door Contact")]
        Door_Contact           =  0x2,

        [Description("Door Opener To Exit")]
        [ProtectorNet.Common.Data.LabeledOnPanelAs("Door Opener")]
        Auto_Exit              =  0x3,

        [Description("Motion Sensor")]
        Motion_Sensor          =  0x4,

        /// <summary>
        /// Aux_In is 0x5 here but 0x10 in IOInputUsage, so a stored number must be read with the
        /// enum it was written with.
        /// </summary>
        [Description("Aux Input")]
        Aux_In                 =  0x5,

        [Description("Emergency Alarm")]
        Fire_Alarm             =  0x6,
                                   
        [Description("External Alarm Status")]
        External_Alarm_Status  =  0x7, // on input

        [Description("Door Opener Require Card")]
        Auto_Door_Open_to_Enter   = 0x8,

        [Description("Door Prevent Unlock")]
        Door_Forbid_to_Unlock     = 0x9,

        /// <summary>
        /// An empty slot is 0xF here, not 0xFF as in IOInputUsage, and values 0xA to 0xE have no
        /// name.
        /// </summary>
        [Description("Does Not Exist")]
        Not_exist = 0xF, // No IO device configured there
    }    
}
