/*
 * Off and on output modes, each carrying display text and a color attribute.
 */
using System;
using System.ComponentModel;

namespace ProtectorNet
{    
    public enum OutputTimeZoneMode : Int32
    {
        [Description("Off")]
        [MappedToColor("#ab0000")]
        Off = 0x00,

        [Description("On")]
        [MappedToColor("#0e7b00")]
        On = 0x01,
    }
}
