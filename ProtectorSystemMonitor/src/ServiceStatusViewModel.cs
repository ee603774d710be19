/*
 * Adapts one SystemServiceMonitor for WPF binding. DisplayName and StatusText are read from the
 * monitor each time they are asked for. StartCommand and StopCommand hand their work to the
 * monitor. The monitor's status and monitoring events are passed on as a StatusText change, posted
 * to the dispatcher that was current when the view model was created, so it must be built on the
 * UI thread.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Windows.Input;
using System.Windows.Threading;
using ProtectorSystemMonitor.Resources;

namespace ProtectorSystemMonitor
{
    /// <summary>
    /// What a status control shows of one SystemServiceMonitor: its name, its state as text, and
    /// the commands that start and stop the service.
    /// </summary>
    public class ServiceStatusViewModel : INotifyPropertyChanged
    {
        private readonly SystemServiceMonitor monitor;
        private readonly Dispatcher dispatcher;

        public event PropertyChangedEventHandler PropertyChanged;

        public ServiceStatusViewModel(SystemServiceMonitor monitor)
        {
            this.monitor = monitor;
            // Created on the UI thread; the monitor's events arrive on thread-pool threads.
            dispatcher = Dispatcher.CurrentDispatcher;

            StartCommand = new ServiceCommand(() => monitor.StartService());
            StopCommand = new ServiceCommand(() => monitor.StopService());

            // All three events lead to the same notification, and only StatusText is ever
            // announced; DisplayName is never raised again.
            monitor.StatusChanged += (sender, e) => RaiseStatusChanged();
            monitor.MonitoringStarted += (sender, e) => RaiseStatusChanged();
            monitor.MonitoringStopped += (sender, e) => RaiseStatusChanged();
        }

        public string DisplayName
        {
            get { return monitor.DisplayName; }
        }

        public string StatusText
        {
            get
            {
                // Status is nullable; null means the monitor has no state to report, and it is
                // shown as Unknown rather than falling into the pending case.
                switch (monitor.Status)
                {
                    case null:
                        return SysMonitor.Unknown;
                    case ServiceControllerStatus.Running:
                        return SysMonitor.Running;
                    case ServiceControllerStatus.Stopped:
                        return SysMonitor.Stopped;
                    case ServiceControllerStatus.Paused:
                        return SysMonitor.Paused;
                    default:
                        // StartPending, StopPending, ContinuePending and PausePending
                        return SysMonitor.Pending;
                }
            }
        }

        public ICommand StartCommand { get; private set; }

        public ICommand StopCommand { get; private set; }

        private void RaiseStatusChanged()
        {
            // BeginInvoke queues the notification without waiting, so the monitor's thread is not
            // blocked by the UI. The PropertyChanged check runs when the queued action runs, so it
            // sees the subscribers present at that moment.
            dispatcher.BeginInvoke(new Action(() =>
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("StatusText"));
            }));
        }

        /// <summary>
        /// The command can always run, and its CanExecuteChanged accessors throw subscriptions
        /// away, so bound buttons are never disabled. Execute runs the action on the caller's
        /// thread, which is the UI thread for a bound button.
        /// </summary>
        private class ServiceCommand : ICommand
        {
            private readonly Action execute;

            public ServiceCommand(Action execute)
            {
                this.execute = execute;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                execute();
            }
        }
    }
}
