/*
 * Toggles the TreeViewItem of a playback TxSite and, when a collapsed TxSite with no devices is
 * opened, asks PlaybackTreeService for its devices. The completion handler lives from OnAttached
 * until OnDetaching, so all attached TxSite nodes receive each reply. Each node keeps only a reply
 * whose TxSiteID matches its own and applies it through PostToUiThread.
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
    /// Action that expands or collapse the parent playback Tx site TreeViewItem when invoked.
    /// It will get the devices if its list is empty when the Tx site is expanded.
    /// </summary>
    public class ExpandCollapsePlaybackTxSiteAction : TriggerAction<Panel>
    {
        /// <summary>
        /// TxSite bound to the panel at the latest Invoke; its ID decides which replies apply here.
        /// </summary>
        private TxSite _playbackTxSite;

        protected override void OnAttached()
        {
            base.OnAttached();
            PlaybackTreeService.RequestPlaybackDevicesCompleted += new EventHandler<RequestPlaybackTreeDevicesAsyncEventArgs>(OnRequestPlaybackDevicesCompleted);
        }

        protected override void Invoke(object parameter)
        {
            var item = AssociatedObject.FindAncestor<TreeViewItem>();
            _playbackTxSite = AssociatedObject.DataContext as TxSite;

            if (item != null)
            {
                // Requests devices only when opening an empty TxSite; the toggle below runs in
                // either case.
                if (item.IsExpanded == false &&
                    _playbackTxSite.Devices.Count == 0)
                {
                    // Traverse the tree
                    PlaybackTreeService.RequestPlaybackDevicesAsynchronous(_playbackTxSite.ID);
                }

                item.IsExpanded = !item.IsExpanded;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            PlaybackTreeService.RequestPlaybackDevicesCompleted -= new EventHandler<RequestPlaybackTreeDevicesAsyncEventArgs>(OnRequestPlaybackDevicesCompleted);
        }

        void OnRequestPlaybackDevicesCompleted(object sender, RequestPlaybackTreeDevicesAsyncEventArgs e)
        {
            // The collection change is queued through PostToUiThread rather than made directly in
            // the event callback.
            global::System.Windows.Threading.Execute.Instance.PostToUiThread((param) =>
            {
                if (_playbackTxSite != null)
                {
                    if (_playbackTxSite.ID == e.TxSiteID)
                    {
                        // Clearing first makes the reply replace the device list, so a repeated
                        // reply does not duplicate devices.
                        _playbackTxSite.Devices.Clear();
                        foreach (PlaybackDevice device in e.Devices)
                        {
                            _playbackTxSite.Devices.Add(device);
                        }
                    }
                }
            }, null);
        }
    }
}
