using System.Collections.Generic;

namespace Valnebex.Web.Silverlight.Core.Services.Ack
{
    /// <summary>
    /// Keeps the frame acknowledgements of the session's streams: a stream context is registered
    /// while its stream shows frames, and every displayed frame that needs an ack reports how many
    /// frames of that context still wait to be shown. The server side of the acknowledgement is
    /// not part of this client, so the counts stay here.
    /// </summary>
    public class StreamsAckManagementService
    {
        private static StreamsAckManagementService _instance;
        private static readonly object _instanceLock = new object();

        // context id -> { frames displayed, frames pending at the last displayed one }
        private readonly Dictionary<ulong, ulong[]> _registeredStreams = new Dictionary<ulong, ulong[]>();

        public static StreamsAckManagementService Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new StreamsAckManagementService();
                    }
                    return _instance;
                }
            }
        }

        public static void Destroy()
        {
            lock (_instanceLock)
            {
                _instance = null;
            }
        }

        public string SessionValnebexId { get; private set; }

        public void LoadRegisteredStreams(string valnebexId)
        {
            SessionValnebexId = valnebexId;
        }

        public void Register(ulong contextId)
        {
            lock (_registeredStreams)
            {
                if (!_registeredStreams.ContainsKey(contextId))
                {
                    _registeredStreams[contextId] = new ulong[2];
                }
            }
        }

        public void Unregister(ulong contextId)
        {
            lock (_registeredStreams)
            {
                _registeredStreams.Remove(contextId);
            }
        }

        public void HandleNewDisplayedFrame(ulong contextId, ulong pendingFrames)
        {
            lock (_registeredStreams)
            {
                ulong[] counts;
                if (_registeredStreams.TryGetValue(contextId, out counts))
                {
                    counts[0]++;
                    counts[1] = pendingFrames;
                }
            }
        }
    }
}
