/*
 * Manages one Windows Task Scheduler task that runs BackupRunner.exe with a settings file. There
 * is either one shared task or one per tenant. The constructor fixes the task name. SetTask
 * rebuilds the triggers and the action on a found or new definition, registers it, then reads it
 * back through GetTaskDefinition, which maps the triggers back into BackupRunnerSettings. Each
 * method opens its own TaskService and looks the task up by name, so only the name and tenant are
 * kept between calls. BackupSettings is a GET request type with an optional tenant id.
 */
using System;
using System.Linq;
using System.Web;
using Microsoft.Win32.TaskScheduler;
using ProtectorNet;
using ServiceStack;
using ServiceStack.ServiceHost;

namespace SystemManagementWeb
{
    public class BackupTaskManager : IDisposable
    {
        /// <summary>
        /// Set only when a tenant is given, and then used to pick the per-tenant settings file name
        /// in SetupBackupAction.
        /// </summary>
        MultiTenantConfigurationItem Tenant;
        /// <summary>
        /// Every lookup, run and delete uses this name, so two managers with the same tenant act on
        /// the same scheduled task.
        /// </summary>
        internal string TaskName = "VAX Automated Backup Task";

        public BackupTaskManager()
        {
            
        }

        /// <summary>
        /// A null tenant keeps the default name and the shared settings file, the same as the
        /// parameterless constructor.
        /// </summary>
        public BackupTaskManager(MultiTenantConfigurationItem tenant)
        {
            if (tenant != null)
            {
                TaskName = string.Format("VAX Tenant Backup {0}", tenant.Id.ToString());
                Tenant = tenant;
            }
        }

        public bool IsTaskDefined()
        {
            using (TaskService ts = new TaskService())
            {
                Task t = ts.FindTask(TaskName, true);
                if (t == null)
                {
                    return false;
                }

                return true;
            }
        }

        public BackupRunnerSettings SetTask(BackupRunnerSettings backupTask)
        {
            using (TaskService ts = new TaskService())
            {
                // Load the existing definition
                Task t = ts.FindTask(TaskName, true);
                // An existing definition is reused, so its other settings stay while its triggers
                // and actions are replaced below.
                TaskDefinition td = t != null ? t.Definition : ts.NewTask();
           
                // Settings we need to meet
                td.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
                // Both battery flags are off so scheduled backups start and keep running on
                // battery power.
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.DisallowStartIfOnBatteries = false;

                // Clear all existing triggers and actions
                if(td.Triggers.Count > 0)
                {
                    // Clearing first means the registered task ends with at most one trigger and
                    // exactly one action.
                    td.Triggers.Clear();
                }

                if(td.Actions.Count > 0)
                {
                    td.Actions.Clear();
                }

                // With interval Disabled the task keeps its action but gets no trigger, so it only
                // runs when started by hand through RunTask.
                if (backupTask.BackupInterval != BackupIntervalMode.Disabled)
                {
                    // SetupBackupTrigger can still add nothing, for example Weekly with no day or
                    // any mode with no SelectedTime, which gives the same manual-only task.
                    SetupBackupTrigger(backupTask, td);
                }

                // Finally figure out what the action should be
                SetupBackupAction(backupTask, td);

                // Save the task configuration we've built
                string username = "SYSTEM";
                // The task runs as the SYSTEM service account unless both a username and a
                // password are supplied; only then is it registered with password logon.
                string password = null;
                TaskLogonType userLogon = TaskLogonType.ServiceAccount;
                if(!string.IsNullOrEmpty(backupTask.Username) &&
                    !string.IsNullOrEmpty(backupTask.Password))
                {
                    username = backupTask.Username;
                    password = backupTask.Password;
                    userLogon = TaskLogonType.Password;
                }

                ts.RootFolder.RegisterTaskDefinition(TaskName, td, TaskCreation.CreateOrUpdate, username, password, userLogon);
                // Returns what the scheduler now holds, not the input, so fields that are not read
                // back, such as the credentials, come back unset.
                return GetTaskDefinition();
            }
        }

        void SetupBackupAction(BackupRunnerSettings backupTask, TaskDefinition taskDef)
        {
            // The executable and the settings file are expected next to the entry assembly. For
            // example, C:\App\Web.exe gives C:\App\BackupRunner.exe and C:\App\Backup.settings.
            string basePath = System.Reflection.Assembly.GetEntryAssembly().Location;
            basePath = basePath.Substring(0, basePath.LastIndexOf("\\"));
            string exePath = System.IO.Path.Combine(basePath, "BackupRunner.exe");

            string configFilename = "Backup.settings";
            if (Tenant != null)
            {
                configFilename = string.Format("{0}.settings", Tenant.Id.ToString());
            }
            string configPath = System.IO.Path.Combine(basePath, configFilename);
            // The settings path is wrapped in quotes so that a directory containing spaces still
            // reaches BackupRunner as a single argument.
            ExecAction a = new ExecAction
            {
                Path = exePath,
                Arguments = string.Format("\"{0}\"", configPath)
            };
            taskDef.Actions.Add(a);
        }

