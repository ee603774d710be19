/*
 * Finds a playback site whose name or URI equals Site by always requesting the full list from the
 * static PlaybackTreeService and answering the caller once. Handlers are attached for each request
 * and removed when the reply or failure arrives. A failure and a list without a match both produce
 * null.
 */
using System;
using System.Linq.Expressions;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.PlaybackTree;

namespace Valnebex.Web.Silverlight.Core.Utilities.Search
{
    public class PlaybackSearch
    {
        public delegate void PlaybackSearchCompletedEventHandler(PlaybackSite playbackSite);
        private PlaybackSearchCompletedEventHandler _handler;

        public string Site { get; set; }

        public void RequestFindPlaybackSite(PlaybackSearchCompletedEventHandler replyHandler)
        {
            // Attaching the handlers before sending the request means even an immediate reply or
            // failure is seen.
            _handler = replyHandler;
            PlaybackTreeService.RequestFailed += new EventHandler<RequestFailedEventArgs>(PlaybackTreeService_RequestFailed);
            PlaybackTreeService.RequestPlaybackSitesCompleted += new EventHandler<RequestPlaybackTreeSitesAsyncEventArgs>(PlaybackTreeService_RequestPlaybackSitesCompleted);
            PlaybackTreeService.RequestPlaybackSitesAsynchronous();
            return;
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
            // Detaching with new delegates works because delegate equality compares target and
            // method. It happens before the handler runs, so that handler can start a new search
            // that attaches afresh.
            PlaybackTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(PlaybackTreeService_RequestFailed);
            PlaybackTreeService.RequestPlaybackSitesCompleted -= new EventHandler<RequestPlaybackTreeSitesAsyncEventArgs>(PlaybackTreeService_RequestPlaybackSitesCompleted);

            if (playbackSites != null)
            {
                foreach (var playbackSite in playbackSites)
                {
                    // The first site in list order whose name or URI equals Site wins, and the
                    // handler is checked for null before it is called.
                    if (playbackSite.Name.Equals(Site) || playbackSite.Uri.Equals(Site))
                    {
                        if (_handler != null)
                        {
                            _handler(playbackSite);
                        }

                        return;
                    }
                }
            }

            if (_handler != null)
            {
                _handler(null);
            }
        }
    }
}
