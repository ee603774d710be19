/*
 * Declares restore settings: the source file, settable flags recording what the file holds, and
 * flags choosing which parts to restore.
 */
namespace ProtectorNet.Backup
{
    public interface IRestoreSettings
    {
        string Error { get; }
        string FileName { get; set; }
        bool HasCommunicationServerConfigurationInFile { get; set; }
        bool HasDatabaseInFile { get; set; }
        bool HasUserProfilePicturesInFile { get; set; }
        bool RestoreCommunicationServerConfiguration { get; set; }
        bool RestoreDatabase { get; set; }
        bool RestoreMapPictures { get; set; }
        bool RestoreUserProfilePictures { get; set; }
        /// <summary>
        /// Returns a string for a given column name, alongside the read-only Error string.
        /// </summary>
        string this[string columnName] { get; }
    }
}
