/*
 * Panel run mode: regular operation as 0, debug as 1.
 */
namespace ProtectorNet {
    public enum PanelRunMode : int {
        Regular = 0x00,
        Debug   = 0x01,
    }    
}
