namespace ProtectorNet.Data.Models
{
    /// <summary>
    /// Used to provide information to client Db.Panel models.
    /// This will be sent to the client as a byte via ControllerTypeHelper.cs
    /// </summary>
    public enum ReaderPortEnableModes : byte
    {
        /// <summary>
        /// Sent to the client as one byte, so every value must fit in 0 to 255.
        /// </summary>
        AllDisabled = 0,
        Reader1Enabled = 1,
        Reader2Enabled = 2,
        Reader3Enabled = 4,
        Reader4Enabled = 8,
        Reader5Enabled = 16,
        Reader6Enabled = 32,
        Reader7Enabled = 64,
        Reader8Enabled = 128,
        /// <summary>
        /// AllEnabled sets all eight bits.
        /// </summary>
        AllEnabled = 255
    }
}
