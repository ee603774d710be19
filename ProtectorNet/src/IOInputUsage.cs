using System.ComponentModel;

namespace ProtectorNet {
    /// <summary>
    /// Values are the codes exchanged with the panel and stored in the database, so an existing
    /// number must never be renumbered or reused for a different meaning.
    /// </summary>
    public enum IOInputUsage : int {
        [Description("Disabled")]
        [ProtectorNet.Common.Data.LabeledOnPanelAs("N/A")]        
        Disable      = 0x0,
        [Description("Door Contact")]
        [ProtectorNet.Common.Data.LabeledOnPanelAs("Door Contact")]
        Door_Contact = 0x02,
        [Description("Aux Input")]
        Aux_In       = 0x10,
        [Description("Elevator Button")]
        Elevator_Button = 0x11,
        [Description("Emergency Alarm")]
        Emergency_Alarm = 0x20,
        [Description("External Alarm Status")]
        External_Alarm_Status = 0x21, // on input

        /// <summary>
        /// Stored-only marker that is kept apart from the real usage codes so a database row can
        /// tell "unset" from "disabled".
        /// </summary>
        [Description("Is Not Defined")]
        Not_defined  = 0xFE, // never sent on TCP but is in db fields

        /// <summary>
        /// 0xFF marks a slot with no IO device, which is different from a present input that is
        /// disabled (0x0).
        /// </summary>
        [Description("Does Not Exist")]
        Not_exist    = 0xFF, // No IO device configured there
    }
}
