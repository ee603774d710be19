/*
 * Numbers notification kinds from Alarm at 0 to Debug at 7.
 */
namespace ProtectorNet {
    public enum NotificationLevel : int {
        Alarm = 0,
        SystemStatus = 1,
        Error = 2,
        Warning = 3,
        Access = 4,
        Info = 5,
        Status = 6,
        Debug = 7,
    }    
}
