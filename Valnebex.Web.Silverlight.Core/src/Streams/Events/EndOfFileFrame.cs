/*
 * A sealed frame that marks the end of a file and is tagged with a context ID.
 */
namespace Valnebex.Web.Silverlight.Core.Streams.Events
{
    public sealed class EndOfFileFrame : Frame
    {
        public ulong ContextID { get; set; }
    }
}
