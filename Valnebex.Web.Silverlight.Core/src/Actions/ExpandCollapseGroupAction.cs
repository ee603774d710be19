/*
 * Expands a group's tree item when the panel is triggered, and loads the group's devices first if
 * the item is collapsed and the group has none. Loading attaches handlers to the groups-tree
 * service's static events, requests the devices by group URI and shows a loading operation on the
 * current master view model. The completion handler ignores replies for other URIs, detaches both
 * handlers and fills the group with the received devices. The failure handler detaches both
 * handlers and shows a localized error instead. The `_group` field links the request to its reply.
 */
using System;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.DomainModel.Groups;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.GroupsTree;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    /// <summary>
    /// Action that expands the parent group TreeViewItem when invoked.
    /// It will get the collection of devices of a group when the parent group is expanded.
    /// </summary>
    public class ExpandCollapseGroupAction : TriggerAction<Panel>
    {
        /// <summary>
        /// Reassigned from the panel's DataContext on every Invoke, so the completion handler
        /// matches replies against the group of the most recent Invoke.
        /// </summary>
        private Group _group;

        protected override void Invoke(object parameter)
        {
            MasterViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            TreeViewItem item = AssociatedObject.FindAncestor<TreeViewItem>();

            _group = AssociatedObject.DataContext as Group;

            if (item != null)
            {
                // Devices are requested only for a collapsed, empty group; a group that already
                // holds devices just expands without a service call.
                if (item.IsExpanded == false && 
                    _group.Devices.Count == 0)
                {
                    // Both handlers are attached just before the request, and each handler
                    // detaches both once it runs, so a subscription lasts for one outcome.
                    GroupsTreeService.RequestGroupDevicesCompleted += GroupsTreeService_RequestGroupDevicesCompleted;
                    GroupsTreeService.RequestFailed += GroupsTreeService_RequestFailed;

                    // Traverse the tree
                    GroupsTreeService.RequestGetGroupDevices(_group.Uri);

                    if (mainModel != null)
                    {
                        // The operation is keyed by this action instance, which lets either
                        // handler remove it with RemoveOperation(this).
                        mainModel.AddOperation(this, (LocalizationManager.Instance.LoadString("LoadingGroupDevices", _group.Name)));
                    }
                }

                // Expansion does not wait for the devices, so the item opens at once while the
                // request is pending.
                if (item.IsExpanded == false)
                {
                    item.IsExpanded = true;
                }
            }
        }

        void GroupsTreeService_RequestFailed(object sender, RequestFailedEventArgs e)
        {
            MasterViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            // Delegate equality compares target and method, so these new delegates detach the
            // handlers attached in Invoke.
            GroupsTreeService.RequestGroupDevicesCompleted -= new EventHandler<RequestGroupDevicesEventArgs>(GroupsTreeService_RequestGroupDevicesCompleted);
            GroupsTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(GroupsTreeService_RequestFailed);

            if (mainModel != null)
            {
                mainModel.RemoveOperation(this);
				// The message is looked up in the localized error strings by the failure's Result
				// code.
				mainModel.AddError(LocalizationManager.Instance.LoadErrorString(e.Result));
            }

            if (mainModel != null)
            {
                mainModel.RemoveOperation(this);
            }
        }

        void GroupsTreeService_RequestGroupDevicesCompleted(object sender, RequestGroupDevicesEventArgs e)
        {
            MasterViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            // Another group's reply: this group's own reply is still to come.
            if (e.GroupUri != _group.Uri)
            {
                // Returns while still subscribed, so the handlers stay attached until the reply
                // for this group's URI arrives.
                return;
            }

            GroupsTreeService.RequestGroupDevicesCompleted -= new EventHandler<RequestGroupDevicesEventArgs>(GroupsTreeService_RequestGroupDevicesCompleted);
            GroupsTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(GroupsTreeService_RequestFailed);

            if (_group != null)
            {
                // Clearing first makes the reply replace the list rather than append to it.
                _group.Devices.Clear();
                foreach (var device in e.Devices)
                {
					// Each received device is marked connected and set to show its full name
					// before it joins the group.
					device.ConnectionState = DomainModel.ConnectionState.Connected;
					device.DisplayFullName = true;
                    _group.Devices.Add(device);
                }
            }

            if (mainModel != null)
            {
                mainModel.RemoveOperation(this);
            }
        }
    }
}
