using System;
using System.IO;
using System.Linq;
using ProtectorNet;
using ServiceStack.ServiceInterface;

namespace SystemManagementWeb
{
    /// <summary>
    /// Backup settings and runs of the single instance or, given a TenantId, of that tenant: the
    /// settings live in the files of BackupSettingsManager, the runs in the scheduled task of
    /// BackupTaskManager.
    /// </summary>
    [Authenticate]
    public class BackupService : Service
    {
        private IMultiTenantConfigurationManager manager;
        private BackupSettingsManager backupSettingsManager;

        public IMultiTenantConfigurationManager TenantConfigManager
        {
            get { return manager ?? (manager = new MultiTenantConfigurationManager()); }
        }

        public BackupSettingsManager BackupSettingsManager
        {
            get { return backupSettingsManager ?? (backupSettingsManager = new BackupSettingsManager()); }
        }

        /// <summary>
        /// Null for the single instance; throws for an unknown tenant.
        /// </summary>
        private MultiTenantConfigurationItem GetTenant(Guid? tenantId)
        {
            if (!tenantId.HasValue || tenantId.Value == Guid.Empty)
            {
                return null;
            }

            MultiTenantConfigurationItem tenant = TenantConfigManager.LoadConfiguration().GetTenantConfig(tenantId.Value);
            if (tenant == null)
            {
                throw new ArgumentException("Unable to find tenant with given Id.");
            }
            return tenant;
        }

        /// <summary>
        /// The Task Scheduler is a Windows service: elsewhere its library fails in its type
        /// initializer and then ends the process from the finalizer thread, so it is not touched there.
        /// </summary>
        private static BackupTaskManager GetTaskManager(MultiTenantConfigurationItem tenant)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                throw new PlatformNotSupportedException("The Task Scheduler is only available on Windows.");
            }
            return new BackupTaskManager(tenant);
        }

        /// <summary>
        /// Settings not saved yet come back empty.
        /// </summary>
        public object Get(BackupSettings request)
        {
            return BackupSettingsManager.Load(request.TenantId ?? Guid.Empty) ?? new BackupRunnerSettings { TenantId = request.TenantId };
        }

        /// <summary>
        /// Saves the settings, then defines the task that runs BackupRunner.exe on them (Windows only).
        /// </summary>
        [RequiredRole("System Admin")]
        public object Post(UpdateBackupSettings request)
        {
            MultiTenantConfigurationItem tenant = GetTenant(request.TenantId);
            BackupSettingsManager.Save(request);
            using (BackupTaskManager task = GetTaskManager(tenant))
            {
                task.SetTask(request);
            }
            return new UpdateBackupSettingsResponse();
        }

        [RequiredRole("System Admin")]
        public object Post(RunBackupRequest request)
        {
            using (BackupTaskManager task = GetTaskManager(GetTenant(request.TenantId)))
            {
                task.RunTask();
            }
            return new RunBackupResponse();
        }

        /// <summary>
        /// The files in the output folder whose names start with the output file name, newest first.
        /// </summary>
        public object Get(AvailableBackupFiles request)
        {
            BackupRunnerSettings settings = BackupSettingsManager.Load(request.TenantId ?? Guid.Empty);
            if (settings == null || string.IsNullOrEmpty(settings.OutputFolder) || !Directory.Exists(settings.OutputFolder))
            {
                return new AvailableBackupFilesResponse();
            }

            return new AvailableBackupFilesResponse(new DirectoryInfo(settings.OutputFolder)
                .GetFiles((settings.OutputFileName ?? "") + "*")
                .OrderByDescending(e => e.LastWriteTime)
                .Select(e => new BackupFileDesription { Name = e.Name, Date = e.LastWriteTime.ToString(), Path = e.FullName, Size = e.Length }));
        }
    }
}
