/*
 * Byte flags for floor states; Unlocked is the only state besides Undefined.
 */
using System;

namespace ProtectorNet.Linking.Triggers
{
    [Flags]
    public enum FloorTriggers : byte
    {
        Undefined = 0x00,
        Unlocked = 0x01
    }
}
