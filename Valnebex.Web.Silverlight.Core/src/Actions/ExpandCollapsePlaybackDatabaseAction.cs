/*
 * Toggles the TreeViewItem of a playback database and, when a collapsed database with no TxSites
 * is opened, asks PlaybackTreeService for them. The completion handler stays attached from
 * OnAttached until OnDetaching, so every attached instance hears every reply. The handler
 * therefore checks the database ID before replacing the TxSites, and it makes the update through
 * PostToUiThread.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Services.PlaybackTree;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    /// <summary>
    /// Action that expands or collapse the parent playback database TreeViewItem when invoked.
    /// It will get the TxSites (devices databases) if its list is empty when the database is expanded.
    /// </summary>
    public class ExpandCollapsePlaybackDatabaseAction : TriggerAction<Panel>
    {
        /// <summary>
        /// Database bound to the panel at the latest Invoke; its ID decides which replies apply
        /// here.
        /// </summary>
        private Database _playbackDatabase;

        protected override void OnAttached()
        {
            base.OnAttached();
            PlaybackTreeService.RequestPlaybackTxSitesCompleted += new EventHandler<RequestPlaybackTreeTxSitesAsyncEventArgs>(OnRequestPlaybackTxSitesCompleted);
        }

        protected override void Invoke(object parameter)
        {
            var item = AssociatedObject.FindAncestor<TreeViewItem>();
            _playbackDatabase = AssociatedObject.DataContext as Database;

            if (item != null)
            {
                if (item.IsExpanded == false &&
                    _playbackDatabase.TxSites.Count == 0)
                {
                    // Traverse the tree
                    PlaybackTreeService.RequestPlaybackTxSitesAsynchronous(_playbackDatabase.ID);
                }

                // Toggles the item, so the same action both opens and closes the node; the fetch
                // above happens only when opening.
                item.IsExpanded = !item.IsExpanded;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            PlaybackTreeService.RequestPlaybackTxSitesCompleted -= new EventHandler<RequestPlaybackTreeTxSitesAsyncEventArgs>(OnRequestPlaybackTxSitesCompleted);
        }

        void OnRequestPlaybackTxSitesCompleted(object sender, RequestPlaybackTreeTxSitesAsyncEventArgs e)
        {
            global::System.Windows.Threading.Execute.Instance.PostToUiThread((param) =>
            {
                if (_playbackDatabase != null)
                {
                    // Matches the reply to this node: when several databases are shown, a reply
                    // for database 5 is skipped by every node whose ID is not 5.
                    if (_playbackDatabase.ID == e.DatabaseID)
                    {
                        _playbackDatabase.TxSites.Clear();
                        foreach (TxSite txSite in e.TxSites)
                        {
                            _playbackDatabase.TxSites.Add(txSite);
                        }
                    }
                }
            }, null);
        }
    }
}
