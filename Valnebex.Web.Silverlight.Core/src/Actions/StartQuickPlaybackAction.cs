/*
 * Turns a time-selection placeholder into a running playback item. It reads the
 * PlaybackDeviceWaitingForTimeSelection from the button's data context. It builds a PlaybackGroup
 * when a microphone is attached, or a single PlaybackCamera otherwise, and sets the start time
 * SecondsBack before the source's last frame. The item is then added to the VideoMatrix chosen by
 * VideoMatrixName. Live sources are copied field by field into new playback objects; in the group
 * path, existing playback objects are reused as they are.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Controls;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    public class StartQuickPlaybackAction : TriggerAction<Button>
    {
        /// <summary>
        /// 300 seconds is the registered default for SecondsBack.
        /// </summary>
        private static int FIVE_MINUTES = 300;
        /// <summary>
        /// This must stay below FIVE_MINUTES and above SecondsBackProperty, because static
        /// initializers run in source order and the registration reads both values.
        /// </summary>
        private static Type s_thisType = typeof(StartQuickPlaybackAction);

        public static readonly DependencyProperty SecondsBackProperty
           = DependencyProperty.Register("SecondsBack",
                                         typeof(int),
                                         s_thisType,
                                         new PropertyMetadata(FIVE_MINUTES));

        public int SecondsBack 
        { 
            get { return (int)GetValue(SecondsBackProperty); } 
            set { SetValue(SecondsBackProperty, value); } 
        }
        /// <summary>
        /// This is passed to FindVideoMatrix to pick which matrix receives the new item.
        /// </summary>
        public string VideoMatrixName { get; set; }
        #region Protected Methods
        protected override void Invoke(object parameter)
        {
            DateTime selectedTime;
            Object playbackObject = null;
            string deviceUri = string.Empty;
            string deviceAssistanName = string.Empty;
            // Starts as the current time. It keeps that value only in the group path when the
            // camera source is neither a LiveDevice nor a PlaybackCamera, which gives a start time
            // SecondsBack before now.
            DateTime? lastFrameTime = new DateTime?(DateTime.Now);
            string deviceSiteName = string.Empty;
            string deviceName = string.Empty;
            
            PlaybackDeviceWaitingForTimeSelection device = AssociatedObject.DataContext as PlaybackDeviceWaitingForTimeSelection;

            if (device == null)
            {
                return;
            }

            // An attached microphone selects the group path; without one, only a camera is built.
            if(device.AttachedMicrophone != null)
            {
                // create playback group
                PlaybackGroup playbackGroup = new PlaybackGroup { Camera = new PlaybackCamera(), Microphone = new PlaybackMicrophone() };

                if(device.SourceDevice is LiveDevice)
                {
                    // Live sources give no assistant name, so it is left empty.
                    playbackGroup.Camera.AssistantName = string.Empty;
                    playbackGroup.Camera.SiteName = ((LiveDevice)device.SourceDevice).SiteName;
                    playbackGroup.Camera.Name = ((LiveDevice)device.SourceDevice).Name;
                    playbackGroup.Camera.Uri = ((LiveDevice)device.SourceDevice).Uri;
                    lastFrameTime = ((LiveDevice)device.SourceDevice).LastFrameTime;
                }
                else if(device.SourceDevice is PlaybackCamera)
                {
                    // The existing PlaybackCamera instance goes into the group uncopied, and its
                    // own InitTime is not changed here.
                    playbackGroup.Camera = device.SourceDevice as PlaybackCamera;
                    lastFrameTime = ((PlaybackCamera)device.SourceDevice).LastFrameTime;
                }

                if (device.AttachedMicrophone is LiveDevice)
                {
                    playbackGroup.Microphone.AssistantName = string.Empty;
                    playbackGroup.Microphone.SiteName = ((LiveDevice)device.AttachedMicrophone).SiteName;
                    playbackGroup.Microphone.Name = ((LiveDevice)device.AttachedMicrophone).Name;
                    playbackGroup.Microphone.Uri = ((LiveDevice)device.AttachedMicrophone).Uri;
                }
                else 
                {
                    // The cast uses as, so a microphone that is neither a LiveDevice nor a
                    // PlaybackMicrophone leaves the group's Microphone null.
                    playbackGroup.Microphone = device.AttachedMicrophone as PlaybackMicrophone;
                }
              
                // Example: a last frame at 12:00:00 with SecondsBack 300 gives an InitTime of
                // 11:55:00. A null last frame starts at the current time with no offset.
                if (lastFrameTime.HasValue)
                {
                    playbackGroup.InitTime = lastFrameTime.Value.AddSeconds(-SecondsBack);
                }
                else
                {
                    playbackGroup.InitTime = DateTime.Now;
                }

                playbackObject = playbackGroup;
            }
            else
            {
                // The single path accepts a LiveDevice or a PlaybackDevice source; anything else
                // ends the action before the matrix lookup.
                if(device.SourceDevice is LiveDevice)
                {
                    deviceUri = ((LiveDevice)device.SourceDevice).Uri;
                    deviceAssistanName = string.Empty;
                    deviceSiteName = ((LiveDevice)device.SourceDevice).SiteName;
                    deviceName = ((LiveDevice)device.SourceDevice).Name;
                    lastFrameTime = ((LiveDevice)device.SourceDevice).LastFrameTime;
                }
                else if (device.SourceDevice is PlaybackDevice)
                {
                    deviceUri = ((PlaybackDevice)device.SourceDevice).Uri;
                    deviceAssistanName = string.Empty;
                    deviceSiteName = ((PlaybackDevice)device.SourceDevice).SiteName;
                    deviceName = ((PlaybackDevice)device.SourceDevice).Name;
                    lastFrameTime = ((PlaybackDevice)device.SourceDevice).LastFrameTime;
                }
                else
                {
                    // Returning here adds nothing to any matrix.
                    return;
                }

                if (lastFrameTime.HasValue)
                {
                    selectedTime = lastFrameTime.Value.AddSeconds(-SecondsBack);
                }
                else
                {
                    // As in the group path, a missing last frame time means starting now rather
                    // than SecondsBack earlier.
                    selectedTime = DateTime.Now;
                }

                // A new camera is always built here, even when the source is already a
                // PlaybackDevice, unlike the group path which reuses it.
                PlaybackCamera playbackCamera = new PlaybackCamera { AssistantName = deviceAssistanName, Uri = deviceUri, InitTime = selectedTime, SiteName = deviceSiteName, Name = deviceName };
                playbackObject = playbackCamera;
            }

            // The matrix is looked up after the object is built; if none is found, the built
            // object is dropped.
            VideoMatrix videoMatrix = VisualHelpers.FindVideoMatrix(this.AssociatedObject, this.VideoMatrixName);
            if (videoMatrix == null)
            {
                return;
            }

            videoMatrix.AddItem(playbackObject);
        }
        #endregion
    }
}
