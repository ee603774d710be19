/*
 * Silverlight trigger action on a panel inside a tree item. When the item is collapsed, it
 * requests the live sites for the session and expands the item; it never collapses it. Loading
 * stores the target root in a field, subscribes to LiveTreeService's completed and failed events,
 * and registers a busy operation on the master view model. Whichever handler runs removes both
 * subscriptions and the operation, then either fills the root's sites or reports the error.
 */
using System;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.LiveTree;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    /// <summary>
    /// Action that expands the Root live TreeViewItem when invoked.
    /// It will get the list of sites when the Root is expanded.
    /// </summary>
    public class ExpandCollapseLiveRootAction : TriggerAction<Panel>
    {
        /// <summary>
        /// Holds the root of the latest request; the completion handler fills whichever root was
        /// stored last.
        /// </summary>
        private LiveRoot _liveRoot;

        protected override void Invoke(object parameter)
        {
            MasterViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            // Returns null when the panel is not inside a TreeViewItem, and then nothing happens.
            TreeViewItem item = AssociatedObject.FindAncestor<TreeViewItem>();

            if (item != null)
            {
                // Sites load only on a collapsed item with a master view model present; clicking
                // an already expanded item neither reloads nor collapses it.
                if (item.IsExpanded == false && mainModel != null)
                {
                    // When the DataContext is not a LiveRoot, the request still runs, but no sites
                    // are filled in.
                    LoadListOfSitesForRootItem(AssociatedObject.DataContext as LiveRoot, mainModel.SessionValnebexId);
                }

                if (item.IsExpanded == false)
                {
                    item.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Requests the sites and puts them under the given root when they come.
        /// </summary>
        public void LoadListOfSitesForRootItem(LiveRoot liveRoot, string valnebexId)
        {
            MasterViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            _liveRoot = liveRoot;

            // Subscribing before the request means a completion raised during the call is still
            // handled.
            LiveTreeService.RequestSitesCompleted += new EventHandler<RequestLiveSitesAsyncEventArgs>(LiveTreeService_RequestSitesCompleted);
            LiveTreeService.RequestFailed += new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestFailed);

            LiveTreeService.RequestSitesAsynchronous(valnebexId);

            if (mainModel != null)
            {
                // The operation is keyed by this action, and both handlers remove it by the same
                // key.
                mainModel.AddOperation(this, LocalizationManager.Instance.LoadString("LoadingSites"));
            }
        }

        void LiveTreeService_RequestFailed(object sender, RequestFailedEventArgs e)
        {
            MasterViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            // A new delegate for the same method and target compares equal, so this removes the
            // earlier subscription and each request is handled once.
            LiveTreeService.RequestSitesCompleted -= new EventHandler<RequestLiveSitesAsyncEventArgs>(LiveTreeService_RequestSitesCompleted);
            LiveTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestFailed);

            if (mainModel != null)
            {
                mainModel.RemoveOperation(this);
                // The error text is looked up from the failure's result code.
                mainModel.AddError(LocalizationManager.Instance.LoadErrorString(e.Result));
            }
        }

        void LiveTreeService_RequestSitesCompleted(object sender, RequestLiveSitesAsyncEventArgs e)
        {
            MasterViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            LiveTreeService.RequestSitesCompleted -= new EventHandler<RequestLiveSitesAsyncEventArgs>(LiveTreeService_RequestSitesCompleted);
            LiveTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestFailed);

            if (_liveRoot != null)
            {
                // Clearing first makes a repeated load replace the sites instead of appending to
                // them.
                _liveRoot.LiveTreeSites.Clear();

                foreach (LiveSite site in e.Sites)
                {
                    _liveRoot.LiveTreeSites.Add(site);
                }
            }

            if (mainModel != null)
            {
                mainModel.RemoveOperation(this);
            }
        }
    }
}
