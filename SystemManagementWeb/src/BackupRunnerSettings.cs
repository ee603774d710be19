using System;

namespace SystemManagementWeb
{
    /// <summary>
    /// What BackupRunner.exe is given in its settings file (Backup.settings or &lt;tenant id&gt;.settings):
    /// the schedule, the account the task runs as, and where the backup files go, named
    /// OutputFileName followed by the runner's own suffix.
    /// </summary>
    public class BackupRunnerSettings
    {
        public Guid? TenantId { get; set; }

        public string OutputFolder { get; set; }

        public string OutputFileName { get; set; }

        public BackupIntervalMode BackupInterval { get; set; }

        public DateTime? SelectedTime { get; set; }

        public DayOfWeek? WeeklyDayOfWeek { get; set; }

        public int MonthlyDayOfMonth { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
