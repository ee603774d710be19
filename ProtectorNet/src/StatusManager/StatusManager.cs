/*
 * Tracks which admin sessions want live device status from which panels, and starts or stops each
 * panel's status stream to match. Requests enter StatusManager, which keeps one
 * TenantStatusManager per tenant id. Each of those keeps one PanelStatusManager per panel id, and
 * that holds subscriptions keyed by Guid with a two-minute expiry. Subscribing stores an entry and
 * may send the panel a status request, and renewing moves the expiry two minutes past the renew
 * time. A 20-second timer per tenant removes expired entries and sends a stop command once a panel
 * is left empty. Every level creates its children on first use with GetOrAdd.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using log4net;
using System.Threading;

namespace ProtectorNet.StatusManager
{
    /// <summary>
    /// Per-panel outcome of a renew request: Id carries the panel id, and Success is true when that
    /// panel held a live subscription under the given Guid and extended it.
    /// </summary>
    internal struct StatusManagerRenewStatus
    {
        internal Boolean Success;
        internal UInt32 Id;

        public StatusManagerRenewStatus(UInt32 id, Boolean success)
        {
            Id = id;
            Success = success;
        }
    }

	/// <summary>
	/// Routes each request to the TenantStatusManager for the session's or config's TenantId.
	/// </summary>
	internal class StatusManager : IStatusManager
    {
		/// <summary>
		/// One manager per tenant id, created on first use by any method of this class.
		/// </summary>
		private ConcurrentDictionary<String, TenantStatusManager> store = new ConcurrentDictionary<String, TenantStatusManager>();

		private static readonly ILog log = LogManager.GetLogger(typeof(StatusManager));

        /// <summary>
        /// Picks a fresh Guid, so each call makes a new subscription id that is shared by all
        /// listed panels.
        /// </summary>
        public async Task<Guid> Subscribe(IAdminSession adminSession, StatusDeviceType deviceTypes, params UInt32[] panelIds)
        {
            return await Subscribe(Guid.NewGuid(), adminSession, deviceTypes, panelIds);
        }

		/// <summary>
		/// The same id becomes the subscription key on every listed panel, so a later Renew with
		/// that id reaches all of them. Panels are handled in order, each awaited before the next.
		/// With no panel ids nothing is stored, and the id is still returned.
		/// </summary>
		public async Task<Guid> Subscribe(Guid id, IAdminSession adminSession, StatusDeviceType deviceTypes, params UInt32[] panelIds)
		{
			foreach (var panelId in panelIds)
			{
				log.DebugFormat("Status Subscribe Request Received on Global Status Container for {0} on panel id {1} for types {2} on Tenant {3}", adminSession.UserName, panelId, deviceTypes, adminSession.Tenant.Name);

				// Every iteration uses the same TenantId, so each pass gets the same manager back.
				var tenantStatus = store.GetOrAdd(adminSession.TenantId, k => new TenantStatusManager(k));

				await tenantStatus.Subscribe(adminSession, id, panelId, deviceTypes);
			}

            return id;
		}

        /// <summary>
        /// Offers the id to every panel manager the tenant already holds. A null session returns an
        /// empty list before any lookup. Otherwise a false outcome is only logged, and the returned
        /// list has no entries in either case.
        /// </summary>
        public async Task<IEnumerable<StatusManagerRenewStatus>> Renew(IAdminSession adminSession, Guid previousId)
        {
            var results = new List<StatusManagerRenewStatus>();

            if (adminSession == null)
                return results;

            log.DebugFormat("Status Renew Called for {0} with id {1}", adminSession.UserName, previousId);

            var tenantStatus = store.GetOrAdd(adminSession.TenantId, k => new TenantStatusManager(k));

            var success = await tenantStatus.Renew(adminSession, previousId);

            if (!success)
            {
                log.DebugFormat("Status Renew for {0} with id {1} FAILED", adminSession.UserName, previousId);
            }

            return results;
        }

        /// <summary>
        /// Requires a non-null session, because it is read in the first log call. Renews panel by
        /// panel and returns one StatusManagerRenewStatus per panel id, in input order. A panel
        /// with no manager gets one created, and it reports false because its subscription map
        /// starts empty.
        /// </summary>
        public async Task<IEnumerable<StatusManagerRenewStatus>> Renew(IAdminSession adminSession, Guid previousId, params UInt32[] panelIds)
        {
			log.DebugFormat("Status Renew Called for {0} with id {1} with panel ids {2}", adminSession.UserName, previousId, String.Join(",", panelIds));

			var results = new List<StatusManagerRenewStatus>();

            foreach (var panelId in panelIds)
            {
	            var tenantStatus = store.GetOrAdd(adminSession.TenantId, k => new TenantStatusManager(k));
                var success = await tenantStatus.Renew(adminSession, panelId, previousId);
                results.Add(new StatusManagerRenewStatus(panelId, success));
            }
            	
			return results;
        }

		/// <summary>
		/// Returns true when the panel had a live subscription and was sent a status request.
		/// Returns false when it was sent a stop command instead.
		/// </summary>
		public async Task<bool> ForcePanelStatusRefresh(ITenantConfig tenantConfig, UInt32 panelId)
		{
			return await store.GetOrAdd(tenantConfig.TenantId, id => new TenantStatusManager(tenantConfig.TenantId)).ForcePanelStatusRefresh(tenantConfig, panelId);
		}
	}

	/// <summary>
	/// Holds the panel managers of a single tenant and sweeps their expired subscriptions on a
	/// timer.
	/// </summary>
	internal class TenantStatusManager
	{
		public String TenantId { get; private set; }

		private ConcurrentDictionary<UInt32, PanelStatusManager> store = new ConcurrentDictionary<UInt32, PanelStatusManager>();

		/// <summary>
		/// First fires 20 seconds after construction, then every 20 seconds. Holding the Timer in a
		/// field keeps it reachable so it is not collected.
		/// </summary>
		private Timer cleanupTimer;

		private static readonly ILog log = LogManager.GetLogger(typeof(StatusManager));

		internal TenantStatusManager(String tenantId)
		{
			TenantId = tenantId;

			cleanupTimer = new Timer(new TimerCallback(CleanupTimerElapsed), null, 20000, 20000);
		}

        /// <summary>
        /// Creates the panel manager if it is missing, so renewing on an unknown panel leaves an
        /// empty manager behind and yields false.
        /// </summary>
        internal async Task<Boolean> Renew(IAdminSession adminSession, UInt32 panelId, Guid previousId)
        {
            return await store.GetOrAdd(panelId, (k) => new PanelStatusManager(adminSession, panelId)).Renew(adminSession, previousId);
        }

        /// <summary>
        /// Offers the id to every panel manager of this tenant, extending it wherever a panel holds
        /// it unexpired.
        /// </summary>
        internal async Task<Boolean> Renew(IAdminSession adminSession, Guid previousId)
        {
            var result = true;
            foreach (var panelStatus in store)
            {
                var success = await panelStatus.Value.Renew(adminSession, previousId);
            }
            return result;
        }

		/// <summary>
		/// True only if a manager exists for the panel and has at least one unexpired subscription.
		/// Unlike the other lookups, this one never creates a manager.
		/// </summary>
		internal Boolean HasSubscriptions(UInt32 panelId)
		{
			PanelStatusManager manager;

			if(store.TryGetValue(panelId, out manager))
			{
				if(manager.HasSubscriptions())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Creates the panel manager on first use and passes the subscription down, returning the
		/// id it was given.
		/// </summary>
		internal async Task<Guid> Subscribe(IAdminSession adminSession, Guid id, UInt32 panelId, StatusDeviceType deviceTypes)
		{
            log.DebugFormat("Status Subscribe Request Received on Tenant Status Container for {0} on panel id {1} for types {2} on Tenant {3}", adminSession.UserName, panelId, deviceTypes, adminSession.Tenant.Name);

            return await store.GetOrAdd(panelId, k => new PanelStatusManager(adminSession, panelId)).Subscribe(adminSession, id, deviceTypes);
		}
		/// <summary>
		/// Force the refresh of status for the specified panel.
		/// </summary>
		/// <param name="tenantConfig"></param>
		/// <param name="panelId"></param>
		internal async Task<bool> ForcePanelStatusRefresh(ITenantConfig tenantConfig, UInt32 panelId)
		{
			// Creating the manager here means a panel with no subscriptions still ends up in the
			// store, and it then takes the stop branch below.
			var panelManager = store.GetOrAdd(panelId, id => new PanelStatusManager(tenantConfig, panelId));

            // Any unexpired subscription means a session is still watching, so the status request
            // is resent. Otherwise the panel is told to stop sending changes.
            if (panelManager.HasSubscriptions())
            {
                await panelManager.SendCommand();
                return true;
            }
            else
            {
                await panelManager.SendStopCommand();
                return false;
            }
		}

		/// <summary>
		/// Timer callbacks run on a thread-pool thread. ConcurrentDictionary.Values returns a
		/// snapshot, so panels added during a sweep are picked up on the next tick.
		/// </summary>
		private void CleanupTimerElapsed(object state)
		{
			foreach (var panelManager in store.Values)
			{
				panelManager.CleanupExpired();
			}			
		}
	}
	
	/// <summary>
	/// Holds the subscriptions for one panel and sends that panel its start and stop status
	/// commands.
	/// </summary>
	internal class PanelStatusManager
	{
		/// <summary>
		/// Entries stay here until CleanupExpired removes them, so Count includes expired
		/// subscriptions the timer has not yet swept.
		/// </summary>
		private ConcurrentDictionary<Guid, AdminToPanelSubscription> subscriptions = new ConcurrentDictionary<Guid, AdminToPanelSubscription>();

		private static readonly ILog log = LogManager.GetLogger(typeof(StatusManager));

		public DateTime? LastStatusSent { get; private set; }

		public StatusDeviceType? LastStatusType { get; private set; }

        /// <summary>
        /// True only when a status type is recorded and LastStatusSent is less than two minutes
        /// old.
        /// </summary>
        public bool LastSentCurrent
        {
            get
            {
                return LastStatusType != null ? LastStatusSent.Value.AddMinutes(2) > DateTime.UtcNow : false;
            }
        }
			
		public UInt32 PanelId { get; private set; }

		public ITenantConfig Tenant { get; private set; }

		/// <summary>
		/// Union of the Doors, Elevators, Inputs and Relays flags over unexpired subscriptions;
		/// other flags are not carried over. Example: a live Doors|Inputs subscription plus a live
		/// Relays one gives Doors|Inputs|Relays. With no live subscriptions the result is None,
		/// never null.
		/// </summary>
		public StatusDeviceType? CurrentDeviceSelection
		{
			get
			{
				var selection = StatusDeviceType.None;
				foreach (var sub in subscriptions.Values)
				{
					if (!sub.Expired)
					{
						if ((selection & StatusDeviceType.Doors) != StatusDeviceType.Doors && (sub.StatusType & StatusDeviceType.Doors) == StatusDeviceType.Doors)
						{
							selection |= StatusDeviceType.Doors;
						}

                        if ((selection & StatusDeviceType.Elevators) != StatusDeviceType.Elevators && (sub.StatusType & StatusDeviceType.Elevators) == StatusDeviceType.Elevators)
						{
                            selection |= StatusDeviceType.Elevators;
						}

                        if ((selection & StatusDeviceType.Inputs) != StatusDeviceType.Inputs && (sub.StatusType & StatusDeviceType.Inputs) == StatusDeviceType.Inputs)
						{
                            selection |= StatusDeviceType.Inputs;
						}

                        if ((selection & StatusDeviceType.Relays) != StatusDeviceType.Relays && (sub.StatusType & StatusDeviceType.Relays) == StatusDeviceType.Relays)
						{
                            selection |= StatusDeviceType.Relays;
						}
					}
				}

				return selection;
			}
		}

		public PanelStatusManager(ITenantConfig tenant, UInt32 panelId)
		{
			PanelId = panelId;
			Tenant = tenant;
		}

        /// <summary>
        /// A found, unexpired entry gets a new expiry two minutes from now and returns true. An
        /// expired entry is not revived, and it returns false just as an unknown id does.
        /// </summary>
        internal async Task<Boolean> Renew(IAdminSession adminSession, Guid previousId)
        {
            log.DebugFormat("Renew called by {0} on panel {1} with id {2}", adminSession.UserName, PanelId, previousId);

            AdminToPanelSubscription current;

            if (subscriptions.TryGetValue(previousId, out current))
            {
                if (!current.Expired)
                {
                    current.Extend();

                    log.DebugFormat("Subscription found for {0} on panel {1} with id {2}. New Expiry is now {3}", adminSession.UserName, PanelId, previousId, current.Expiry);

                    return true;
                }
                else
                {
                    log.DebugFormat("Subscription found for {0} on panel {1} with id {2}. Ignoring since subscription already expired on {3}", adminSession.UserName, PanelId, previousId, current.Expiry);
                }
            }

            return false;
        }

		/// <summary>
		/// Counts only unexpired entries, so it can be false while expired entries still wait for
		/// the cleanup timer.
		/// </summary>
		internal Boolean HasSubscriptions()
		{
			if(subscriptions != null)
			{
				return subscriptions.Values.Where(a => !a.Expired).Count() > 0;
			}

			return false;
		}
			
        /// <summary>
        /// The entry is added in both branches with an expiry two minutes ahead; the branches
        /// differ only in whether the status request is sent. TryAdd ignores a duplicate id and
        /// leaves the existing subscription and its types unchanged. The command can still be sent
        /// in that case.
        /// </summary>
        internal async Task<Guid> Subscribe(IAdminSession adminSession, Guid id, StatusDeviceType deviceTypes)
        {
            log.DebugFormat("Status Subscribe Request Received on Panel Status Container for {0} on panel id {1} for types {2} on Tenant {3}", adminSession.UserName, PanelId, deviceTypes, adminSession.Tenant.Name);

            var currentSubscriptionCount = subscriptions.Count;

            log.DebugFormat("Current Number of Status Subscriptions on panel {0} is {1}", PanelId, currentSubscriptionCount);

            // The count includes expired entries that have not been swept. A resend can be skipped
            // only when others are already subscribed, a status went out within two minutes, and
            // LastSentContainsAllEntriesFor reports the types as covered.
            if (currentSubscriptionCount > 0 && LastSentCurrent)
			{
				subscriptions.TryAdd(id, new AdminToPanelSubscription(adminSession, DateTime.UtcNow.AddMinutes(2), deviceTypes));

                if (!LastSentContainsAllEntriesFor(deviceTypes))
                {
                    await SendCommand();
                }
			}
			else
			{
				subscriptions.TryAdd(id, new AdminToPanelSubscription(adminSession, DateTime.UtcNow.AddMinutes(2), deviceTypes));

				await SendCommand();
			}

            return id;
        }

        private bool LastSentContainsAllEntriesFor(StatusDeviceType deviceTypes)
        {
            return false;
        }

		/// <summary>
		/// A null FindPanel result is treated as the panel being offline and is only logged. The
		/// change modes depend on the panel's firmware type, not on what subscribers asked for.
		/// Aperio and ODM/TDM panels get door mode with door inputs and relays, ELEVATOR64 gets
		/// floor mode, and IO64 gets input mode with all inputs and relays. Any other type is sent
		/// None.
		/// </summary>
		internal async Task SendCommand()
		{
			log.DebugFormat("Sending status request command for panel {0}", PanelId);

			var panel = await IOC.R<IPanelStateManager>().FindPanel(Tenant, PanelId);

			if (panel != null)
			{
				SendMeAllChangesCommand.RealtimeChangeModes modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.None;

				if (panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO2 || 
					panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO4 ||
					panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.APERIO8)
				{
					modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Door_Mode | SendMeAllChangesCommand.RealtimeChangeModes.Input_Door | SendMeAllChangesCommand.RealtimeChangeModes.Relay_Door;
				}
				else if (panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ODM || 
					panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM)
				{
					modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Door_Mode | SendMeAllChangesCommand.RealtimeChangeModes.Input_Door | SendMeAllChangesCommand.RealtimeChangeModes.Relay_Door;
				}
				else if (panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.ELEVATOR64)
				{
					modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Floor_Mode;
				}
				else if (panel.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO64)
				{
					modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Input_Mode | SendMeAllChangesCommand.RealtimeChangeModes.Input_All | SendMeAllChangesCommand.RealtimeChangeModes.Relay_All;
				}

				await panel.Send(new SendMeAllChangesCommand(PanelId, modesToSend, 255));

				log.DebugFormat("Sent status request command for panel {0} with selection {1}", PanelId, modesToSend);
			}
			else
			{
				log.WarnFormat("Failed to send status request command for panel {0}. Panel is offline", PanelId);
			}
		}

		/// <summary>
		/// The last-sent markers are cleared only after the stop command goes out, so an offline
		/// panel keeps them.
		/// </summary>
		internal async Task SendStopCommand()
		{
			log.DebugFormat("Sending Stop all status command to panel {0}", PanelId);

			var panel = await IOC.R<IPanelStateManager>().FindPanel(Tenant, PanelId);

			if (panel != null)
			{
				await panel.Send(new StopSendingMeChangesCommand(PanelId));

				log.DebugFormat("Sent Stop all status command to panel {0}", PanelId);

                LastStatusSent = null;
                LastStatusType = null;
			}
			else
			{
				log.WarnFormat("Failed to send stop status request command for panel {0}. Panel is offline", PanelId);
			}
		}

		/// <summary>
		/// Maps requested device types to change modes. Exactly Panel maps to None; otherwise each
		/// flag present adds its modes. Example: Doors|Relays gives Door_Mode, Input_Door,
		/// Relay_Door, Relay_All and Input_Mode.
		/// </summary>
		private SendMeAllChangesCommand.RealtimeChangeModes GetRTModeFromDeviceType(StatusDeviceType deviceType)
		{
			if(deviceType == StatusDeviceType.Panel)
			{
				return SendMeAllChangesCommand.RealtimeChangeModes.None;
			}

			var mode = SendMeAllChangesCommand.RealtimeChangeModes.None;

			if ((deviceType & StatusDeviceType.Doors) == StatusDeviceType.Doors)
			{
				mode |= SendMeAllChangesCommand.RealtimeChangeModes.Door_Mode;
				mode |= SendMeAllChangesCommand.RealtimeChangeModes.Input_Door;
				mode |= SendMeAllChangesCommand.RealtimeChangeModes.Relay_Door;
			}

			if ((deviceType & StatusDeviceType.Elevators) == StatusDeviceType.Elevators)
			{
				mode |= SendMeAllChangesCommand.RealtimeChangeModes.Floor_Mode;
			}

			if ((deviceType & StatusDeviceType.Inputs) == StatusDeviceType.Inputs)
			{
				mode |= SendMeAllChangesCommand.RealtimeChangeModes.Input_All;
				mode |= SendMeAllChangesCommand.RealtimeChangeModes.Input_Mode;
			}

			if ((deviceType & StatusDeviceType.Relays) == StatusDeviceType.Relays)
			{
				mode |= SendMeAllChangesCommand.RealtimeChangeModes.Relay_All;
				mode |= SendMeAllChangesCommand.RealtimeChangeModes.Input_Mode;
			}

			return mode;

		}

		/// <summary>
		/// Loops over a ToList copy so entries can be removed during the loop.
		/// </summary>
		internal void CleanupExpired()
		{
			log.DebugFormat("Cleanup Expire Called");

			var removeItemHappened = false;
			foreach (var sub in subscriptions.ToList())
			{
				if (sub.Value.Expired)
				{
					log.DebugFormat("Found expired subscription for {0} on panelId {1}. Expiry was {2} ", sub.Value.Session.UserName, PanelId, sub.Value.Expiry);

					AdminToPanelSubscription adminSession = null;

					if (subscriptions.TryRemove(sub.Key, out adminSession))
					{
						removeItemHappened = true;
					}
				}
			}

			// Requiring a removal in this pass means a panel that never had subscriptions is not
			// sent a stop command on every tick.
			if (removeItemHappened && subscriptions.Count == 0)
			{
				log.DebugFormat("All subscriptions on panel {0} expired sending status stop command", PanelId);

				// Not awaited, so the sweep carries on without waiting for the stop command to be
				// sent.
				SendStopCommand();
			}
		}
	}


	/// <summary>
	/// One session's request for status of the given device types on a panel. It stays live until
	/// Expiry, compared with UTC now, has passed.
	/// </summary>
	internal class AdminToPanelSubscription
	{
		public IAdminSession Session { get; set; }
		public DateTime Expiry { get; set; }
		public StatusDeviceType StatusType { get; set; }
		public Boolean Expired { get { return Expiry < DateTime.UtcNow; } }

		private Object _lockObj = new Object();

		public AdminToPanelSubscription(IAdminSession session, DateTime expiry, StatusDeviceType deviceTypes)
		{
			Session = session;
			Expiry = expiry;
			StatusType = deviceTypes;
		}

		/// <summary>
		/// Sets Expiry to two minutes from now, not two minutes past the old expiry.
		/// </summary>
		public void Extend()
		{
			lock (_lockObj)
			{
				Expiry = DateTime.UtcNow.AddMinutes(2);
			}
		}
	}
}
