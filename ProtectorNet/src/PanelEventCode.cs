/*
 * Byte codes for panel session events: 0 null, 1 login, 2 logout.
 */
namespace ProtectorNet {
    public enum PanelEventCode : byte {
        Null            =      0,
        Login           =      1,
        Logout          =      2
    }    
}
