/*
 * Puts a time-selection placeholder at the matrix position of a playback tile. It finds the
 * VideoMatrix and the index of the button's data context, then adds a
 * PlaybackDeviceWaitingForTimeSelection seeded with the device's last frame time. For a
 * PlaybackGroup the camera becomes the source and the microphone is carried along.
 * StartQuickPlaybackAction can then rebuild a group from the placeholder.
 */
using System.Windows;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Controls;

namespace Valnebex.Web.Silverlight.Core.Actions
{
     /// <summary>
    ///     This action allows changing the playback time of a specific stream
    /// </summary>
    public class ChangePlaybackTimeAction : TriggerAction<Button>
    {
        #region Protected Methods

        protected override void Invoke(object parameter)
        {
            int itemIndex = -1;
            VideoMatrix videoMatrix = null;
            PlaybackGroup playbackGroup = null;
            PlaybackDevice playbackDevice = null;

            videoMatrix = VisualHelpers.FindVideoMatrix(this.AssociatedObject);
            if (videoMatrix == null)
            {
                return;
            }

            // Get the itemIndex of the selected item
            itemIndex = videoMatrix.FindIndexForItem(((FrameworkElement)AssociatedObject).DataContext);
            // A negative index means the data context is not in this matrix, so nothing is added.
            if (itemIndex < 0)
            {
                return;
            }

            if (((FrameworkElement)AssociatedObject).DataContext is PlaybackDevice)
            {
                playbackDevice = ((FrameworkElement)AssociatedObject).DataContext as PlaybackDevice;

                // The placeholder keeps the original device as SourceDevice, which
                // StartQuickPlaybackAction uses to build the new playback item.
                PlaybackDeviceWaitingForTimeSelection itemWTS = new PlaybackDeviceWaitingForTimeSelection { SourceDevice = playbackDevice, TxName = playbackDevice.AssistantName, SelectedTime = playbackDevice.LastFrameTime };
                // The placeholder is added at the index found above, tying it to the clicked
                // item's slot.
                videoMatrix.AddItem(itemWTS, itemIndex);
            }
            else if (((FrameworkElement)AssociatedObject).DataContext is PlaybackGroup)
            {
                playbackGroup = ((FrameworkElement)AssociatedObject).DataContext as PlaybackGroup;

                // Camera is read directly here, so the group must have a camera. The microphone
                // goes into AttachedMicrophone, which later selects the group path.
                PlaybackDeviceWaitingForTimeSelection itemWTS = new PlaybackDeviceWaitingForTimeSelection { SourceDevice = playbackGroup.Camera,  AttachedMicrophone = playbackGroup.Microphone, TxName = playbackGroup.Camera.AssistantName, SelectedTime = playbackGroup.Camera.LastFrameTime };
                videoMatrix.AddItem(itemWTS, itemIndex);
            }
        }

        #endregion
    }
}
