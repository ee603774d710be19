/*
 * Builds a PlaybackCamera that starts a set number of seconds before a live camera's current
 * picture, and adds it to the application's video matrix. ActivateQuickPlaybackAction reuses the
 * SecondsBack dependency property of StartQuickPlaybackAction but replaces its Invoke with
 * QuickPlaybackActivator. The menu action uses the same helper. The activator finds the matrix by
 * scanning from the application's root visual, so where the clicked element sits in the tree does
 * not matter.
 */
using System;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.DomainModel;
using System.Windows;
using Valnebex.Web.Silverlight.Core.Interactivity;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.Controls;

namespace Valnebex.Web.Silverlight.Core.Actions
{
   // Summary:
    //      This class implement an action that allows activate quick playback and change current video matrix item
    //
    public class ActivateQuickPlaybackAction : StartQuickPlaybackAction
    {
        #region Protected Overridden Methods

        protected override void Invoke(object parameter)
        {
            // The data context is passed as the device without a type check; Activate returns
            // early when it is not a LiveCamera.
            new QuickPlaybackActivator().Activate(SecondsBack, AssociatedObject.DataContext, AssociatedObject);
        }
        #endregion
    }

    internal class QuickPlaybackActivator
    {
        public void Activate(int secondsBack, object device, FrameworkElement uiObject)
        {
            DateTime myTime;
            DateTime? deviceLastFrameTime = null;

            PlaybackCamera playbackCamera;
            string deviceUri, deviceAssistantName, siteName, cameraName;

            // The scan starts at Application.Current.RootVisual, so the first matching VideoMatrix
            // under the root is used.
            VideoMatrix videoMatrix = VisualHelpers.ScanForVideoMatrix(Application.Current.RootVisual);
            if (videoMatrix == null)
            {
                return;
            }

            LiveCamera liveCamera = device as LiveCamera;
            if (liveCamera == null)
            {
                return;
            }

            deviceUri = liveCamera.Uri;
            deviceAssistantName = string.Empty;
            siteName = liveCamera.SiteName;
            cameraName = liveCamera.Name;


            // The camera's last frame time is trusted only while its stream is active in the
            // matrix; otherwise deviceLastFrameTime stays null and the current time is used.
            if (videoMatrix.IsItemActive(liveCamera))
            {
                deviceLastFrameTime = liveCamera.LastFrameTime;         // if previous video stream exist, use the captured time
            }


            //It can be null, when the streaming video is not active in the video matrix.
            if (deviceLastFrameTime.HasValue)
            {
                // Example: a last frame at 10:00:00 with secondsBack 300 gives a start time of
                // 09:55:00.
                myTime = deviceLastFrameTime.Value.AddSeconds(-secondsBack);
            }
            else
            {
                // Rebuilding from Ticks keeps the local clock value but gives a DateTime with Kind
                // Unspecified rather than Local.
                myTime = new DateTime(DateTime.Now.Ticks).AddSeconds(-secondsBack);
            }

            playbackCamera = new PlaybackCamera { AssistantName = deviceAssistantName, Uri = deviceUri, InitTime = myTime, SiteName = siteName, Name = cameraName };

            // The live item is selected before the playback item is added, so the new item is
            // added while the source camera is the selection.
            videoMatrix.SelectedItem = device;
            videoMatrix.AddItem(playbackCamera);
        }
    }
}
