/*
 * String constants naming panel models: one-door, one-door with motion, two-door, 2-, 4- and
 * 8-door multi-door, elevator and IO panels.
 */
namespace ProtectorNet
{
    public static class PanelModelNames
    {
        public const string ODMBase = "VAX-1D";
        public const string ODMMotion = "VAX-1D-REX";
        public const string TDMBase = "VAX-2D";
        public const string MDM2Door = "VAX-APERIO-2";
        public const string MDM4Door = "VAX-APERIO-4";
        public const string MDM8Door = "VAX-APERIO-8";
        public const string Elevator64 = "VAX-ELV-STR"; // Can control 64 (64X) floors
        public const string IO64 = "VAX-IO-STR";
    }
}
