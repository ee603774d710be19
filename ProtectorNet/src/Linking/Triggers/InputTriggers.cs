/*
 * Byte flags for input states: activated, deactivated, shorted and disconnected.
 */
using System;

namespace ProtectorNet.Linking.Triggers
{
    [Flags]
    public enum InputTriggers : byte
    {
        Undefined = 0x00,
        Activated = 0x01,
        Deactivated = 0x02,
        Shorted=0x04,
        Disconnected=0x08
    }
}
