/*
 * Opens a recorded stream in the "_videoMatrix" video matrix. The live device is resolved through
 * StreamActivator's live tree lookup. StartDevice then copies its name, Uri and site into a new
 * PlaybackCamera that starts at InitTime and carries an assistant site taken from PlaybackRoot.
 */
using System;
using System.Windows;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.Controls;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;

namespace Valnebex.Web.Silverlight.Core.Utilities.Activators
{
    public class PlaybackStreamActivator : StreamActivator
    {
        public DateTime InitTime { get; set; }
        public bool UseDifferentAssistant { get; set; }
        public PlaybackRoot PlaybackRoot { get; set; }
        public string AssistantSite { get; set; }

        public override void Activate()
        {
            LiveDevice liveDevice = FindLiveDevice();
            if (liveDevice == null)
            {
                RequestFindLiveDevice();
            }
            else
            {
                StartDevice(liveDevice);
            }
        }

        protected override void OnReplyFindLiveDevice(LiveDevice liveDevice)
        {
            if (liveDevice != null)
            {
                StartDevice(liveDevice);
            }
            else
            {
                RaiseActivated(false);
            }
        }

        private void StartDevice(LiveDevice liveDevice)
        {
            string sAssistantSite;
            // The playback site is matched by AssistantSite when UseDifferentAssistant is set, and
            // by Site otherwise. If none matches, the device's own SiteName is used. For example,
            // Site "North" with no playback site named or addressed "North" gives the device's
            // SiteName as AssistantName.
            var playbackSite = (UseDifferentAssistant) ? FindPlaybackSite(AssistantSite) : FindPlaybackSite(Site);
            sAssistantSite = playbackSite != null ? playbackSite.Name : liveDevice.SiteName;
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            var playbackCamera = new PlaybackCamera
            {
                AssistantName = sAssistantSite,
                InitTime = InitTime,
                Name = liveDevice.Name,
                Uri = liveDevice.Uri,
                SiteName = liveDevice.SiteName
            };
            // No check for an already shown item is made, so each call adds a new PlaybackCamera;
            // a negative Rect adds it without a position.
            if (Rect < 0)
            {
                videoMatrix.AddItem(playbackCamera);
            }
            else
            {
                videoMatrix.AddItem(playbackCamera, Rect);
            }
            RaiseActivated(true);
        }

        private PlaybackSite FindPlaybackSite(string sNameOrUri)
        {
            foreach (PlaybackSite playbackSite in PlaybackRoot.PlaybackSites)
            {
                // The first site whose Name or Uri equals the given string wins; null when none
                // does.
                if (playbackSite.Name.Equals(sNameOrUri) || playbackSite.Uri.Equals(sNameOrUri))
                {
                    return playbackSite;
                }
            }

            return null;
        }
    }
}
