namespace ProtectorNet.Backup
{
    /// <summary>
    /// What one section of a backup file holds: the parts that IBackupSettings backs up and
    /// IRestoreSettings restores.
    /// </summary>
    public enum BackupContentType
    {
        Database,
        MapPictures,
        UserProfilePictures,
        CommunicationServerConfiguration
    }
}
