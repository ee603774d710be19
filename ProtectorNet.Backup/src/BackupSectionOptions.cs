using System;

namespace ProtectorNet.Backup
{
    /// <summary>
    /// How a section's content is stored, after IBackupSettings.CompressBackup and EncryptBackup.
    /// </summary>
    [Flags]
    public enum BackupSectionOptions
    {
        None = 0,
        Compressed = 1,
        Encrypted = 2
    }
}
