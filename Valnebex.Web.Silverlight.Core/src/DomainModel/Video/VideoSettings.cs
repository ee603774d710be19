/*
 * Process-wide video display options exposed through a lazily created singleton reached via
 * Intance. Every option except ForceFlags raises change notification when set, so bound views
 * follow changes. Destroy clears the singleton under the same lock, and the next Intance call then
 * builds a fresh instance with default values.
 */
using System;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Video
{
    public class VideoSettings : NotifyPropertyChangedBase
    {
        /// <summary>
        /// 300 seconds; used as the default for QuickPlaybackSecondsBack.
        /// </summary>
        private const int FIVE_MINUTES = 300;

        private bool _bMaintainAspectRatio = true;
        private int _nVideoSize = 1;
        private int _nQuickPlaybackSecondsBack = FIVE_MINUTES;
        private UInt64 _nForceFlags;
        private bool _bDisplayStreamStatistics;

        //add for overlay Ptz controls
        private bool _bOverlayPtzControls = false;

        private bool _bAllowQuickPlaybackOnly = false;
        private bool _bAllowMenuBarControl = true;
        private bool _bAllowPlaybackOnScreenControl = false;

        /// <summary>
        /// Null until Intance is first read, and again after Destroy.
        /// </summary>
        private static VideoSettings s_Instance = null;

        public static readonly string MaintainAspectRatioCookieName = "Valnebex.Web.Silverlight.MaintainAspectRatio";
        public static readonly string DisplayStreamStatisticsCookieName = "Valnebex.Web.Silverlight.DisplayStreamStatistics";

        public static VideoSettings Intance
        {
            get
            {
                // Locking on the type object serializes the null check and creation. Two threads
                // reaching Intance together therefore still produce a single instance, and Destroy
                // takes the same lock.
                lock(typeof(VideoSettings))
                {
                    if (s_Instance == null)
                    {
                        s_Instance = new VideoSettings();
                    }
                    
                    return s_Instance;
                }
            }
        }

        public bool MaintainAspectRatio
        {
            get { return _bMaintainAspectRatio; }
            set { _bMaintainAspectRatio = value; OnPropertyChanged("MaintainAspectRatio"); }
        }
        public bool DisplayStreamStatistics
        {
            get { return _bDisplayStreamStatistics; }
            set { _bDisplayStreamStatistics = value; OnPropertyChanged("DisplayStreamStatistics"); }
        }

        public bool OverlayPtzControls
        {
            get { return _bOverlayPtzControls; }
            set { _bOverlayPtzControls = value; OnPropertyChanged("OverlayPtzControls"); }
        }

        public bool AllowQuickPlaybackOnly
        {
            get { return _bAllowQuickPlaybackOnly; }
            set { _bAllowQuickPlaybackOnly = value; OnPropertyChanged("AllowQuickPlaybackOnly"); }
        }

        public int QuickPlaybackSecondsBack
        {
            get { return _nQuickPlaybackSecondsBack; }
            set { _nQuickPlaybackSecondsBack = value; OnPropertyChanged("QuickPlaybackSecondsBack"); }
        }

        public bool AllowMenuBarControl
        {
            get { return _bAllowMenuBarControl; }
            set { _bAllowMenuBarControl = value; OnPropertyChanged("AllowMenuBarControl"); }
        }

        public bool AllowPlaybackOnScreenControl
        {
            get { return _bAllowPlaybackOnScreenControl; }
            set { _bAllowPlaybackOnScreenControl = value; OnPropertyChanged("AllowPlaybackOnScreenControl"); }
        }

        public int VideoSize
        {
            get { return _nVideoSize; }
            set { _nVideoSize = value; OnPropertyChanged("VideoSize"); }
        }

        public UInt64 ForceFlags
        {
            get { return _nForceFlags; }
            // Unlike the other options, setting ForceFlags raises no change notification.
            set { _nForceFlags = value; }
        }

        public void Destroy()
        {
            lock (typeof(VideoSettings))
            {
                // Objects that already hold the old instance, for example through
                // PlaybackCamera.VideoSettings, keep it. Only later Intance calls see the new one,
                // whose options are back at their defaults.
                s_Instance = null;
            }
        }
    }
}
