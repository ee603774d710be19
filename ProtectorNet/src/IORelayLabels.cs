/*
 * Names relay positions 0 to 2 with display text, and position 0 is shown as lock power.
 */
using System.ComponentModel;

namespace ProtectorNet
{
    public enum IORelayLabels : int
    {
        [Description("Lock Power")]
        LockPower = 0,

        [Description("Output 2")]
        Relay2 = 1,

        [Description("Output 3")]
        Relay3 = 2
    }    
}
