namespace Valnebex.Web.Silverlight.Core.Streams.Video
{
    /// <summary>
    /// The base class for video activation params
    /// </summary>
    public abstract class VideoActivateParams
    {
        /// <summary>
        /// c'tor
        /// </summary>
        protected VideoActivateParams()
        {
        }
    }

    /// <summary>
    /// Specific params for a live stream
    /// </summary>
    public sealed class LiveVideoActivateParams : VideoActivateParams
    {
        /// <summary>
        /// The quality of the video
        /// </summary>
        public ulong Quality { get; set; }
        
        /// <summary>
        /// The mode of the video
        /// </summary>
        public ulong Mode { get; set; }

        /// <summary>
        /// The fps of the video
        /// </summary>
        public ulong FPS { get; set; }

        /// <summary>
        /// Force mode of the video
        /// </summary>
        public ulong Force { get; set; }

        /// <summary>
        /// c' tor
        /// </summary>
        public LiveVideoActivateParams()
        {
        }
    }

    /// <summary>
    /// Specific params for a playback stream
    /// </summary>
    public sealed class PlaybackVideoActivateParams : VideoActivateParams
    {
        /// <summary>
        /// The uri of the playback assistant
        /// </summary>
        public string AssistantUri { get; set; }

        /// <summary>
        /// The initial time of the video
        /// </summary>
        public System.DateTime InitTime { get; set; }

        /// <summary>
        /// c'tor
        /// </summary>
        public PlaybackVideoActivateParams()
        {
        }
    }
}
