/*
 * Four relay override modes numbered 0 to 3: Off, On, Cancel, Toggle.
 */
namespace ProtectorNet.CommServer {
    public enum NewRelayOverrideModes
    {
        Off = 0,
        On = 1,
        Cancel = 2,
        Toggle = 3,
    }
}
