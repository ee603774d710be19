/*
 * Contract for asking a playback source to change speed or to pause. Each call returns a bool
 * result for the request.
 */
using System;

using Valnebex.Web.Silverlight.Core.DomainModel.Playback;

namespace Valnebex.Web.Silverlight.Core.Streams.Video
{
    public interface IPlaybackManager
    {
         bool RequestChangePlaybackSpeed(int nPlayStep, UInt32 nPlaySpeed);
         bool RequestPausePlayback();
    }
}
