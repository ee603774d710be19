/*
 * Byte-backed server login method: internal accounts or Active Directory.
 */
namespace ProtectorNet.Common
{
    public enum ServerAuthenticationMethod : byte
    {
        InternalAuthentication,
        ActiveDirectory
    }
}
