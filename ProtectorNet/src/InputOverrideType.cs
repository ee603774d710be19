/*
 * Byte values for whether an input may be overridden: 0 not allowed, 1 allowed, 2 resume.
 */
using System.ComponentModel;

namespace ProtectorNet {
    public enum InputOverrideType : byte
    {
        [Description("Not Allowed")]
        NotAllowed = 0x00,

        [Description("Allowed")]
        Allowed = 0x01,

        [Description("Resume")]
        Resume = 0x02
    }
}
