/*
 * Whether an input is monitored, each mode carrying display text and a color attribute.
 */
using System.ComponentModel;

namespace ProtectorNet
{
    public enum InputTimeZoneMode : int
    {
        [Description("Not Monitored")]
        [MappedToColor("#ab0000")]
        NotAllowed = 0x00,

        [Description("Monitored")]
        [MappedToColor("#0e7b00")]
        Allowed = 0x01,
    }    
}
