/*
 * Login outcomes as single-bit byte values, declared without Flags.
 */
namespace ProtectorNet.Linking.Triggers
{
    public enum LoginTriggers : byte
    {
        Success = 0x01,
        Failure = 0x02,
        Lockout = 0x04
    }
}
