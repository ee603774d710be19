/*
 * Fetches the playback site list once the control has loaded and exposes it as the bindable
 * PlaybackSites property. PlaybackTreeService runs the request asynchronously, and the completion
 * handler copies the sites from the event arguments. Until that reply arrives, PlaybackSites keeps
 * its default of null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Valnebex.Web.Silverlight.Core.DomainModel.PTZ;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.Services.PlaybackTree;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    public class PlaybackTimeSelectionController : DeviceController
    {
        #region Public Properties
        public PlaybackSiteCollection PlaybackSites
        {
            get
            {
                return (PlaybackSiteCollection)GetValue(PlaybackSitesProperty);
            }
            set
            {
                SetValue(PlaybackSitesProperty, value);
            }
        }
        #endregion
		
		#region Constructors
		public PlaybackTimeSelectionController()
        {
            Loaded += new RoutedEventHandler(OnLoaded);
        }
        #endregion
		
		#region Event Handlers
		private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached before the request starts, so the completion event is
            // already being listened to when the reply arrives.
            PlaybackTreeService.RequestPlaybackSitesCompleted += new EventHandler<RequestPlaybackTreeSitesAsyncEventArgs>(OnRequestPlaybackSitesCompleted);
            PlaybackTreeService.RequestPlaybackSitesAsynchronous();
        }
        #endregion
		
		#region Asynchronous WCF Call Callbacks
		private void OnRequestPlaybackSitesCompleted(object sender, RequestPlaybackTreeSitesAsyncEventArgs e)
        {
            // Assigning through the dependency property notifies anything bound to PlaybackSites.
            PlaybackSites = e.PlaybackSites;
        }
        #endregion
		
		
        #region Static Properties

        /// <summary>
        /// This comes before PlaybackSitesProperty because static initializers run in text order.
        /// Placed after it, Register would receive a null owner type.
        /// </summary>
        private static System.Type s_thisType = typeof(PlaybackTimeSelectionController);

        /// <summary>
        /// Identifies the PlaybackSites dependency property.
        /// </summary>
        /// <returns>The identifier for the PlaybackSites dependency property.</returns>
        public static readonly DependencyProperty PlaybackSitesProperty =
            DependencyProperty.Register("PlaybackSites", typeof(PlaybackSiteCollection), s_thisType, new PropertyMetadata(null));
        #endregion
    }
}
