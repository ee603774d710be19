/*
 * Toggles pause and resume for the playback device or group bound to the element. It reads the
 * paused flag before flipping it and converts the item's stored PlaybackSpeed into a step and a
 * percent. It then resumes at that speed when the item was paused, or pauses the stream, through
 * StreamsManager.
 */
using System.Windows;
using System.Windows.Controls;

using Valnebex.Web.Silverlight.Core.Controls;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Streams;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    /// <summary>
    ///     This action allows start and resume player style playbackmodes
    /// </summary>
     public class StartStopPlayAction : TriggerAction<FrameworkElement>
    {
         #region Protected Methods
         protected override void Invoke(object parameter)
         {
             // Local definitions
             int playStep = 0;
             uint playSpeed = 0;
             // For any other data context this stays false, so the action always sends a pause
             // request.
             bool previousState = false; // false is not set
             PlaybackGroup pbLiveGroup = null;
             PlaybackDevice pbLiveDevice = null;
             StreamsManager streamsManager = StreamsManager.Instance;

             if (this.AssociatedObject.DataContext is PlaybackDevice)
             {
                 pbLiveDevice = this.AssociatedObject.DataContext as PlaybackDevice;
                 previousState = pbLiveDevice.IsPaused;

                 // The speed comes from the model, so resuming restores the speed last set by
                 // ChangePlaybackSpeedAction.
                 playStep = PlaybackSpeedUtil.PlaybackSpeedEnumToPlayStep(pbLiveDevice.PlaybackSpeed);
                 playSpeed = PlaybackSpeedUtil.PlaybackSpeedEnumToSpeedPercent(pbLiveDevice.PlaybackSpeed);

                 // toggle the playback status
                 pbLiveDevice.IsPaused = !pbLiveDevice.IsPaused;
             }
             else if (this.AssociatedObject.DataContext is PlaybackGroup)
             {
                 pbLiveGroup = this.AssociatedObject.DataContext as PlaybackGroup;
                 previousState = pbLiveGroup.IsPaused;

                 playStep = PlaybackSpeedUtil.PlaybackSpeedEnumToPlayStep(pbLiveGroup.PlaybackSpeed);
                 playSpeed = PlaybackSpeedUtil.PlaybackSpeedEnumToSpeedPercent(pbLiveGroup.PlaybackSpeed);

                 // toggle the playback status
                 pbLiveGroup.IsPaused = !pbLiveGroup.IsPaused;
             }
            
             // SetPlayBackSpeed with every toggle to track the speed state
             if (previousState)
             {
                 streamsManager.RequestChangePlaybackSpeed(this.AssociatedObject.DataContext, playStep, playSpeed);
             }
             else 
             {
                 streamsManager.RequestPausePlayback(this.AssociatedObject.DataContext);
             }

         }
         #endregion
    }
}
