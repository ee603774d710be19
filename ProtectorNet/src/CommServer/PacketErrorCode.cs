

namespace ProtectorNet.CommServer
{
    // Kind of errors ocurring at server type or embedded type prior login over ethernet port.
    public enum PacketErrorCode : byte
    {
        /// <summary>
        /// Sent as a byte on the wire, so renumbering breaks panel communication.
        /// </summary>
        Null_Error = 0,
        WrongHeader_Error = 1,
        PacketTooBig_Error = 2,
        UnknowPacketType_Error = 3,
        LoginFirst_Error = 4,
        SameIDExist_Error = 5,
        /// <summary>
        /// None is 6, not 0; zero is Null_Error.
        /// </summary>
        None = 6
    }
}
