/*
 * Base type for stream frames, holding payload bytes, timestamp data, an acknowledgement flag and
 * a numeric ID.
 */
namespace Valnebex.Web.Silverlight.Core.Streams
{
    public abstract class Frame
    {
        private static uint _id;

        public uint ID { get; private set; }
        public byte[] FrameBytes { get; set; }
        public ulong Timestamp { get; set; }
        public long DiffFromLastTimestamp { get; set; }
        public bool IsAckNeeded { get; set; }

        public Frame() {
            // The counter is shared by all Frame subclasses. Locking on typeof(Frame) gives each
            // constructor call a distinct ID, starting at 1.
            lock (typeof(Frame)) {
                _id++;
                ID = _id;
            }
        }
    }
}
