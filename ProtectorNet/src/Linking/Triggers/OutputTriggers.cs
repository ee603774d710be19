/*
 * Byte flags for output states, with On and Off besides Undefined.
 */
using System;

namespace ProtectorNet.Linking.Triggers
{
    [Flags]
    public enum OutputTriggers : byte
    {
        Undefined = 0x00,
        On = 0x01,
        Off = 0x02,
    }
}
