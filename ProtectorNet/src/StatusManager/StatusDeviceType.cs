/*
 * Device kinds as bit flags: IO is 3 (Inputs|Relays), System is 15 (all four kinds), and Panel and
 * Panels are both 255, with all eight low bits set.
 */
namespace ProtectorNet.StatusManager
{
    public enum StatusDeviceType
    {
        None = 0,
        Inputs = 1,
        Relays = 2,
        IO = 1 + 2,
        Doors = 4,
        Elevators = 8,
        System = 1 + 2 + 4 + 8,
        Panel = 255,
        Panels = 255,
    }
}
