/*
 * Toggles the TreeViewItem of a playback site and, when a collapsed site with no databases is
 * opened, asks PlaybackTreeService for that site's databases. The completion handler is attached
 * from OnAttached until OnDetaching, so every attached site node hears every reply. The handler
 * matches e.SiteID against its own site and applies the update through PostToUiThread.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Services.PlaybackTree;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    /// <summary>
    /// Action that expands or collapse the parent playback site TreeViewItem when invoked.
    /// It will get the databases (devices databases) if its list is empty when the site is expanded.
    /// </summary>
    public class ExpandCollapsePlaybackSiteAction : TriggerAction<Panel>
    {
        /// <summary>
        /// PlaybackSite bound to the panel at the latest Invoke; its ID decides which replies apply
        /// here.
        /// </summary>
        private PlaybackSite _playbackSite;

        protected override void OnAttached()
        {
            base.OnAttached();
            PlaybackTreeService.RequestPlaybackDatabasesCompleted += new EventHandler<RequestPlaybackSiteDatabasesAsyncEventArgs>(OnRequestPlaybackDatabasesCompleted);
        }

        protected override void Invoke(object parameter)
        {
            var item = AssociatedObject.FindAncestor<TreeViewItem>();
            _playbackSite = AssociatedObject.DataContext as PlaybackSite;

            if (item != null)
            {
                // An empty Databases list marks a site that is not loaded yet; a filled list is
                // reused on every later open.
                if (item.IsExpanded == false &&
                    _playbackSite.Databases.Count == 0)
                {
                    // Traverse the tree
                    PlaybackTreeService.RequestPlaybackDatabasesAsynchronous(_playbackSite.ID);
                }

                // Toggles the item, so one action both opens and closes the node.
                item.IsExpanded = !item.IsExpanded;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            PlaybackTreeService.RequestPlaybackDatabasesCompleted -= new EventHandler<RequestPlaybackSiteDatabasesAsyncEventArgs>(OnRequestPlaybackDatabasesCompleted);
        }

        void OnRequestPlaybackDatabasesCompleted(object sender, RequestPlaybackSiteDatabasesAsyncEventArgs e)
        {
            global::System.Windows.Threading.Execute.Instance.PostToUiThread((param) =>
            {
                if (_playbackSite != null)
                {
                    // With sites 1 and 2 both attached, a reply for site 2 is ignored by the node
                    // for site 1 and fills only site 2.
                    if (_playbackSite.ID == e.SiteID)
                    {
                        _playbackSite.Databases.Clear();
                        foreach (Database database in e.Databases)
                        {
                            _playbackSite.Databases.Add(database);
                        }
                    }
                }
            }, null);
        }
    }
}
