/*
 * Where an object came from: local, an LDAP directory, or other at 0xFF.
 */
namespace ProtectorNet {
    public enum ObjectSource : int 
    {
        Local = 0x00,

        LDAP = 0x01,

        Other = 0xFF,
    }    
}
