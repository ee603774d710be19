/*
 * Polls one Windows service on a timer, reports changes in its state through events, and can start
 * or stop that service by running sc.exe elevated. Start checks that the service can be found,
 * then creates a thread-pool timer whose ticks call CheckServiceState. Stop disposes that timer,
 * and CheckServiceState calls Stop itself when the service disappears. Status and LastUpdate are
 * written on timer callbacks, so StatusChanged handlers run on thread-pool threads, not the UI
 * thread.
 */
using log4net;
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ServiceController = System.ServiceProcess.ServiceController;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ProtectorSystemMonitor
{
    public class SystemServiceMonitor : DependencyObject
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SystemServiceMonitor));

        private Timer updateTimer;

        /// <summary>
        /// Represents if the service has been successfully initialized or not
        /// </summary>
        public bool IsInitialized { get; protected set; }
        /// <summary>
        /// Holds that latest status of the system service.  If null, the last state service state check attempt was unsuccessful
        /// </summary>
        public ServiceControllerStatus? Status { get; protected set; }
        /// <summary>
        /// Holds the name of the service being monitored
        /// </summary>
        public string ServiceName { get; protected set; }

        public string DisplayName { get; protected set; }

        public DateTime? LastUpdate { get; protected set; }

        /// <summary>
        /// Milliseconds between state checks, used both as the timer's first delay and as its
        /// period.
        /// </summary>
        public int UpdateFrequency { get; protected set; }

        public event EventHandler<StatusChangedEventArgs> StatusChanged;

        public event EventHandler<EventArgs> MonitoringStarted;

        public event EventHandler<EventArgs> MonitoringStopped;

        public SystemServiceMonitor(string serviceName, string displayName, int updateFrequency = 5000)
        {
            Status = null;
            ServiceName = serviceName;
            DisplayName = displayName;
            LastUpdate = null;
            UpdateFrequency = updateFrequency;
        }

        private void RaiseStatusChanged(ServiceControllerStatus? status)
        {
            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs(status));
        }

        private void RaiseMonitoringStart()
        {
            if (MonitoringStarted != null)
                MonitoringStarted(this, EventArgs.Empty);
        }

        private void RaiseMonitoringStop()
        {
            if (MonitoringStopped != null)
                MonitoringStopped(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing if already initialized, so repeated calls never create a second timer; a
        /// failed lookup leaves IsInitialized false and raises no event.
        /// </summary>
        public void Start()
        {
            log.Info("Service Monitor Start Requested");

            if (IsInitialized)
                return;

            try
            {
                //test service
                var sc = new ServiceController(ServiceName);
                // Reading ServiceName makes the controller look the service up; an
                // InvalidOperationException from that lookup is treated below as a missing
                // service.
                Console.Write(sc.ServiceName);
                // With the default 5000, the first check runs 5 seconds after Start and then every
                // 5 seconds, each on a thread-pool thread.
                updateTimer = new Timer(UpdateTimerElapsed, this, UpdateFrequency, UpdateFrequency);
                IsInitialized = true;
                log.Info("Service Monitor Started");
                RaiseMonitoringStart();
            }
            catch (InvalidOperationException x)
            {
                log.ErrorFormat("Service {0} Does not exist", ServiceName, x);
                IsInitialized = false;
            }
        }

        /// <summary>
        /// Can be called when monitoring never started; it still logs and raises MonitoringStopped.
        /// </summary>
        public void Stop()
        {
            log.Info("Service Monitor Stop Requested");
            if (updateTimer != null)
            {
                updateTimer.Dispose();
                updateTimer = null;
            }

            IsInitialized = false;
            log.Info("Service Monitor Stopped");
            RaiseMonitoringStop();
        }

        /// <summary>
        /// Strips every double quote and wraps the rest in quotes, so the name reaches sc.exe as
        /// one argument: my"svc becomes "mysvc", and null becomes an empty quoted argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// The runas verb needs UseShellExecute and can show an elevation prompt; the task finishes
        /// when sc.exe exits, not when the service is running, and the next timer tick picks up the
        /// new state.
        /// </summary>
        public Task StartService()
        {
            return Task.Factory.StartNew(() =>
             {
                var process = new System.Diagnostics.Process();
                 process.StartInfo = new ProcessStartInfo("sc.exe", $"start {QuoteArgument(ServiceName)}");
                 process.StartInfo.Verb = "runas";
                 process.StartInfo.UseShellExecute = true;
                 process.StartInfo.CreateNoWindow = true;
                 process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                 process.Start();
                 process.WaitForExit();
             });
        }

        /// <summary>
        /// Same as StartService but with sc.exe stop; a declined elevation prompt makes
        /// Process.Start throw, which faults the returned task.
        /// </summary>
        public Task StopService()
        {
            return Task.Factory.StartNew(() =>
            {
                var process = new System.Diagnostics.Process();
                process.StartInfo = new ProcessStartInfo("sc.exe", $"stop {QuoteArgument(ServiceName)}");
                process.StartInfo.Verb = "runas";
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();
            });
        }

        private void UpdateTimerElapsed(object state)
        {
            log.Debug("Update Timer Elapsed");
            CheckServiceState();
        }

        /// <summary>
        /// Raises StatusChanged only when the read status differs from the stored one, so the first
        /// successful check always raises it because Status starts null.
        /// </summary>
        private void CheckServiceState()
        {
            log.InfoFormat("Checking State of {0} Service", ServiceName);
            try
            {
                ServiceController sc;
                try
                {
                    sc = new ServiceController(ServiceName);
                    if(Status != sc.Status)
                    {
                        Status = sc.Status;
                        RaiseStatusChanged(Status);
                    }

                    log.InfoFormat("Finished Checking Service State.  State of Service {0} is {1}", ServiceName, Status);
                }
                catch (System.InvalidOperationException x)
                {
                    // A service that can no longer be found ends monitoring, and Status keeps its
                    // last value.
                    log.ErrorFormat("Service {0} not found", ServiceName, x);
                    Stop();
                }
                catch (Exception x)
                {
                    // Any other failure sets Status to null and raises StatusChanged, even when it
                    // was already null.
                    log.ErrorFormat("Error Checking Status of Service {0}", ServiceName, x);
                    Status = null;
                    RaiseStatusChanged(Status);
                }
            }
            finally
            {
                // Stamped with local time after every check, successful or not.
                LastUpdate = DateTime.Now;
            }

        }

    }
}
