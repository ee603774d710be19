/*
 * Internal two-state flag for a playback stream. Playing is value 0, so it is the default.
 */
namespace Valnebex.Web.Silverlight.Core.Streams.Video
{
    enum PlaybackStreamState
    {
        Playing,
        Paused
    }
}
