/*
 * Tracks a single in-progress panel firmware update, keyed by MAC address, in a static slot shared
 * by every instance and guarded by one lock. TryUpdatePanel claims the slot, arms a three-minute
 * timeout and sends the update command. The slot is released when the same panel logs in again or
 * the timeout fires.
 */
using System;
using System.Threading;

namespace ProtectorNet.CommServer
{
    public class LocalPanelFirwmareUpdateManager : IPanelFirmwareUpdateManager
    {
        private static readonly object _lockObject = new object();

        private class PanelUpdateContext
        {
            /// <summary>
            /// 3 * 60 * 1000 = 180000 ms, used as both due time and period.
            /// </summary>
            private const int TimeBeforeTimeout = 3 * 60 * 1000;
            private static readonly object _lockObject = new object();
            private bool timerRunning = false;
            private Timer timeoutTimer;

            public string MacAddress { get; set; }

            internal event EventHandler<EventArgs> OnTimeout;

            internal PanelUpdateContext(string macAddress)
            {
                if (string.IsNullOrEmpty(macAddress))
                {
                    throw new ArgumentNullException("MacAddress Cannot be Null");
                }
                MacAddress = macAddress;
                // Created disarmed (Infinite due time and period), so nothing fires until Start;
                // copying the event to a local first prevents a null call if it is unsubscribed
                // mid-check.
                timeoutTimer = new Timer((obj) =>
                {
                    var handler = OnTimeout;
                    if(handler != null)
                    {
                        handler(this, new EventArgs());
                    }
                }, this, Timeout.Infinite, Timeout.Infinite);
            }

            public void Start()
            {
                lock(_lockObject)
                {
                    // Only the first Start arms the timer, so repeated calls keep the original due
                    // time.
                    if(!timerRunning)
                    {
                        timeoutTimer.Change(TimeBeforeTimeout, TimeBeforeTimeout);
                        timerRunning = true;
                    }
                }
                
            }

            public void Cancel()
            {
                lock(_lockObject)
                {
                    if(timerRunning)
                    {
                        // Disarms the timer without disposing it.
                        timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
                
            }
        }

        private static PanelUpdateContext panelContext = null;


       
        public void PanelLoggedIn(IPanelSession panel)
        {
            lock(_lockObject)
            {
                // Case-insensitive, so "AA:BB" and "aa:bb" count as the same panel.
                if (panelContext != null && string.Equals(panelContext.MacAddress, panel.MacAddress, StringComparison.CurrentCultureIgnoreCase))
                {
                    CancelContext();
                }
            }
        }

        public string GetCurrentlyUpdatingMac()
        {
            lock(_lockObject)
            {
                if (panelContext == null)
                {
                    return null;
                }
                return panelContext.MacAddress;
            }
        }

        public bool TryUpdatePanel(IPanelSession panel)
        {
            lock (_lockObject)
            {

                // Another panel holds the slot, so reject; the same MAC instead restarts with a
                // fresh timer.
                if (panelContext != null && !string.Equals(panelContext.MacAddress, panel.MacAddress, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
                // Monitor locks are reentrant, so CancelContext taking the same lock here does not
                // deadlock.
                CancelContext();
                panelContext = new PanelUpdateContext(panel.MacAddress);
                panelContext.OnTimeout += OnPanelUpdateTimedOut;
                panelContext.Start();
            }
            // Sent outside the lock; the slot is already claimed.
            panel.Send(new UpdateFirmwareCommand(panel.PanelId));
            return true;
        }

        private void OnPanelUpdateTimedOut(object sender, EventArgs e)
        {
            CancelContext();
        }

        private void CancelContext()
        {
           
            lock(_lockObject)
            {
                if (panelContext != null)
                {
                    panelContext.Cancel();
                    // Unsubscribing stops a late tick from this discarded context clearing a newer
                    // one.
                    panelContext.OnTimeout -= OnPanelUpdateTimedOut;
                    panelContext = null;
                }
            }
        }
    }
}
