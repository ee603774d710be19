/*
 * Opens the TreeViewItem that holds the groups root panel and reloads the root's group list from
 * GroupsTreeService each time the item is opened from collapsed. Invoke attaches completion and
 * failure handlers to the static service events, sends the request and adds a progress operation
 * keyed by this action to the current MasterViewModel. Whichever handler runs detaches both
 * handlers and removes that operation. The Cluster bound to the panel is kept in a field so the
 * completion handler can refill it.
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
    /// Action that expands the Root group TreeViewItem when invoked.
    /// It will get the collections of groups when the Root group is expanded.
    /// </summary>
    public class ExpandCollapseGroupsRootAction : TriggerAction<Panel>
    {
        /// <summary>
        /// Cluster bound to the panel at the latest Invoke; the completion handler writes the
        /// returned name and groups into it.
        /// </summary>
        private Cluster _groupsRoot;

        protected override void Invoke(object parameter)
        {
            MasterViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            TreeViewItem item = AssociatedObject.FindAncestor<TreeViewItem>();

            _groupsRoot = AssociatedObject.DataContext as Cluster;

            if (item != null)
            {
                // There is no emptiness check here, so every open from collapsed requests the full
                // list again.
                if (item.IsExpanded == false)
                {
                    GroupsTreeService.RequestGroupsCompleted += new EventHandler<RequestGroupsEventArgs>(GroupsTreeService_RequestGroupsCompleted);
                    GroupsTreeService.RequestFailed += new EventHandler<RequestFailedEventArgs>(GroupsTreeService_RequestFailed);

                    // Traverse the tree
                    GroupsTreeService.RequestGetListOfGroups();

                    if (mainModel != null)
                    {
                        mainModel.AddOperation(this, LocalizationManager.Instance.LoadString("LoadingGroups"));
                    }
                }

                // Only opens the item; a root that is already open stays open.
                if (item.IsExpanded == false)
                {
                    item.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// On failure, both handlers are detached and the progress entry gives way to a localized
        /// error built from e.Result.
        /// </summary>
        void GroupsTreeService_RequestFailed(object sender, RequestFailedEventArgs e)
        {
            MasterViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            GroupsTreeService.RequestGroupsCompleted -= new EventHandler<RequestGroupsEventArgs>(GroupsTreeService_RequestGroupsCompleted);
            GroupsTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(GroupsTreeService_RequestFailed);

            if (mainModel != null)
            {
                mainModel.RemoveOperation(this);
                mainModel.AddError(LocalizationManager.Instance.LoadErrorString(e.Result));
            }

            if (mainModel != null)
            {
                mainModel.RemoveOperation(this);
            }
        }

        void GroupsTreeService_RequestGroupsCompleted(object sender, RequestGroupsEventArgs e)
        {
            MasterViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            GroupsTreeService.RequestGroupsCompleted -= new EventHandler<RequestGroupsEventArgs>(GroupsTreeService_RequestGroupsCompleted);
            GroupsTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(GroupsTreeService_RequestFailed);

            if (_groupsRoot != null)
            {
                // Cleared before refilling so a reload replaces the groups rather than duplicating
                // them; the root also takes its name from the returned cluster collection.
                _groupsRoot.Groups.Clear();

                _groupsRoot.Name = e.ClusterCollection.Name;

                foreach (Group group in e.ClusterCollection.Groups)
                {
                    _groupsRoot.Groups.Add(group);
                }
            }

            if (mainModel != null)
            {
                mainModel.RemoveOperation(this);
            }
        }
    }
}
