using System.Windows;

using Valnebex.Web.Silverlight.Core.DomainModel;

namespace Valnebex.Web.Silverlight.Core.Streams.Video
{
    /// <summary>
    /// A video frame received from a MediaSteamSource (or bytes of a video file) and
    /// ready to be consumed by a MediaElement
    /// </summary>
    public class VideoFrame : Frame
    {
        /// <summary>
        /// Retrieves or sets the width of this frame.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Retrieves or sets the height of this frame.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Retrieves or sets the video format of this frame.
        /// </summary>
        public VideoFormat VideoFormat { get; set; }
    }
}
