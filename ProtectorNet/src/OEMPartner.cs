/*
 * Identifies a partner by byte, with 255 meaning unspecified.
 */
namespace ProtectorNet
{
    public enum OEMPartner : byte
    {
        CyvonixControls = 0,
        Valnebex = 1,
        Unspecified = 255,
    }
}
