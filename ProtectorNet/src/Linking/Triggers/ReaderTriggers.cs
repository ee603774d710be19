using System;

namespace ProtectorNet.Linking.Triggers
{
    /// <summary>
    /// Six distinct bits fit within the byte base type, so two bits remain free.
    /// </summary>
    [Flags]
    public enum ReaderTriggers : byte
    {
        AccessGranted = 0x01,
        AccessDenied = 0x02,
        FirstCardIn = 0x04, //First Card
        TripleSwipe = 0x08, //More than three swipes
        APBSoftViolation=0x10, //Anti-Pass Back Soft Violation
        APBHardViolation=0x20 //Anti-Pass Back Hard Violation
    }
}
