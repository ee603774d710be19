/*
 * Declares the contract for a backup section header: content type, options, content length and a
 * validity check with its message.
 */
namespace ProtectorNet.Backup
{
    public interface IBackupSectionHeader
    {
        BackupContentType ContentType { get; }
        BackupSectionOptions Options { get; set; }
        int ContentLength { get; set; }
        bool IsValid { get; }
        string ValidationMessage { get; }
    }
}
