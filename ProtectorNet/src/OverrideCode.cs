/*
 * Byte codes 0 to 5 for override kinds, with 0 named Null.
 */
namespace ProtectorNet {
    public enum OverrideCode : byte {
        Null     = 0x00,
        Relay    = 0x01,
        Lcd      = 0x02,
        RelayLed = 0x03,
        RelayLcd = 0x04,
        LedLcd   = 0x05,
    }    
}
