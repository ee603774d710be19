using System;

namespace ProtectorNet.Linking.Triggers
{
    /// <summary>
    /// Distinct bits stored in an int. The Off states start at 0x0100 because byte-sized values
    /// would only fit eight states.
    /// </summary>
    [Flags]
    public enum DoorTriggers
    {
        Undefined=0x0000,
        Open=0x0001, //Door opened
        Closed=0x0002, //Door has been closed
        Unlocked=0x0004, //Door has been unlocked
        Locked=0x0008, //Door has been locked
        ForcedOpen=0x0010, //Door is forced open
        HeldOpen=0x0020, //Door is open for too long
        ExternalMotionOn=0x0040, //External motion sensor has been activated
        REXOn=0x0080, //REX sensror activated

        ExternalMotionOff = 0x0100, //External motion sensor has been deactivated
        REXOff = 0x0200, //REX sensror deactivated
    }
}
