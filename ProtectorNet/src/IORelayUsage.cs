using System.ComponentModel;

namespace ProtectorNet {
    /// <summary>
    /// Newer output usage codes; absence is 0xFF and the stored-only unset marker is 0xFE, the same
    /// layout as IOInputUsage.
    /// </summary>
    public enum IORelayUsage : int {
        [Description("Disabled")]
        Disable                 = 0x00,

        [Description("Aux Output")]
        Aux_Out                 = 0x10,

        [Description("Elevator Floor")]
        Elevator_Floor          = 0x12,
        
        [Description("Alarm Interface")]
        Alarm_Controller_Interface = 0x20,

        [Description("Is Not Defined")]
        Not_defined          = 0xFE, // never sent on TCP but is in db fields

        [Description("Does Not Exist")]
        Not_exist = 0xFF, // No IO device configured there
    }

}
