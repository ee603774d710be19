/*
 * Byte error codes for slave device packets; zero is no error, the rest name length, BCC, message
 * id or device type mismatches.
 */
namespace ProtectorNet.CommServer {
    // Request to slave device
    public enum SlaveDevicePacketErrorCode : byte {
        Slave_PacketError_None                 = 0,
        Slave_PacketError_TooShort             = 1,
        Slave_PacketError_BccMismatch          = 2,
        Slave_PacketError_DataLengthMismatch   = 3,
        Slave_PacketError_MsgIdMismatch        = 4,
        Slave_PacketError_DevTypeMismatch      = 5
    }
}
