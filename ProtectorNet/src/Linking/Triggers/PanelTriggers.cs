/*
 * Panel states as single-bit int values, declared without Flags.
 */
namespace ProtectorNet.Linking.Triggers
{
    public enum PanelTriggers : int
    {
        Connected = 0x01,
        Disconnected = 0x02,
        TamperSensor = 0x04,
        EmergencyAlarm = 0x08
    }

}
