namespace ProtectorNet {
    /// <summary>
    /// Bit flag, so further flags should use distinct bits and be tested with a bitwise AND.
    /// </summary>
    public enum IORelayFlags : byte {
        NormallyClosed = 0x01,  // instead of NO normally open
    }
}
