/*
 * Reported input states. Only Off and On carry display text, and 0xFF marks an undefined state.
 */
using System.ComponentModel;

namespace ProtectorNet
{
    public enum InputStatus : byte
    {
        [Description("Off")]
        Off = 0x00,
        [Description("On")]
        On = 0x01,
        Short = 0x02,
        NotConnected = 0x03,
        NotDefined = 0xFF,
    }
}
