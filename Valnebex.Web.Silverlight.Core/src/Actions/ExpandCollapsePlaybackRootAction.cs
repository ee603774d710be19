/*
 * Toggles the Playback root TreeViewItem and, when the collapsed root has no playback sites, asks
 * PlaybackTreeService for them. The completion handler stays attached from OnAttached until
 * OnDetaching, and the update runs through PostToUiThread. Unlike the other playback actions, this
 * one has no ID check, so every reply replaces the root's PlaybackSites.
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
    /// Action that expands or collapse the Playback root TreeViewItem when invoked.
    /// It will get the Playback collections of devices/databases when the Playback root is expanded.
    /// </summary>
    public class ExpandCollapsePlaybackRootAction : TriggerAction<Panel>
    {
        /// <summary>
        /// PlaybackRoot bound to the panel at the latest Invoke, refilled by each completion.
        /// </summary>
        private PlaybackRoot _playbackRoot;

        protected override void OnAttached()
        {
            base.OnAttached();
            PlaybackTreeService.RequestPlaybackSitesCompleted += new EventHandler<RequestPlaybackTreeSitesAsyncEventArgs>(OnRequestPlaybackSitesCompleted);
        }

        protected override void Invoke(object parameter)
        {
            var item = AssociatedObject.FindAncestor<TreeViewItem>();
            _playbackRoot = AssociatedObject.DataContext as PlaybackRoot;

            if (item != null)
            {
                // Fetches only when opening a root whose site list is empty; later toggles reuse
                // the sites already loaded.
                if (item.IsExpanded == false &&
                    _playbackRoot.PlaybackSites.Count == 0)
                {
                    // Traverse the tree
                    PlaybackTreeService.RequestPlaybackSitesAsynchronous();
                }

                item.IsExpanded = !item.IsExpanded;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // A new delegate for the same method on this instance compares equal, so this removes
            // the static subscription made in OnAttached.
            PlaybackTreeService.RequestPlaybackSitesCompleted -= new EventHandler<RequestPlaybackTreeSitesAsyncEventArgs>(OnRequestPlaybackSitesCompleted);
        }

        void OnRequestPlaybackSitesCompleted(object sender, RequestPlaybackTreeSitesAsyncEventArgs e)
        {
            global::System.Windows.Threading.Execute.Instance.PostToUiThread((param) =>
            {
                if (_playbackRoot != null)
                {
                    // Clearing and then adding replaces the sites as a whole instead of appending
                    // duplicates.
                    _playbackRoot.PlaybackSites.Clear();
                    foreach (PlaybackSite playbackSite in e.PlaybackSites)
                    {
                        _playbackRoot.PlaybackSites.Add(playbackSite);
                    }
                }
            }, null);
        }
    }
}
