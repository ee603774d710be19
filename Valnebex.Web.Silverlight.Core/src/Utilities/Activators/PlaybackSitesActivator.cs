/*
 * Loads the list of playback sites from PlaybackTreeService into PlaybackRoot.PlaybackSites.
 * Activate attaches the completion and failure handlers, starts the request and shows a loading
 * operation. Either reply reaches HandleGetPlaybackSites, which detaches both handlers, refreshes
 * the list and reports the result.
 */
using System;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.PlaybackTree;
using System.Collections.Generic;

namespace Valnebex.Web.Silverlight.Core.Utilities.Activators
{

    //This activator get all The List of available playback sites
    // with all their details.
    public class PlaybackSitesActivator : Activator
    {
        public PlaybackRoot PlaybackRoot { get; set; }

        public override void Activate()
        {
            PlaybackTreeService.RequestFailed += new EventHandler<RequestFailedEventArgs>(PlaybackTreeService_RequestFailed);
            PlaybackTreeService.RequestPlaybackSitesCompleted += new EventHandler<RequestPlaybackTreeSitesAsyncEventArgs>(PlaybackTreeService_RequestPlaybackSitesCompleted);
            PlaybackTreeService.RequestPlaybackSitesAsynchronous();
            AddOperation(LocalizationManager.Instance.LoadString("LoadingSites"));
        }

        private void PlaybackTreeService_RequestPlaybackSitesCompleted(object sender, RequestPlaybackTreeSitesAsyncEventArgs e)
        {
            HandleGetPlaybackSites(true, e.PlaybackSites);
        }

        private void PlaybackTreeService_RequestFailed(object sender, RequestFailedEventArgs e)
        {
            HandleGetPlaybackSites(false, null);
        }

        private void HandleGetPlaybackSites(bool bResult, PlaybackSiteCollection playbackSites)
        {
            PlaybackTreeService.RequestFailed -= PlaybackTreeService_RequestFailed;
            PlaybackTreeService.RequestPlaybackSitesCompleted -= PlaybackTreeService_RequestPlaybackSitesCompleted;

            // Only a non-null result replaces the list, so a failure leaves the earlier sites in
            // place; a success with no collection still reports true.
            if (playbackSites != null)
            {
                // Clearing and refilling keeps the same collection object, so code already holding
                // PlaybackRoot.PlaybackSites sees the new sites.
                PlaybackRoot.PlaybackSites.Clear();

                foreach (PlaybackSite playbackSite in playbackSites)
                {
                    PlaybackRoot.PlaybackSites.Add(playbackSite);
                }
            }

            RemoveOperation();
            RaiseActivated(bResult);
        }
    }
}
