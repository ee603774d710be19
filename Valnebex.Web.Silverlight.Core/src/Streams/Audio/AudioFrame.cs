/*
 * A stream frame that also carries the audio sample rate.
 */
namespace Valnebex.Web.Silverlight.Core.Streams.Audio
{
    public class AudioFrame : Frame
    {
        public int SampleRate { get; set; }
    }
}
