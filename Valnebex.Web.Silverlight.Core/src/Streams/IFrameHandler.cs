/*
 * Callback contract for a stream consumer. GetContextIds reports which stream contexts the handler
 * covers. Each OnEvent method reports a stream condition for one context id, such as an end of
 * file, chunk or stream, a missing record, an unsupported resolution or format, or an unauthorized
 * action. Decoded video and audio frames arrive as raw bytes with a timestamp.
 */
using System;
using System.Collections.Generic;


using Valnebex.Web.Silverlight.Core.DomainModel;

namespace Valnebex.Web.Silverlight.Core.Streams
{
    public interface IFrameHandler
    {
        IEnumerable<ulong> GetContextIds();
        void OnEventEndOfFile(ulong nContextId);
        void OnEventEndOfPlaybackChunk(ulong nContextId);
        void OnEventEndOfStream(ulong nContextId);
        void OnEventNoPlaybackRecord(ulong nContextId);
        void OnEventUnsupportedResolution(ulong nContextId);
        void OnEventUnsupportedFormat(ulong nContextId);
        void OnEventUnauthorizedAction(ulong nContextId);

        /// <summary>
        /// Frame callbacks carry no context id, unlike the event callbacks above. Video adds its
        /// format and pixel size, and audio adds its sample rate.
        /// </summary>
        void HandleNewVideoFrame(byte[] aFrameBytes, VideoFormat format, ulong timeStamp, int width, int height);
        void HandleNewAudioFrame(byte[] aFrameBytes, Int32 sampleRate, ulong timeStamp);
    }
}
