/*
 * Routes device trigger events to listeners, using one MultiSubscriber per tenant. Listen
 * subscribes to the tenant's subscriber and awaits the result of Start with the caller's timeout
 * and filter. Each Send overload turns a device state change into a typed trigger and publishes it
 * with the panel session and event. Sending and listening find the tenant's subscriber through the
 * same dictionary.
 */
using Plex.Extensions;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;


namespace ProtectorNet.Linking.Server
{
	public class SubscribedTriggerManager : ISubscribedTriggerManager
	{
		/// <summary>
		/// Entries are keyed by tenant id, created on the first Listen or Send for that tenant, and
		/// never removed here.
		/// </summary>
		private ConcurrentDictionary<Guid, MultiSubscriber> cache = new ConcurrentDictionary<Guid, MultiSubscriber>();

		///<param name="compareFunc">Used to filter Trigger event's</param>
		public async Task<DeviceTriggerBase> Listen(ITenantConfig tenant, Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> compareFunc, int timeout)
		{
		    // The value overload of GetOrAdd builds a new MultiSubscriber on every call, and it is
		    // discarded when the tenant already has one; a fresh subscription is made for each
		    // Listen.
		    return await cache.GetOrAdd(tenant.Tenant.Id, new MultiSubscriber()).Subscribe().Start(timeout, compareFunc);
		}

		#region Send
		public Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, OutputTriggers status)
		{
			// The device id is passed as both the trigger's id and its index; publishing takes
			// place before the method returns its already completed task.
			cache.GetOrAdd(tenant.Tenant.Id, new MultiSubscriber()).Publish(session, panelEvent,
				new OutputTrigger(session, device.Id, device.Id, device.Name, status)
				);

			return TaskHelper.CompletedTask();
		}

		public Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, FloorTriggers status)
		{
			cache.GetOrAdd(tenant.Tenant.Id, new MultiSubscriber()).Publish(session, panelEvent,
				new FloorTrigger(session, device.Id, device.Id, device.Name, status)
				);

			return TaskHelper.CompletedTask();
		}

		public Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, DoorTriggers status)
		{
			cache.GetOrAdd(tenant.Tenant.Id, new MultiSubscriber()).Publish(session, panelEvent,
				new DoorTrigger(session, device.Id, device.Id, device.Name, status)
				);

			return TaskHelper.CompletedTask();
		}

		public Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, InputTriggers status)
		{
			cache.GetOrAdd(tenant.Tenant.Id, new MultiSubscriber()).Publish(session, panelEvent,
				new InputTrigger(session, device.Id, device.Id, device.Name, status)
				);

			return TaskHelper.CompletedTask();
		}

		/// <summary>
		/// The two reader overloads differ only in taking a Door or an Elevator; a null user or
		/// card leaves those trigger fields unset.
		/// </summary>
		public Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Door door, IActor device, ReaderTriggers status, User user = null, Card card = null)
		{
			cache.GetOrAdd(tenant.Tenant.Id, new MultiSubscriber()).Publish(session, panelEvent,
				new ReaderTrigger(session, device.Id, device.Id, device.Name, status, door, user, card)
				);
            return TaskHelper.CompletedTask();
        }

        public Task Send(ITenantConfig tenant, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User user = null, Card card = null)
        {
            cache.GetOrAdd(tenant.Tenant.Id, new MultiSubscriber()).Publish(session, panelEvent,
                new ReaderTrigger(session, device.Id, device.Id, device.Name, status, elevator, user, card)
                );

            return TaskHelper.CompletedTask();
        }
		#endregion
	}
}
