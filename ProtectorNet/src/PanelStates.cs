/*
 * Panel states 0 to 3: unknown, offline, online and updating firmware.
 */
namespace ProtectorNet {
    public enum PanelStates : int {
        Unknown  = 0,
        Offline  = 1,
        Online   = 2,
        UpdatingFirmware = 3
    }    
}
