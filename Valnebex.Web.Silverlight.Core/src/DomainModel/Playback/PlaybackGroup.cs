/*
 * Pairs a playback camera and microphone with shared playback state: the paused flag, speed,
 * initial time and last frame time. IsPaused and PlaybackSpeed store their value inside a callback
 * posted to the UI thread. The other properties are set and notified directly on the calling
 * thread.
 */
using System;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.Behaviors;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Presentation;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    [ControllerDataTemplate("PlaybackControllerTemplate")]
    [DataTemplate("PlaybackGroupVideoTemplate")]
    public class PlaybackGroup : NotifyPropertyChangedBase
    {
        /// <summary>
        /// A new group starts paused at normal forward speed (Forward1).
        /// </summary>
        private bool _isPaused = true;
        /// <summary>
        /// Defaults to the local time at construction, taken from DateTime.Now.
        /// </summary>
        private DateTime _initTime = DateTime.Now;
        /// <summary>
        /// Null until a frame time is assigned.
        /// </summary>
        private DateTime? _lastFrameTime = null;
        private PlaybackSpeedEnum _playbackSpeed = PlaybackSpeedEnum.Forward1;
        private PlaybackCamera _playbackCamera;
        private PlaybackMicrophone _playbackMicrophone;

        public bool IsPaused
        {
            get { return _isPaused; }
            // The field is written only inside the posted callback, so reading IsPaused right
            // after setting it may still return the previous value.
            set { Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(delegate(object param0) { _isPaused = value; OnPropertyChanged("IsPaused"); }), null); }
        }

        public DateTime InitTime
        {
            get { return _initTime; }
            set { _initTime = value; OnPropertyChanged("InitTime"); }
        }

        public DateTime? LastFrameTime
        {
            get { return _lastFrameTime; }
            set { _lastFrameTime = value; OnPropertyChanged("LastFrameTime"); }
        }

        public PlaybackSpeedEnum PlaybackSpeed
        {
            get { return _playbackSpeed; }
            // Same deferred pattern as IsPaused: PlaybackSpeed keeps its old value until the
            // posted callback runs.
            set { Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(delegate(object param0) { _playbackSpeed = value; OnPropertyChanged("PlaybackSpeed"); }), null); }
        }

        public PlaybackCamera Camera
        {
            get { return _playbackCamera; }
            set { _playbackCamera = value; OnPropertyChanged("Camera"); }
        }

        public PlaybackMicrophone Microphone
        {
            get { return _playbackMicrophone; }
            set { _playbackMicrophone = value; OnPropertyChanged("Microphone"); }
        }
    }
}
