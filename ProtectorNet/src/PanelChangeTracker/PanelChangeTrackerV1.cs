/*
 * Tracks in memory, per tenant and per partition, whether panel data has changed since the last
 * clear, mirrors that flag into the partition's PendingChanges column, and pushes it to SignalR
 * clients. MarkAsChanged lazily creates a ChangeState and wires its timer events to handlers here,
 * and ClearChanges resets it, writes false and notifies. For partitions with auto update enabled,
 * ChangeState counts down in 30-second ticks, each tick reporting the seconds left, and when the
 * limit is reached the handler regenerates byte tables for the partition's non-deleted panels. The
 * dictionary is guarded by _lockObj, but the timer callbacks run on thread-pool threads without
 * taking that lock.
 */
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using ProtectorNet.ByteTable;
using ProtectorNet.Db;
using ProtectorNet.RealTime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.PanelChangeTracker
{
    public class PanelChangeTrackerV1 : IPanelChangeTracker
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PanelChangeTrackerV1));
        private object _lockObj = new object();
        /// <summary>
        /// Keyed by tenant id string, then by partition id; entries are created on first change and
        /// never removed.
        /// </summary>
        private Dictionary<string, Dictionary<int, ChangeState>> changes = new Dictionary<string, Dictionary<int, ChangeState>>();

        private IByteTableManager byteTableManager = IOC.R<IByteTableManager>(true);

        public void MarkAsChanged(ITenantConfig tenant, Partition partition)
        {
            lock (_lockObj)
            {
                log.DebugFormat("Received Change Notice for Tenant {0} and Partition {1}", tenant.TenantId, partition.Id);
                if (!changes.Keys.Contains(tenant.TenantId))
                    changes[tenant.TenantId] = new Dictionary<int, ChangeState>();
                if (!changes[tenant.TenantId].Keys.Contains(partition.Id))
                {
                    log.DebugFormat("Initialized new change tracker for Tenant {0} and Partition {1}", tenant.TenantId, partition.Id);
                    // Handlers are attached only here, once per partition state, so repeated
                    // changes do not subscribe twice.
                    changes[tenant.TenantId][partition.Id] = new ChangeState(partition, tenant);
                    changes[tenant.TenantId][partition.Id].TimerStarted += PanelChangeTrackerV1_TimerStarted;
                    changes[tenant.TenantId][partition.Id].TimerStopped += PanelChangeTrackerV1_TimerStopped;
                    changes[tenant.TenantId][partition.Id].TimerElapsed += PanelChangeTrackerV1_TimerElapsed;
                    changes[tenant.TenantId][partition.Id].TimerTick += PanelChangeTrackerV1_TimerTick;
                }

                // Restarts the 30-second interval and refreshes the limit from this partition's
                // AutoUpdateTimer, but keeps the elapsed position already counted. With auto
                // update on, the TimerStarted handler has already sent TimeRemaining by the time
                // the call below runs.
                changes[tenant.TenantId][partition.Id].MarkAsChanged(partition);
                // With autoSave on, PendingChanges is saved as true for the partition.
                UpdateTableData(tenant, partition.CustomerId, partition.Id, true, true);
                if (!partition.EnableAutoUpdate)
                {
                    SendNotification(tenant, partition.CustomerId, partition.Id, partition.Name, true);
                }
                else
                {
                    // AutoUpdateTimer is in minutes and the clients receive seconds, so a timer of
                    // 5 is sent as 300.
                    SendNotification(tenant, partition.CustomerId, partition.Id, partition.Name, true, partition.AutoUpdateTimer*60);
                }
            }
        }

        private void PanelChangeTrackerV1_TimerTick(object sender, EventArgs e)
        {
            var state = (sender as ChangeState);
            // Runs every 30 seconds; on the last tick the remaining time is reported as 0 (or
            // below) just before TimerElapsed fires.
            log.DebugFormat("Automatic table update timer tick for Tenant {0} and Partition {1}. Time remaining {2}", state.Tenant.TenantId, state.Partition.Id, state.TimeRemaining);
            SendNotification(state.Tenant, state.Partition.CustomerId, state.Partition.Id, state.Partition.Name, true, state.TimeRemaining);
        }

        /// <summary>
        /// async void, so an exception from the query or from table generation is caught and
        /// logged here, as no caller observes it.
        /// </summary>
        private async void PanelChangeTrackerV1_TimerElapsed(object sender, EventArgs e)
        {
            var state = (sender as ChangeState);
            log.InfoFormat("Automatic table update timer elapsed for Tenant {0} and Partition {1}", state.Tenant.TenantId, state.Partition.Id);
            try
            {
                using (MainDatabaseContext db = new MainDatabaseContext(state.Tenant))
                {
                    // Rebuilds tables for every panel in the partition that is not soft-deleted,
                    // with a version number computed from the current UTC time.
                    var panels = db.Panels
                        .Where(a => a.DeletedOn == null && a.PartitionId == state.Partition.Id)
                        .ToArray();
                    await IOC.R<IByteTableScheduler>(true).GenerateTables(state.Tenant, TableUpdateHelper.CalculateVersionNumber(DateTime.UtcNow), panels);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Automatic table update failed for Tenant {0} and Partition {1}", state.Tenant.TenantId, state.Partition.Id), ex);
            }
        }

        private void PanelChangeTrackerV1_TimerStopped(object sender, EventArgs e)
        {
            var state = (sender as ChangeState);
            log.DebugFormat("Automatic table update timer stopped for Tenant {0} and Partition {1}", state.Tenant.TenantId, state.Partition.Id);
        }

        private void PanelChangeTrackerV1_TimerStarted(object sender, EventArgs e)
        {
            var state = (sender as ChangeState);
            log.DebugFormat("Automatic table update timer started for Tenant {0} and Partition {1}. Time remaining {2}", state.Tenant.TenantId, state.Partition.Id, state.TimeRemaining);
            SendNotification(state.Tenant, state.Partition.CustomerId, state.Partition.Id, state.Partition.Name, true, state.TimeRemaining);
        }

        /// <summary>
        /// Answers from memory only, so a tenant or partition with no recorded change returns false
        /// whatever the database column holds.
        /// </summary>
        public bool ChangesPending(ITenantConfig config, int partitionId)
        {
            lock (_lockObj)
            {
                if (changes.Keys.Contains(config.TenantId) && changes[config.TenantId].Keys.Contains(partitionId))
                {
                    return changes[config.TenantId][partitionId].ChangesPending;
                }
                return false;
            }
        }

        public void ClearChanges(ITenantConfig config, int customerId, int partitionId)
        {
            lock (_lockObj)
            {
                // Without an in-memory state for this partition, nothing is cleared, written or
                // sent, and the PendingChanges column keeps its value.
                if (changes.Keys.Contains(config.TenantId) && changes[config.TenantId].Keys.Contains(partitionId))
                {
                    log.InfoFormat("Clearing pending changes for Tenant {0} and Partition {1}", config.TenantId, partitionId);
                    changes[config.TenantId][partitionId].ClearChanges();
                    UpdateTableData(config, customerId, partitionId, false, true);
                    SendNotification(config, customerId, partitionId, null, false);
                }
            }
        }

        /// <summary>
        /// An unknown partitionId is skipped silently; with autoSave false the flag is set on the
        /// entity but never saved.
        /// </summary>
        private void UpdateTableData(ITenantConfig config, int customerId, int partitionId, bool changesPending, bool autoSave = false)
        {
            log.DebugFormat("Updating changed database entry for Tenant {0} and Partition {1} with value {2}", config.TenantId, partitionId, changesPending);
            using (MainDatabaseContext db = new MainDatabaseContext(config))
            {
                var partition = db.Partitions.Where(a => a.Id == partitionId).FirstOrDefault();

                if (partition != null)
                {
                    partition.PendingChanges = changesPending;
                    if (autoSave)
                    {
                        db.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Sends to two SignalR groups, "tenant::{id}::customer::{customerId}" and
        /// "tenant::{id}::partition::{partitionId}::" followed by the Update_Panel permission, with
        /// timetoUpdate in seconds or null.
        /// </summary>
        private void SendNotification(ITenantConfig tenant, int customerId, int partitionId, string partitionName, bool changesPending, double? timetoUpdate = null)
        {
            var notify = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
            var groupName = "tenant::" + tenant.TenantId + "::";
            notify.Clients.Groups(new List<string> { groupName + "customer::" + customerId, groupName + "partition::" + partitionId + "::" + Permissions.Update_Panel }).changesPending(partitionId, partitionName, changesPending, timetoUpdate);
        }


        /// <summary>
        /// Per-partition state holding the pending flag and, only when auto update was enabled at
        /// creation, a countdown timer whose ticks, stop, start and expiry are raised as events.
        /// </summary>
        private class ChangeState
        {
            private static readonly ILog log = LogManager.GetLogger(typeof(ChangeState));
            /// <summary>
            /// Length in seconds of one timer tick; the countdown advances by this amount per
            /// callback.
            /// </summary>
            private const int TimerAccuracy = 30;
            private System.Threading.Timer  timer;
            private bool changesPending = false;
            /// <summary>
            /// Seconds counted so far toward timeLimit; TimeRemaining is timeLimit minus this, e.g.
            /// 300 minus 60 gives 240 after two ticks.
            /// </summary>
            private double timerPos = 0;
            private int timeLimit = 0;
            private bool timerEnabled = false;

            public event EventHandler TimerStarted;
            public event EventHandler TimerStopped;
            public event EventHandler TimerElapsed;
            public event EventHandler TimerTick;

            public Partition Partition { get; private set; }
            public ITenantConfig Tenant { get; set; }
            public double TimeRemaining { get { return timeLimit - timerPos; } }
            public bool ChangesPending { get { return changesPending; } }

            public void MarkAsChanged(Partition partition)
            {
                changesPending = true;
                StartTimer(partition);
            }

            public void ClearChanges()
            {
                changesPending = false;
                StopTimer();
            }

            /// <summary>
            /// With a 300-second limit, the tenth callback brings timerPos to 300, raises TimerTick
            /// with 0 remaining, then resets, stops and raises TimerElapsed. A limit of 0 expires
            /// on the first tick.
            /// </summary>
            private void OnTimerElapsed(object stateInfo)
            {
                if (!timerEnabled)
                {
                    StopTimer();
                    return;
                }
                timerPos += TimerAccuracy;
                if (TimerTick != null)
                {
                    TimerTick(this, new EventArgs());
                }
                if (timerPos >= timeLimit)
                {
                    timerPos = 0;
                    StopTimer();
                    if (TimerElapsed != null)
                    {
                        TimerElapsed(this, new EventArgs());
                    }
                }
            }

            /// <summary>
            /// Does nothing when auto update was off at creation; otherwise it suspends the timer
            /// with Change rather than disposing it, so StartTimer can reuse it.
            /// </summary>
            private void StopTimer()
            {
                if (timer == null)
                    return;
                timerPos = 0;
                timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                if (TimerStopped != null)
                {
                    TimerStopped(this, new EventArgs());
                }

            }

            private void StartTimer(Partition partition)
            {
                // timerEnabled is set only in the constructor, so a partition created without auto
                // update never starts a timer, even if the setting is turned on later.
                if (!timerEnabled)
                    return;
                Partition = partition;
                timeLimit = partition.AutoUpdateTimer*60;
                timer.Change(TimerAccuracy*1000, TimerAccuracy*1000);
                if (TimerStarted != null)
                {
                    TimerStarted(this, new EventArgs());
                }
            }

            public ChangeState(Partition partition, ITenantConfig tenant, bool changesPending = false)
            {
                Partition = partition;
                Tenant = tenant;
                this.changesPending = changesPending;

                if (partition.EnableAutoUpdate)
                {
                    // The single-argument Timer constructor does not schedule a callback, so
                    // nothing fires until StartTimer calls Change.
                    timer = new System.Threading.Timer(OnTimerElapsed);
                    timerEnabled = true;
                    timeLimit = partition.AutoUpdateTimer*60;
                }
            }
        }

    }
}
