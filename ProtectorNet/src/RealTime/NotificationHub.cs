/*
 * Hub methods that let an authenticated client subscribe to system status for the panels it may
 * view and renew that subscription. They delegate to the IStatusManager from the container and
 * block until its task finishes.
 */
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Db;
using ProtectorNet.StatusManager;
using ProtectorNet.WebServices;

namespace ProtectorNet.RealTime
{
	public class NotificationHub : HCHubBase
	{
	#region Status API

		public System.Guid SubscribeToStatus(List<string> macAddresses)
		{
			var customSession = Session;

			if (customSession == null) {
				// Without a session no subscription is made and Guid.Empty is returned.
				return System.Guid.Empty;
			}

			using (var db = new MainDatabaseContext(customSession.Tenant.AsTenantConfig())) {
				var allPanels = false;

				// Only the part before the first '::' of each entry is compared, so a null list or
				// an entry such as '*::x' selects every visible panel.
				if (macAddresses == null || macAddresses.Select(x => x.Split(new[] { "::" }, System.StringSplitOptions.RemoveEmptyEntries).First()).Contains("*")) {
					allPanels = true;
				}

				// Panels come from non-deleted sites in partitions where the session has
				// View_Status, with deleted panels dropped.
				var q = db.Sites.FilterByPartitionAccess(customSession, Permissions.View_Status).FilterSoftDeleted().SelectMany(x => x.Panels).FilterSoftDeleted();

				if (!allPanels) {
					// MAC addresses match case-insensitively by upper-casing both sides.
					var modList = macAddresses.Select(x => x.ToUpper()).ToList();

					q = q.Where(x => modList.Contains(x.PanelMacAddress.ToUpper()));
				}

				var panels = q.ToList();
				
                var taskResult = IOC.R<IStatusManager>().Subscribe(customSession, StatusDeviceType.System, panels.Select(a => (uint)a.Id).ToArray());
				// Blocks the hub call; on a fault the first inner exception is rethrown rather
				// than the AggregateException.
				taskResult.Wait();

				if (taskResult.IsFaulted) {
					throw taskResult.Exception.InnerException;
				}

				return taskResult.Result;
			}
		}

		public System.Guid RenewStatus(System.Guid id)
		{
			var customSession = Session;
			var renewTask = IOC.R<IStatusManager>().Renew(customSession, id);

			renewTask.Wait();

			if (renewTask.IsFaulted) {
				throw renewTask.Exception.InnerException;
			}

			// Panels whose renewal failed are subscribed again under the same id, so the client
			// keeps using that id.
			var failed = renewTask.Result.Where(x => !x.Success);
			
			var taskResult = IOC.R<IStatusManager>().Subscribe(id, customSession, StatusDeviceType.System, failed.Select(a => a.Id).ToArray());
			taskResult.Wait();

			if (taskResult.IsFaulted) {
				throw taskResult.Exception.InnerException;
			}

			return id;
		}

		#endregion
    }
}
