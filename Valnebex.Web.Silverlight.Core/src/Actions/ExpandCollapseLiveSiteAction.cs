/*
 * Expands the tree item around a live site. The first time the site has no devices, it also
 * requests the site's device list. Invoke subscribes both service handlers before issuing the
 * request and registers a busy operation with the current master view model. A completion for this
 * site, or any failure, unsubscribes both handlers. A completion fills the site's Devices on the
 * UI thread and removes the operation. A failure collapses the item again, removes the operation
 * and logs a localized error. The _liveSite field carries the site from Invoke to the handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Services.LiveTree;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.Localization;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    public class ExpandCollapseLiveSiteAction : TriggerAction<Panel>
    {
        /// <summary>
        /// Set from the panel's DataContext on each Invoke and read by both handlers to match
        /// replies to the site they asked for.
        /// </summary>
        private LiveSite _liveSite;

        protected override void Invoke(object parameter)
        {
            var masterModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            TreeViewItem item = AssociatedObject.FindAncestor<TreeViewItem>();
            _liveSite = (LiveSite)AssociatedObject.DataContext;

            if (item != null)
            {
                // Devices are fetched only while the item is still collapsed and the site has
                // none, so expanding a site that already has devices sends no request.
                if (!item.IsExpanded && _liveSite.Devices.Count == 0)
                {
                    LiveTreeService.RequestDevicesCompleted += LiveTreeService_RequestDevicesCompleted;
                    LiveTreeService.RequestFailed += LiveTreeService_RequestFailed;
                    LiveTreeService.RequestSiteDevicesAsynchronous(_liveSite.Uri, _liveSite.Id);

                    if (masterModel != null)
                    {
                        masterModel.AddOperation(this, LocalizationManager.Instance.LoadString("LoadingDevices", _liveSite.Name));
                    }
                }

                if (!item.IsExpanded)
                {
                    item.IsExpanded = true;
                }
            }
        }

        private void LiveTreeService_RequestDevicesCompleted(object sender, RequestLiveSiteDevicesAsyncEventArgs e)
        {
            // Replies for other sites are ignored and leave both handlers attached, so they keep
            // waiting for the reply matching this site's Id.
            if (_liveSite == null || _liveSite.Id != e.SiteId)
            {
                return;
            }

            LiveTreeService.RequestDevicesCompleted -= LiveTreeService_RequestDevicesCompleted;
            LiveTreeService.RequestFailed -= LiveTreeService_RequestFailed;

            Execute.Instance.PostToUiThread((o) =>
            {
                var masterModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

                // Checked again because the posted callback runs later on the UI thread, by which
                // time _liveSite may have been reassigned.
                if (_liveSite != null && _liveSite.Id == e.SiteId && e.Devices != null)
                {
                    _liveSite.Devices.Clear();
                    for (int i = 0; i < e.Devices.Count; i++)
                    {
                        var dev = e.Devices[i];

                        dev.SiteName = _liveSite.Name;

                        _liveSite.Devices.Add(dev);
                    }
                    if (masterModel != null)
                    {
                        masterModel.RemoveOperation(this);
                    }
                }
            }, null);
        }

        private void LiveTreeService_RequestFailed(object sender, Services.RequestFailedEventArgs e)
        {
            LiveTreeService.RequestDevicesCompleted -= LiveTreeService_RequestDevicesCompleted;
            LiveTreeService.RequestFailed -= LiveTreeService_RequestFailed;

            var masterModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            Execute.Instance.PostToUiThread((o) =>
                {
                    TreeViewItem item = AssociatedObject.FindAncestor<TreeViewItem>();
                    _liveSite = (LiveSite)AssociatedObject.DataContext;

                    if (item != null)
                    {
                        item.IsExpanded = false;
                    }
                }, null);

            if (masterModel != null)
            {
                masterModel.RemoveOperation(this);
                masterModel.AddError(LocalizationManager.Instance.LoadErrorString(e.Result));
            }
        }
    }
}
