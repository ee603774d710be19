/*
 * Request and response DTOs for the backup endpoints, plus a manager that keeps backup settings as
 * JSON files in the program's folder. The shared settings live in Backup.settings, and each
 * tenant's settings live in a file named after its Guid. Load returns null when the chosen file
 * does not exist. Migrate turns the shared settings into one tenant's settings by loading, saving
 * under the tenant and then deleting the shared file, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceHost;


namespace SystemManagementWeb
{
    /// <summary>
    /// The settings to save, for the shared file or (TenantId) a tenant's file.
    /// </summary>
    [Route("/api/BackupSettings", "POST")]
    [Route("/api/BackupSettings/{TenantId}", "POST")]
    public class UpdateBackupSettings : BackupRunnerSettings
    {
    }

    public class UpdateBackupSettingsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/api/BackupSettings/DoBackup", "POST")]
    [Route("/api/BackupSettings/DoBackup/{TenantId}", "POST")]
    public class RunBackupRequest
    {
        /// <summary>
        /// Filled from the {TenantId} segment when the second route matches, and null on the first
        /// route.
        /// </summary>
        public Guid? TenantId { get; set; }
    }

    public class RunBackupResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }


    public class BackupFileDesription
    {
        public string Name { get; set; }
        public string Date { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
    }


    [Route("/api/AvailableBackupFiles", "GET")]
    [Route("/api/AvailableBackupFiles/{TenantId}", "GET")]
    public class AvailableBackupFiles
    {
        public Guid? TenantId { get; set; }
    }


    public class AvailableBackupFilesResponse
    {
        /// <summary>
        /// Copies the sequence into a new array, so the response holds a fixed snapshot. A null
        /// sequence throws.
        /// </summary>
        public AvailableBackupFilesResponse(IEnumerable<BackupFileDesription> files)
        {
            Files = files.ToArray();
        }

        /// <summary>
        /// Leaves Files as an empty array rather than null when the response is built without a
        /// sequence.
        /// </summary>
        public AvailableBackupFilesResponse()
        {
            Files = new BackupFileDesription[] { };
        }

        public BackupFileDesription[] Files { get; set; }
    }


    [Route("/api/RestoreDBFromLocalFile", "POST")]
    [Route("/api/RestoreDBFromLocalFile/{TenantId}", "POST")]
    public class RestoreDBFromLocalFile
    {
        public Guid? TenantId { get; set; }
        public string FileName { get; set; }
        public string Password { get; set; }
    }


    public class RestoreDBFromLocalFileResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }


    [Route("/api/RestoreDBFromRemoteFile", "POST")]
    [Route("/api/RestoreDBFromRemoteFile/{TenantId}", "POST")]
    public class RestoreDBFromRemoteFile
    {
        public Guid? TenantId { get; set; }
        public string Password { get; set; }
    }


    public class RestoreDBFromRemoteFileResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }


    public class BackupSettingsManager
    {
        /// <summary>
        /// Resolves the name against the program's base directory, so a relative name never depends
        /// on the current working directory. FileShare.Read lets other readers open the file while
        /// it is parsed.
        /// </summary>
        public BackupRunnerSettings Load(string file = "Backup.settings")
        {
            string filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

            if (!System.IO.File.Exists(filePath))
            {
                return null;
            }

            using (var fsRead = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                using (var streamRead = new System.IO.StreamReader(fsRead))
                {
                    using (var jsonRead = new Newtonsoft.Json.JsonTextReader(streamRead))
                    {
                        var serializer = new Newtonsoft.Json.JsonSerializer();
                        return serializer.Deserialize<BackupRunnerSettings>(jsonRead);

                    }
                }
            }
        }

        /// <summary>
        /// Guid.Empty selects the shared Backup.settings. Any other tenant reads the Guid in its
        /// default hyphenated form followed by ".settings".
        /// </summary>
        public BackupRunnerSettings Load(Guid tenant)
        {
            if (tenant == Guid.Empty)
            {
                return Load();
            }

            return Load(String.Format("{0}.settings", tenant));
        }


        /// <summary>
        /// Picks Backup.settings when TenantId is null and the tenant's "&lt;guid&gt;.settings"
        /// otherwise. FileMode.Create replaces earlier content, and FileShare.None keeps other
        /// handles out during the write. It returns true whenever no exception is thrown.
        /// </summary>
        public bool Save(BackupRunnerSettings settings)
        {
            var fileName = "Backup.settings";

            if (settings.TenantId.HasValue)
            {
                fileName = String.Format("{0}.settings", settings.TenantId.Value.ToString());
            }

            using (var fsWrite = new System.IO.FileStream(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName), System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
            {
                using (var streamWrite = new System.IO.StreamWriter(fsWrite))
                {
                    using (var jsonWrite = new Newtonsoft.Json.JsonTextWriter(streamWrite))
                    {
                        var serializer = new Newtonsoft.Json.JsonSerializer();
                        serializer.Serialize(jsonWrite, settings);

                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Does nothing when there is no shared settings file. Otherwise the shared settings are
        /// re-saved under the tenant's Id with a prefix built from the tenant name.
        /// </summary>
        public void Migrate(ProtectorNet.MultiTenantConfigurationItem tenant)
        {
            var settings = Load();
            if (settings == null)
            {
                return;
            }

            settings.TenantId = tenant.Id;
            // The same prefix as EnableMultiTenant gives, e.g. "North Site" gives "northsite_".
            settings.OutputFileName = TenantService.Sanitize(tenant.Name) + "_";
            Save(settings);
            // Runs only after Save has returned, so a failed write leaves the shared settings in
            // place.
            System.IO.File.Delete(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backup.settings"));
        }
    }
}