        void SetupBackupTrigger(BackupRunnerSettings backupTask, TaskDefinition taskDef)
        {
            Trigger trig = null;

            if(backupTask.BackupInterval == BackupIntervalMode.Daily)
            {
                trig = new DailyTrigger(1);
            }
            else if(backupTask.BackupInterval == BackupIntervalMode.Weekly)
            {
                if (backupTask.WeeklyDayOfWeek.HasValue)
                {
                    // Weekly with a step of 1 runs every week. With no day chosen, no trigger is
                    // created.
                    trig = new WeeklyTrigger(DOWEnumToDOTWEnum(backupTask.WeeklyDayOfWeek.Value), 1);
                }
            }
            else if(backupTask.BackupInterval == BackupIntervalMode.Monthly)
            {
                // Runs on the chosen day number in all twelve months.
                trig = new MonthlyTrigger(backupTask.MonthlyDayOfMonth, MonthsOfTheYear.AllMonths);
            }

            if(trig != null)
            {
                // The start boundary gives both the first run date and the time of day; without it
                // the built trigger is dropped.
                if(backupTask.SelectedTime.HasValue)
                {
                    trig.StartBoundary = backupTask.SelectedTime.Value;
                    taskDef.Triggers.Add(trig);
                }
            }
        }

        public void RunTask()
        {
            using(TaskService ts = new TaskService())
            {
                Task t = ts.FindTask(TaskName, true);
                if(t == null)
                {
                    throw new InvalidOperationException("TASK not found");
                }

                // Refuses a second start rather than relying on the IgnoreNew policy set in
                // SetTask.
                if(t.State == TaskState.Running)
                {
                    throw new InvalidOperationException("Task already running");
                }

                t.Run();
            }
        }

        public bool IsTaskRunning()
        {
            using (TaskService ts = new TaskService())
            {
                Task t = ts.FindTask(TaskName, true);
                if (t == null)
                {
                    return false;
                }

                return t.State == TaskState.Running;
            }
        }

        public BackupRunnerSettings GetTaskDefinition()
        {
            using (TaskService ts = new TaskService())
            {
                Task t = ts.FindTask(TaskName, true);
                if (t == null)
                {
                    return null;
                }

                BackupRunnerSettings result = new BackupRunnerSettings();
                foreach (Trigger trig in t.Definition.Triggers)
                {
                    // If there were several triggers the last one would win; SetTask never leaves
                    // more than one.
                    result.SelectedTime = trig.StartBoundary;
                    if(trig.GetType() == typeof(DailyTrigger))
                    {
                        result.BackupInterval = BackupIntervalMode.Daily;
                    }
                    else if(trig.GetType() == typeof(WeeklyTrigger))
                    {
                        result.BackupInterval = BackupIntervalMode.Weekly;
                        WeeklyTrigger wt = trig as WeeklyTrigger;
                        // Converted by member name, which matches a DayOfWeek only when exactly
                        // one day is set, as SetupBackupTrigger sets it.
                        result.WeeklyDayOfWeek = DOTWEnumToDOWEnum(wt.DaysOfWeek);
                    }
                    else if(trig.GetType() == typeof(MonthlyTrigger))
                    {
                        result.BackupInterval = BackupIntervalMode.Monthly;
                        MonthlyTrigger mt = trig as MonthlyTrigger;
                        result.MonthlyDayOfMonth = mt.DaysOfMonth.First();
                    }
                }

                // A task with no triggers, such as one saved as Disabled, returns with
                // BackupInterval left at its default.
                return result;
            }
        }

        public void RemoveTask()
        {
            // Returns without error when there is nothing to delete.
            if(!IsTaskDefined())
            {
                return;
            }

            using (TaskService ts = new TaskService())
            {
                ts.RootFolder.DeleteTask(this.TaskName, true);
            }
        }

        /// <summary>
        /// Maps by member name because the numeric values differ: DaysOfTheWeek is a flags type,
        /// while DayOfWeek counts from zero.
        /// </summary>
        DaysOfTheWeek DOWEnumToDOTWEnum(DayOfWeek dow)
        {
            string dayAsString = dow.ToString();
            return (DaysOfTheWeek)Enum.Parse(typeof(DaysOfTheWeek), dayAsString);
        }

        DayOfWeek DOTWEnumToDOWEnum(DaysOfTheWeek dow)
        {
            string dayAsString = dow.ToString();
            return (DayOfWeek)Enum.Parse(typeof(DayOfWeek), dayAsString);
        }

        /// <summary>
        /// Nothing is held between calls, since each method disposes its own TaskService.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The second route fills TenantId from the path; the first leaves it null.
    /// </summary>
    [Route("/api/BackupSettings", "GET")]
    [Route("/api/BackupSettings/{TenantId}", "GET")]
    public class BackupSettings
    {
        public Guid? TenantId { get; set; }
    }
}
