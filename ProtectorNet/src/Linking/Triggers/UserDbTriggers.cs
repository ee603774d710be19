/*
 * User database changes as single-bit int values, declared without Flags.
 */
namespace ProtectorNet.Linking.Triggers
{
    public enum UserDbTriggers : int
    {
        Added = 0x01,
        Updated = 0x02,
        Deleted = 0x04
    }
}
