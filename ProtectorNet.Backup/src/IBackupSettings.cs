/*
 * Declares the settings for one backup run: output folder and file name, which content to include,
 * compression, encryption with a passphrase, and removal of old backups.
 */
namespace ProtectorNet.Backup
{
    public interface IBackupSettings
    {
        bool AutoGenerateOutputFileName { get; set; }
        /// <summary>
        /// Holds the interval count that goes with the removal flag on the next line; the interface
        /// does not fix its unit.
        /// </summary>
        int AutomaticallyRemoveBackupsOlderThenInterval { get; set; }
        bool AutomaticallyRemoveBackupsOlderThenXDays { get; set; }
        bool BackupDatabase { get; set; }
        bool BackupMapPictures { get; set; }
        bool BackupUserProfilePictures { get; set; }
        bool CompressBackup { get; set; }
        bool EncryptBackup { get; set; }
        string EncryptedBackupParaphrase { get; set; }
        string Error { get; }
        string OutputFileName { get; set; }
        string OutputFolder { get; set; }
        string this[string columnName] { get; }
    }
}
