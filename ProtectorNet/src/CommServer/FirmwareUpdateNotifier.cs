/*
 * Keeps, for each tenant id, the list of panels known to run out-of-date firmware, and sends a
 * yes/no firmware status for the tenant to the realtime reporter. Connected adds or removes a
 * panel as sessions report their firmware state, and NeedsUpdate answers for a single panel. A
 * timer runs every minute and drops tracked panels whose MAC address no longer belongs to a
 * non-deleted panel in the tenant's database, then reports again. All three paths share
 * outOfDatePanels under _lockObject, so Connected and NeedsUpdate wait while the timer's database
 * query runs.
 */
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Tracks panels with out of date firmware per tenant and reports the firmware status
    /// </summary>
    public class FirmwareUpdateNotifier : IFirmwareUpdateNotifier
    {
        #region Imports

        static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(IFirmwareUpdateNotifier));

        #endregion

        #region Member Variables

        private const int StatusTimerInterval = 60000;
        private System.Threading.Timer statusTimer;
        private object _lockObject = new object();
        private Dictionary<string, List<PanelFirmwareDetails>> outOfDatePanels = new Dictionary<string, List<PanelFirmwareDetails>>();
        private IRealtimeNotificationReporter realtimeReporter = IOC.R<IRealtimeNotificationReporter>(true);


        #endregion

        #region Ctor

        public FirmwareUpdateNotifier()
        {
            // The first tick comes 60 seconds after construction and the timer repeats every 60
            // seconds after that. Each tick runs on a thread-pool thread.
            statusTimer = new System.Threading.Timer(TimerElapsed, this, StatusTimerInterval, StatusTimerInterval);
        }

        #endregion

        private void TimerElapsed(object state)
        {
            lock(_lockObject)
            {
                foreach(var tenantID in outOfDatePanels.Keys)
                {
                    // Tenants with no tracked panels are skipped, which also ensures that aPanel
                    // below is never null.
                    if (outOfDatePanels[tenantID] == null || outOfDatePanels[tenantID].Count == 0)
                        continue;

                    var aPanel = outOfDatePanels[tenantID].FirstOrDefault();
                    try
                    {
                    // The first tracked panel serves as the tenant configuration when opening the
                    // tenant's database.
                    using (var db = new MainDatabaseContext(aPanel, -1))
                    {
                        var hardwarePanelMacs = db.Panels.Where(p => p.DeletedOn == null)
                            .Select(p => p.PanelMacAddress.ToLower()).ToList();

                        // Iterates over a copy so that entries can be removed from the live list.
                        // MAC addresses are compared in lower case.
                        foreach( var panelAddress in outOfDatePanels[tenantID].ToList() )
                        {
                            if( !hardwarePanelMacs.Contains(panelAddress.MacAddress.ToLower()) )
                            {
                                outOfDatePanels[tenantID].Remove(panelAddress);
                            }
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Failed to refresh firmware status for tenant " + tenantID, ex);
                        // When the database step fails, the tenant's list is left unchanged and no
                        // status is reported for that tenant in this tick.
                        continue;
                    }

                    realtimeReporter.FirmwareStatus(aPanel, aPanel.CustomerId, outOfDatePanels[tenantID].Count > 0);
                }
            }
        }


        #region IFirmwareUpdateNotifier

        public void Connected(IPanelSession session, bool outOfDate)
        {
            lock(_lockObject)
            {
                // Every connecting session creates an entry for its tenant, even when its firmware
                // is up to date. The timer then skips such tenants while their list is empty.
                if(!outOfDatePanels.ContainsKey(session.TenantId) )
                {
                    outOfDatePanels[session.TenantId] = new List<PanelFirmwareDetails>();
                }
                if( outOfDate )
                {
                    // Add this panel to the dictionary of out of date panels unless it is already there!
                    if( outOfDatePanels[session.TenantId].Where(e=>e.MacAddress == session.MacAddress).Count() == 0 )
                    {
                        outOfDatePanels[session.TenantId].Add(new PanelFirmwareDetails { MacAddress = session.MacAddress, CustomerId = session.CustomerId, Tenant = session.Tenant });
                    }
                }
                else
                {
                    // MAC matching here and in the add check above is exact and case-sensitive,
                    // unlike the lower-case comparison in TimerElapsed.
                    outOfDatePanels[session.TenantId].RemoveAll(e => e.MacAddress == session.MacAddress);
                }

                realtimeReporter.FirmwareStatus(session, session.CustomerId, outOfDatePanels[session.TenantId].Count > 0);
            }
        }

        public bool NeedsUpdate(IPanelSession session)
        {
            lock(_lockObject)
            {
                if( !outOfDatePanels.ContainsKey(session.TenantId) )
                {
                    return false;
                }

                // Returns false both for an unknown tenant and for a panel not in its tenant's
                // list.
                return outOfDatePanels[session.TenantId].Where(e => e.MacAddress == session.MacAddress).Count() > 0;
            }
        }

        #endregion
    }
}
