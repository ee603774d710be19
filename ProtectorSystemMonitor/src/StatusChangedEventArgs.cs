using System;
using System.ServiceProcess;

namespace ProtectorSystemMonitor
{
    /// <summary>
    /// Carries the service state found by the latest check; null when the check failed.
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    {
        public ServiceControllerStatus? NewStatus { get; protected set; }

        public StatusChangedEventArgs(ServiceControllerStatus? newStatus)
        {
            NewStatus = newStatus;
        }
    }
}
