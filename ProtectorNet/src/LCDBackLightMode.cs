/*
 * LCD backlight setting: 0 automatic, 1 always on, 2 always off, each with display text.
 */
using System.ComponentModel;

namespace ProtectorNet {
    public enum LcdBackLightMode : int {
        [Description("Automatic")]
        Automatic  = 0x00,

        [Description("Always On")]
        AlwaysOn   = 0x01,

        [Description("Always Off")]
        AlwaysOff  = 0x02
    }
}
