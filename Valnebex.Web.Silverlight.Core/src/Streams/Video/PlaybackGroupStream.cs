/*
 * Plays a recorded camera and microphone pair as one stream. It brings up both server-side streams
 * one after the other, feeds their frames into two media stream sources, and acknowledges the
 * frames it displays or drops. Activation is a chain of asynchronous replies. Activate asks for
 * camera masking, and OnReplyGetCameraMasking calls GoOnActivate, which posts the camera request.
 * The camera reply calls GoOnActivate again for the microphone, and the microphone reply ends in
 * HandleActivation. Deactivation runs the reverse chain, microphone first, through GoOnDeactivate
 * and ends in HandleDeactivation. Pause and speed changes send one request per device and count
 * the replies; while requests are outstanding, incoming frames are buffered in FIFO queues or
 * dropped with an ack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Browser;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Events;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.Ack;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Services.PlaybackVideo;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Services.Settings;
using Valnebex.Web.Silverlight.Core.Streams.Audio;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
using Size = System.Windows.Size;
using System.Windows;

namespace Valnebex.Web.Silverlight.Core.Streams.Video
{
    public class PlaybackGroupStream : Stream, IPlaybackManager
    {
        #region Fields

        // New fields for the new Ack mechanism.
        private bool _bIsReady = true;
        /// <summary>
        /// When true, frames that pass the ready check go into the FIFO queues below instead of the
        /// media handlers. It is set during activation and speed changes and cleared once the
        /// replies are in, when SendBufferedFramesToHandlers flushes the queues.
        /// </summary>
        private bool _bufferFrames = false;
        /// <summary>
        /// Play step and speed saved by RequestChangePlaybackSpeed, so the pause-completed handler
        /// can resend them after the pause it had to issue first.
        /// </summary>
        private int _nPlayStep;
        private uint _nPlaySpeed;
        /// <summary>
        /// Set when a speed change had to pause first; OnPlaybackVideoServicePauseCompleted checks
        /// it to send the saved change.
        /// </summary>
        private bool _bDelayChangePlaybackSpeed = false;
        /// <summary>
        /// Number of pause or play requests the service accepted in the current round, compared
        /// with _nRepliesGotten. Both are reset to zero at the start of each round, so equal counts
        /// mean the round is complete.
        /// </summary>
        private ulong _nRequestsSents;
        private ulong _nRepliesGotten;
        /// <summary>
        /// Timestamp of the previous non-empty frame of each kind, used to compute each frame's
        /// gap. Zero means no frame yet, so the next frame seeds it and gets a gap of 0. Both are
        /// reset to zero on each speed change.
        /// </summary>
        private ulong _lastVideoTimestamp = 0;
        private ulong _lastAudioTimestamp = 0;
        /// <summary>
        /// Timestamp of the last video frame the media handler reported as handled; it is sent as
        /// the resume position on a speed change.
        /// </summary>
        private ulong _lastDisplayedTimestamp = 0;
        /// <summary>
        /// Playing or Paused; it decides whether a speed change must pause first.
        /// </summary>
        private PlaybackStreamState _playbackStreamState;

        // The pending frames are kept in normal FIFO queue when we are buffeing frames.
        // The reason of this is because it is in most cases temporary, so in this case
        // it is more effitient to use a normal queue instead of the MediaHandler with
        // its sorted queue based on timestamp.
        private readonly Queue<VideoFrame> _videoFramesQueue = new Queue<VideoFrame>();
        private readonly Queue<AudioFrame> _audioFramesQueue = new Queue<AudioFrame>();

        /// <summary>
        /// These handlers are also the MediaStreamSource objects handed out below. One takes video
        /// and the other audio, and each reports handled frames through FrameHandled.
        /// </summary>
        private readonly MediaHandler _videoMediaHandler = new MediaHandler();
        private readonly MediaHandler _audioMediaHandler = new MediaHandler();
        /// <summary>
        /// Set when Activate or Deactivate is called while a transition is still running.
        /// HandleDeactivation and HandleActivation check these flags to run the deferred call once
        /// the current transition ends.
        /// </summary>
        private bool _bDelayActivate;
        private bool _bDelayDeactivate;

        /// <summary>
        /// Per-device end-of-file flags; the group is paused only when both the camera and the
        /// microphone have reported end of file.
        /// </summary>
        private bool _bIsVideoEndOfFile;
        private bool _bIsAudioAndOfFile;

        /// <summary>
        /// True once the server accepted the stream request for that device. GoOnActivate and
        /// GoOnDeactivate use these flags to pick the next device, so activation runs camera then
        /// microphone, and deactivation runs microphone then camera.
        /// </summary>
        private bool _bIsCameraInitialized;
        private bool _bIsMicrophoneInitialized;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Both handlers start with CanPlay off, so nothing plays until HandleActivation enables
        /// them. Both report through the same FrameHandled callback, which tells video from audio
        /// by frame type; only the video handler supplies an image source.
        /// </summary>
        public PlaybackGroupStream()
            : base(StreamType.PlaybackVideoAndAudio)
        {
            _videoMediaHandler.CanPlay = false;
            _audioMediaHandler.CanPlay = false;

            _videoMediaHandler.FrameHandled += OnMediaHandlerFrameHandled;
            _audioMediaHandler.FrameHandled += OnMediaHandlerFrameHandled;

            _videoMediaHandler.ImageSourceAvailable +=OnMediaHandlerImageSourceAvailable;
        }

        #endregion Constructors

        /// <summary>
        /// Exposes the video media handler as a MediaStreamSource; it is the same instance this
        /// class routes video frames into.
        /// </summary>
        public System.Windows.Media.MediaStreamSource GetVideoMediaStreamSource()
        {
            return _videoMediaHandler;
        }

        /// <summary>
        /// Exposes the audio media handler in the same way; it only receives frames while the group
        /// runs at normal forward speed.
        /// </summary>
        public System.Windows.Media.MediaStreamSource GetAudioMediaStreamSource()
        {
            return _audioMediaHandler;
        }

        #region Public functions inherited
        /// <summary>
        /// Starts activation and returns at once. True means the chain was started or deferred, not
        /// that the stream is up; the outcome arrives later through RaiseActivatedEvent. Returns
        /// false if Device is not a PlaybackGroup or lacks a camera or a microphone.
        /// </summary>
        public override bool Activate()
        {
            lock (this)
            {
                var playbackVideo = Device as PlaybackGroup;
                if (null == playbackVideo)
                {
                    return false;
                }

                if (null == playbackVideo.Camera
                    || null == playbackVideo.Microphone)
                {
                    return false;
                }

                // If an attempt to Activate the stream already exists (probably waiting to reply) - delay this attempt...
                if (CurrentState != State.Deactivated)
                {
                    // HandleDeactivation picks this flag up and calls Activate again once the
                    // stream reaches Deactivated.
                    _bDelayActivate = true;
                    return true;
                }

                // Resets the camera's displayed state, so format, fps, image and size from a
                // previous session are not shown.
                SetVideoFormat(VideoFormat.Unknown);
                UpdateFps(string.Empty);
                UpdateIsConnected(true);
                UpdateConnectingMessage(string.Empty);
                SetImageSource(null);
                SetImageSize(new Size());
                
                // Both devices start uninitialized, so GoOnActivate begins with the camera. Frames
                // that arrive before activation completes are buffered, not played.
                _bDelayActivate = _bIsCameraInitialized = _bIsMicrophoneInitialized = false;
                _bIsReady = true;
                _bufferFrames = true;

                // First get camera settings from SettingsService and then go on with the flow...
                SettingsService.RequestMaskingCompleted += OnReplyGetCameraMasking;
                // The masking reply, not this method, continues the activation. The handler is
                // subscribed before the request is sent, and it unsubscribes itself when the reply
                // is for this camera.
                SettingsService.RequestCameraMaskingSettings(playbackVideo.Camera.Uri, playbackVideo.Camera);
                // OnReplyGetCameraMasking repeats this check before starting the camera.
                PlaybackVideoActivateParams videoActivateParams = ActivateParams as PlaybackVideoActivateParams;
                if (null == videoActivateParams)
                {
                    return false;
                }

                // The camera and microphone are started from OnReplyGetCameraMasking once the
                // masking reply arrives.
                CurrentState = State.Activating;

                // Each activation starts at normal forward speed and unpaused, which also lets
                // IsCanPlayAudio accept audio frames.
                playbackVideo.PlaybackSpeed = PlaybackSpeedEnum.Forward1;
                playbackVideo.IsPaused = false;
                _playbackStreamState = PlaybackStreamState.Playing;

                return true;
            }
        }



        /// <summary>
        /// Mirrors Activate: true means deactivation was started or deferred, and the result
        /// arrives through RaiseDeactivatedEvent. It proceeds only from Activated, so a call during
        /// Activating is deferred through _bDelayDeactivate and replayed by HandleActivation.
        /// </summary>
        public override bool Deactivate()
        {
            lock (this)
            {
                var playbackVideo = Device as PlaybackGroup;
                if (null == playbackVideo)
                {
                    return false;
                }

                if (null == playbackVideo.Camera
                    || null == playbackVideo.Microphone)
                {
                    return false;
                }

                // If an attempt to Activate the stream already exists (probably waiting to reply) - delay this attempt...
                if (CurrentState != State.Activated)
                {
                    _bDelayDeactivate = true;
                    return true;
                }

                // Stops receiving stream events before the server streams are torn down.
                EventsManager.Instance.Unregister(this);

                SetVideoFormat(VideoFormat.Unknown);
                UpdateFps(string.Empty);
                UpdateIsConnected(true);
                UpdateConnectingMessage(string.Empty);
                SetImageSource(null);
                SetImageSize(new Size());

                _bDelayDeactivate = false;
                // With _bIsReady false, frames that still arrive are acked and dropped instead of
                // queued.
                _bIsReady = false;

                // clear pending frames
                ClearAllFrames();

                // GoOnDeactivate returns false when no stop request is in flight, either because
                // no device was initialized or because the requests could not be sent. It has then
                // already set Deactivated, and this method reports false, so OnSwitchToDeactivate
                // raises a failed deactivation.
                if (GoOnDeactivate())
                {
                    CurrentState = State.Deactivating;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Parameters cannot be changed on a group stream; callers always get false.
        /// </summary>
        public override bool ChangeParams(VideoActivateParams videoParams)
        {
            return false;
        }

        #endregion

        #region Protected functions inherited
        /// <summary>
        /// This and the overrides below write to the group's camera, which holds the displayed
        /// state for the whole group. Each one dereferences the as-cast without a check, so it
        /// throws unless Device is a PlaybackGroup.
        /// </summary>
        public override void SetImageSource(System.Windows.Media.ImageSource source)
        {
            var device = Device as PlaybackGroup;
            device.Camera.ImageSource = source;
        }

        public override void SetVideoFormat(VideoFormat format)
        {
            var device = Device as PlaybackGroup;
            device.Camera.VideoFormat = format;
        }

        public override void UpdateFps(string sFpsDescription)
        {
            var device = Device as PlaybackGroup;
            device.Camera.Fps = sFpsDescription;
        }

        public override void UpdateConnectingMessage(string sConnectingMessage)
        {
            var device = Device as PlaybackGroup;
            device.Camera.ConnectingMessage = sConnectingMessage;
        }

        public override void UpdateIsConnected(bool bIsConnected)
        {
            var device = Device as PlaybackGroup;
            device.Camera.IsConnected = bIsConnected;
        }

        public override void SetImageSize(Size size)
        {
            var device = Device as PlaybackGroup;
            device.Camera.PictureWidth = size.Width;
            device.Camera.PictureHeight = size.Height;
        }

        public override string GetDeviceName()
        {
            var device = Device as PlaybackGroup;
            return device.Camera.Name;
        }

        public override void SetNewFrameTime(DateTime frameTime)
        {
            var device = Device as PlaybackGroup;
            device.Camera.LastFrameTime = frameTime;
        }

        #endregion

        #region Protected functions

        /// <summary>
        /// Each device reports end of file separately by its context id. Only when both have
        /// reported is the group marked paused, so the next speed change does not issue a pause
        /// first.
        /// </summary>
        public override void OnVideoEventEndOfFile(ulong nContextId)
        {
            var device = Device as PlaybackGroup;
            lock (this)
            {
                if (nContextId == device.Microphone.ContextId)
                {
                    _bIsAudioAndOfFile = true;
                }
                else if (nContextId == device.Camera.ContextId)
                {
                    _bIsVideoEndOfFile = true;
                }

                if (_bIsVideoEndOfFile && _bIsAudioAndOfFile)
                {
                    device.IsPaused = true;
                    _playbackStreamState = PlaybackStreamState.Paused;
                }
            }
        }

        /// <summary>
        /// Acts only while Activated. It reports the group as down and posts OnSwitchToDeactivate
        /// to the UI thread; that method deactivates, and raises a failed event if deactivation
        /// cannot start.
        /// </summary>
        public override void OnVideoEventEndOfStream(ulong nContextId)
        {
            var device = Device as PlaybackGroup;
            var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            lock (this)
            {
                if (CurrentState == State.Activated)
                {
                    if (viewModel != null && device != null)
                    {
                        viewModel.
                            AddError(
                                LocalizationManager.
                                    Instance.LoadString("PlaybackGroupDown", device.Camera.Name, device.Microphone.Name,
                                                        device.Camera.AssistantName));
                    }
                    Execute.Instance.PostToUiThread(OnSwitchToDeactivate, null);
                }
            }
        }

        /// <summary>
        /// Runs entirely on the UI thread. It casts Device to PlaybackDevice, uses its Name, and
        /// shows the error only while Activated.
        /// </summary>
        public override void OnVideoEventNoPlaybackRecord(ulong nContextId)
        {
            Execute.Instance.PostToUiThread((param0) =>
                                            {
                                                var device = Device as PlaybackDevice; 
                                                var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                                                if (CurrentState == State.Activated
                                                        && viewModel != null && device != null)
                                                {
                                                    viewModel.AddError(LocalizationManager.Instance.
                                                                       LoadString("NoPlaybackRecord", device.Name));
                                                }
                                            }, null);
        }

        /// <summary>
        /// Unsupported resolution, unsupported format and end of chunk need no handling in the
        /// group stream; these three overrides are empty.
        /// </summary>
        public override void OnVideoEventUnsupportedResolution(ulong nContextId)
        {
        }

        public override void OnVideoEventUnsupportedFormat(ulong nContextId)
        {
        }

        public override void OnVideoEndOfPlaybackChunk(ulong nContextId)
        {
        }

        #endregion

        #region IFrameHandler Members

        /// <summary>
        /// Lists the two context ids the group owns, camera first and microphone second.
        /// </summary>
        public override IEnumerable<ulong> GetContextIds()
        {
            var device = Device as PlaybackGroup;
            return new[] { device.Camera.ContextId, device.Microphone.ContextId };
        }

        /// <summary>
        /// Builds a frame with its gap from the previous non-empty video frame, then acks it,
        /// queues it or forwards it. It runs under the lock, so it cannot interleave with pause,
        /// speed change or activation replies.
        /// </summary>
        public override void HandleNewVideoFrame(byte[] aFrameBytes, VideoFormat format, ulong timeStamp, int width, int height)
        {
            lock (this)
            {
                // Zero means there is no previous frame, either at start or after a speed change,
                // so this frame gets a gap of 0.
                if (_lastVideoTimestamp == 0)
                {
                    _lastVideoTimestamp = timeStamp;
                }

                // The ulong subtraction wraps when timestamps go backwards, and the cast to long
                // turns that into a negative gap: 1000 after 1040 gives -40.
                var videoFrame = new VideoFrame
                {
                    DiffFromLastTimestamp = (long)(timeStamp - _lastVideoTimestamp),
                    FrameBytes = aFrameBytes,
                    Height = height,
                    IsAckNeeded = true,
                    Timestamp = timeStamp,
                    VideoFormat = format,
                    Width = width
                };

                SetVideoFormat(format);

                // Timestamps are milliseconds on the file-time scale. Multiplying by 10000 gives
                // the 100-nanosecond ticks that FromFileTimeUtc expects.
                var lFileTime = (long) timeStamp*10000;
                LogService.LogRepeatedInfo("PlaybackGroupStream: HandleNewVideoFrame: Timestamp for video frame is - " + DateTime.FromFileTimeUtc(lFileTime).ToString("hh:mm:ss.fff"), GetType() );

                LogService.LogRepeatedInfo("PlaybackGroupStream::HandleNewVideoFrame: DiffFromLastTimestamp - " + videoFrame.DiffFromLastTimestamp.ToString(), GetType());
                // The base class adjusts the gap for playback; the sign and range checks below run
                // on its result.
                videoFrame.DiffFromLastTimestamp = CalcActualFramesDiffForPlaybackStream( videoFrame.DiffFromLastTimestamp);
                
                if (videoFrame.DiffFromLastTimestamp < 0)
                {
                    // Just in case somehow the sequence is wrong.
                    videoFrame.DiffFromLastTimestamp = Math.Abs(videoFrame.DiffFromLastTimestamp);
                }

                // Gaps above 1000 ms, for example 5000 after a jump in the recording, become 1;
                // gaps of 1000 or less, such as 40, are kept.
                if (videoFrame.DiffFromLastTimestamp > 1000)
                {
                    videoFrame.DiffFromLastTimestamp = 1;
                }

                // Called for every frame, empty ones included, before any decision to ack or drop.
                HandleReceivedFrame(videoFrame);

                // Empty frames do not update _lastVideoTimestamp, so the next gap is still
                // measured from the last frame that had data.
                if (null == aFrameBytes || aFrameBytes.Length == 0)
                {
                    // Special case for a frame which contains no data - just send an ack message directly...
                    AcknowledgeFrame(videoFrame);
                    return;
                }

                _lastVideoTimestamp = timeStamp;

                // First we check if we are even interested in this frame (happen after seeking).
                if (!_bIsReady)
                {
                    AcknowledgeFrame(videoFrame);
                    return;
                }

                // During activation or a speed change, frames wait in the FIFO queue in arrival
                // order. Otherwise the handler takes them directly and acks them through
                // FrameHandled once they are handled.
                if (_bufferFrames)
                {
                    _videoFramesQueue.Enqueue(videoFrame);
                }
                else
                {
                    _videoMediaHandler.HandleNewFrame(videoFrame);
                }
            }
        }

       
        /// <summary>
        /// Same flow as video, but the audio gap gets no adjustment, sign correction or cap. Audio
        /// frames are also dropped with an ack whenever the group is not at normal forward speed.
        /// </summary>
        public override void HandleNewAudioFrame(byte[] aFrameBytes, int sampleRate, ulong timeStamp)
        {
            lock (this)
            {
                if (_lastAudioTimestamp == 0)
                {
                    _lastAudioTimestamp = timeStamp;
                }

                var audioFrame = new AudioFrame
                {
                    DiffFromLastTimestamp = (long)(timeStamp - _lastAudioTimestamp),
                    FrameBytes = aFrameBytes,
                    IsAckNeeded = true,
                    Timestamp = timeStamp,
                    SampleRate = sampleRate
                };

                LogService.LogRepeatedInfo("PlaybackGroupStream::HandleNewAudioFrame: DiffFromLastTimestamp - " + audioFrame.DiffFromLastTimestamp.ToString(), GetType());

                HandleReceivedFrame(audioFrame);

                if (null == aFrameBytes || aFrameBytes.Length == 0)
                {
                    // Special case for a frame which contains no data - just send an ack message directly...
                    AcknowledgeFrame(audioFrame);
                    return;
                }

                _lastAudioTimestamp = timeStamp;

                // First we check if we are even interested in this frame (happen after seeking).
                if (!_bIsReady || !IsCanPlayAudio())
                {
                    // At other speeds audio is not played, but each frame is still acked, so the
                    // ack service sees it as consumed.
                    AcknowledgeFrame(audioFrame);
                    return;
                }

                if (_bufferFrames)
                {
                    _audioFramesQueue.Enqueue(audioFrame);
                }
                else
                {
                    _audioMediaHandler.HandleNewFrame(audioFrame);
                }

            }
        }

        /// <summary>
        /// Reports to the ack service the context id of the frame's device and the number of frames
        /// still pending in that device's media handler. The frame itself only selects the device;
        /// frames of any other type are ignored.
        /// </summary>
        protected override void AcknowledgeFrame(Frame frame)
        {
            var device = Device as PlaybackGroup;
            if (frame is VideoFrame)
            {
                StreamsAckManagementService.
                    Instance.HandleNewDisplayedFrame(device.Camera.ContextId, 
                        (ulong)_videoMediaHandler.GetPendingFramesCount());
            }
            else if (frame is AudioFrame)
            {
                StreamsAckManagementService.
                    Instance.HandleNewDisplayedFrame(device.Microphone.ContextId, 
                        (ulong)_audioMediaHandler.GetPendingFramesCount());
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Posted to the UI thread by OnVideoEventEndOfStream. If Deactivate can neither start nor
        /// defer the teardown, listeners still get a failed deactivation event.
        /// </summary>
        private void OnSwitchToDeactivate(object o)
        {
            if (!Deactivate())
            {
                RaiseDeactivatedEvent(false);
            }
        }

        /// <summary>
        /// Converts to milliseconds on the file-time scale, the unit frame timestamps use.
        /// File-time ticks are 100 ns, so dividing by 10000 yields milliseconds.
        /// </summary>
        private long ConvertDateTimeToLong(DateTime time)
        {
            return time.ToFileTimeUtc() / 10000;
        }

        // Note that we should to "lock" all the functions, except OnActivate() and OnDesctivate(),
        // because regular functions can accure few times per second.
        private void OnReplyGetCameraMasking(object sender, RequestCameraMaskingAsyncEventArgs e)
        {
            // SettingsService raises this for every masking reply, so only the reply for this
            // group's camera continues activation. A failed or empty reply keeps the camera's
            // current masking, and activation goes on anyway.
            var device = Device as PlaybackGroup;
            lock (this)
            {
                if (e.Device == device.Camera)
                {
                    SettingsService.RequestMaskingCompleted -= OnReplyGetCameraMasking;
                    if ((e.Exception == null) && (e.Masking != null))
                    {
                        device.Camera.Masking = e.Masking;
                    }

                    // Stream events for the group are received from here on; the failure paths
                    // below and in the reply handlers unregister again.
                    EventsManager.Instance.Register(this);

                    var videoActivateParams = ActivateParams as PlaybackVideoActivateParams;
                    if (null == videoActivateParams)
                    {
                        return;
                    }

                    // At this point the camera is not yet initialized, so GoOnActivate sends the
                    // camera request. False means that request could not be sent, so the stream
                    // drops back to Deactivated without raising an event.
                    if (GoOnActivate())
                    {
                        CurrentState = State.Activating;

                        device.PlaybackSpeed = PlaybackSpeedEnum.Forward1;
                        device.IsPaused = false;
                    }
                    else
                    {
                        EventsManager.Instance.Unregister(this);

                        LogService.LogError("PlaybackGroupStream::Activate: ActivateCamera failed");
                        CurrentState = State.Deactivated;
                    }
                }
            }
        }

        /// <summary>
        /// Posts the camera stream request, carrying the encoded assistant uri and the start time
        /// in milliseconds, with OnReplyActivateCamera as the callback. True means only that the
        /// request was sent. It also shows a starting operation, which the microphone reply or a
        /// failure path removes.
        /// </summary>
        private bool ActivateCamera()
        {
            LogService.LogRepeatedInfo("PlaybackGroupStream::ActivateCamera: Starting...", GetType());

            var device = Device as PlaybackGroup;
            var videoActivateParams = ActivateParams as PlaybackVideoActivateParams;
            string url = string.Format("{0}playback/{1}/stream/{2}", SourceHost.BasicUrl,
                                       device.Camera.Uri, device.Camera.ContextId);
            string body = string.Format("assistanturi={0}&starttime={1}",
                                        HttpUtility.UrlEncode(videoActivateParams.AssistantUri),
                                        ConvertDateTimeToLong(videoActivateParams.InitTime));

            try
            {
                HttpUtil.RequestGetWebResponse(url,
                                               HttpUtil.POST,
                                               body,
                                               null,
                                               OnReplyActivateCamera, null);

                var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                if (viewModel != null)
                {
                    viewModel.AddOperation(this,
                                 LocalizationManager.Instance.LoadString("StartingPlaybackGroup", device.Camera.Name,
                                 device.Microphone.Name, device.Camera.AssistantName));
                }

                return true;
            }
            catch
            {
                LogService.LogError("PlaybackGroupStream::ActivateCamera: Request failed");

                return false;
            }
        }

        /// <summary>
        /// Runs as the reply callback. On success it marks the camera as up and lets GoOnActivate
        /// send the microphone request.
        /// </summary>
        private void OnReplyActivateCamera(WebResponse webResponse, object state)
        {
            var device = Device as PlaybackGroup;
            var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            LogService.LogRepeatedInfo("PlaybackGroupStream::OnReplyActivateCamera: Got reply...", GetType());

            lock(this)
            {
                var response = ResponseHelper.GetResponseFromWebResponse(webResponse);
                // A missing or unreadable response becomes an error response, so the failure
                // branch below handles it.
                if (response == null)
                {
                    response = ResponseHelper.CreateErrorResponse(string.Empty);
                }

                if (ResponseHelper.IsResponseOk(response))
                {
                    _bIsCameraInitialized = true;

                    // With the camera initialized, GoOnActivate moves on to the microphone; false
                    // means no microphone request is in flight, so the camera is stopped again. If
                    // GoOnDeactivate cannot start that stop either, the error is shown and a
                    // failed activation is raised. Otherwise the camera's stop reply ends in
                    // HandleDeactivation.
                    if (!GoOnActivate())
                    {
                        EventsManager.Instance.Unregister(this);

                        if (!GoOnDeactivate())
                        {
                            if (viewModel != null)
                            {
                                viewModel.RemoveOperation(this);
                                viewModel.AddError(LocalizationManager.Instance.LoadString("StartPlaybackGroupFailed",
                                                                       device.Camera.Name,
                                                                       device.Microphone.Name, 
                                                                       device.Camera.AssistantName,
                                                                       response.Header.Result));
                            }

                            EventsManager.Instance.Unregister(this);
                            HandleActivation(false);
                        }
                    }
                }
                else
                {
                    //Response Header didn't return as ok
                    LogService.LogError("PlaybackGroupStream::OnReplyActivateCamera: Request failed.");
                    if (viewModel != null)
                    {
                        viewModel.RemoveOperation(this);
                        viewModel.AddError(response.Header.Description);
                    }

                    // The camera did not come up, and the microphone is only started after it, so
                    // nothing needs stopping and activation fails at once.
                    EventsManager.Instance.Unregister(this);
                    HandleActivation(false);
                }
            }
        }

        /// <summary>
        /// Same request as ActivateCamera but for the microphone's uri and context, with
        /// OnReplyActivateMicrophone as the callback. It shows no operation of its own; the
        /// camera's starting operation stays until that reply arrives.
        /// </summary>
        private bool ActivateMicrophone()
        {
            LogService.LogRepeatedInfo("PlaybackGroupStream::ActivateMicrophone: Starting...", GetType());

            var device = Device as PlaybackGroup;
            var videoActivateParams = ActivateParams as PlaybackVideoActivateParams;
            string url = string.Format("{0}playback/{1}/stream/{2}", SourceHost.BasicUrl,
                                       device.Microphone.Uri, device.Microphone.ContextId);
            string body = string.Format("assistanturi={0}&starttime={1}", HttpUtility.UrlEncode(videoActivateParams.AssistantUri),
                                        ConvertDateTimeToLong(videoActivateParams.InitTime));

            try
            {
                HttpUtil.RequestGetWebResponse(url,
                                               HttpUtil.POST,
                                               body,
                                               null,
                                               OnReplyActivateMicrophone, null);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Last step of activation. The starting operation is removed whatever the result, and
        /// success completes activation through HandleActivation.
        /// </summary>
        private void OnReplyActivateMicrophone(WebResponse webResponse, object state)
        {
            var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            LogService.LogRepeatedInfo("PlaybackGroupStream::OnReplyActivateMicrophone: Got reply...", GetType());

            lock (this)
            {
                var response = ResponseHelper.GetResponseFromWebResponse(webResponse);
                if (response == null)
                {
                    response = ResponseHelper.CreateErrorResponse(string.Empty);
                }

                if (viewModel != null)
                {
                    viewModel.RemoveOperation(this);
                }

                if (ResponseHelper.IsResponseOk(response))
                {
                    LogService.LogRepeatedInfo("PlaybackGroupStream::OnReplyActivateMicrophone: Got Valid reply...", GetType());

                    // Both devices are up now, so HandleActivation sets Activated directly instead
                    // of going through GoOnActivate.
                    _bIsMicrophoneInitialized = true;

                    HandleActivation(true);
                }
                else
                {
                    EventsManager.Instance.Unregister(this);
                    if (viewModel != null)
                    {
                        viewModel.
                            AddError(
                                LocalizationManager.
                                    Instance.LoadErrorString(response.Header.Result));
                    }

                    // On failure the camera is still up, so GoOnDeactivate stops it. Activation is
                    // reported as failed here only if that stop request cannot be sent; otherwise
                    // the camera's stop reply ends in HandleDeactivation.
                    if (!GoOnDeactivate())
                    {
                        HandleActivation(false);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a DELETE for the camera's stream context with OnReplyStopCamera as the callback.
        /// If sending throws, the camera is treated as stopped, so GoOnDeactivate does not try it
        /// again.
        /// </summary>
        private bool DeactivateCamera()
        {
            var device = Device as PlaybackGroup;

            var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            string url = string.Format("{0}stream/{1}",
                                       SourceHost.BasicUrl,
                                       device.Camera.ContextId);
            try
            {
                HttpUtil.RequestGetWebResponse(url, HttpUtil.DELETE, null, OnReplyStopCamera, null);

                return true;
            }
            catch
            {
                _bIsCameraInitialized = false;

                return false;
            }
        }
        /// <summary>
        /// Stopping the camera is the last step of deactivation. The flag is cleared whatever the
        /// result, and the stopping operation shown by DeactivateMicrophone is removed.
        /// HandleDeactivation reports success only for an OK response.
        /// </summary>
        private void OnReplyStopCamera(WebResponse webResponse, object state)
        {
            var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            lock (this)
            {
                var response = ResponseHelper.GetResponseFromWebResponse(webResponse);
                if (response == null)
                {
                    response = ResponseHelper.CreateErrorResponse(string.Empty);
                }
                
                _bIsCameraInitialized = false;


                if (viewModel != null)
                {
                    viewModel.RemoveOperation(this);
                }

                if (ResponseHelper.IsResponseOk(response))
                {
                    HandleDeactivation(true);
                }
                else
                {
                    if (viewModel != null)
                    {
                        viewModel.
                            AddError(
                                LocalizationManager.
                                    Instance.LoadErrorString(response.Header.Result));
                    }
                    HandleDeactivation(false);
                }
            }
        }
        /// <summary>
        /// First step of deactivation: a DELETE for the microphone context, plus a stopping
        /// operation that OnReplyStopCamera removes. A send failure marks the microphone as
        /// stopped, so GoOnDeactivate goes on to the camera.
        /// </summary>
        private bool DeactivateMicrophone()
        {
            var device = Device as PlaybackGroup;

            var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            string url = string.Format("{0}stream/{1}",
                                       SourceHost.BasicUrl,
                                       device.Microphone.ContextId);
            try
            {
                HttpUtil.RequestGetWebResponse(url, HttpUtil.DELETE, null, OnReplyStopMicrophone, null);

                if (viewModel != null)
                {
                    viewModel.
                        AddOperation(this,
                                     LocalizationManager.
                                         Instance.LoadString("StoppingPlaybackGroup", device.Camera.Name, 
                                         device.Microphone.Name, device.Camera.AssistantName));
                }

                return true;
            }
            catch
            {
                _bIsMicrophoneInitialized = false;

                return false;
            }
        }

        /// <summary>
        /// A failed stop is only logged; the microphone counts as stopped either way, and
        /// GoOnDeactivate continues with the camera. If no camera stop ends up in flight,
        /// GoOnDeactivate sets Deactivated and a failed deactivation is raised here.
        /// </summary>
        private void OnReplyStopMicrophone(WebResponse webResponse, object state)
        {
            lock (this)
            {
                var response = ResponseHelper.GetResponseFromWebResponse(webResponse);
                if (response == null)
                {
                    response = ResponseHelper.CreateErrorResponse(string.Empty);
                }

                _bIsMicrophoneInitialized = false;
                if (!ResponseHelper.IsResponseOk(response))
                {
                    LogService.LogError("PlaybackGroupStream::OnStopMicrophoneResponse: Failed to stop microphone");
                }

                if (!GoOnDeactivate())
                {
                    HandleDeactivation(false);
                }
            }
        }


        /// <summary>
        /// Advances activation by one device. It sends the camera request if the camera is not up,
        /// otherwise the microphone request, and returns true while a reply is awaited. When both
        /// devices are up it sets Activated and returns false, so false means no request is in
        /// flight, either because a send failed or because both devices are up.
        /// </summary>
        private bool GoOnActivate()
        {
            if (!_bIsCameraInitialized)
            {
                if (ActivateCamera())
                {
                    LogService.LogRepeatedInfo("PlaybackGroupStream::GoOnActivate: Waiting for ActivateCamera() reply...", GetType());
                    return true;
                }
                else
                {
                    LogService.LogError("PlaybackGroupStream::GoOnActivate: ActivateCamera() failed");
                    return false;
                }
            }

            if (!_bIsMicrophoneInitialized)
            {
                if (ActivateMicrophone())
                {
                    LogService.LogRepeatedInfo("PlaybackGroupStream::GoOnActivate: Waiting for ActivateMicrophone() reply...", GetType());
                    return true;
                }
                else
                {
                    LogService.LogError("PlaybackGroupStream::GoOnActivate: ActivateMicrophone() failed");
                    return false;
                }
            }

            CurrentState = State.Activated;

            return false;
        }
        /// <summary>
        /// Runs in the reverse order of GoOnActivate, microphone first and then camera. It returns
        /// true while a stop reply is awaited; when neither device still needs stopping, it sets
        /// Deactivated and returns false. A device whose stop request cannot be sent is logged and
        /// skipped, because its deactivate method has already cleared its flag.
        /// </summary>
        private bool GoOnDeactivate()
        {
            if (_bIsMicrophoneInitialized)
            {
                if (!DeactivateMicrophone())
                {
                    LogService.LogError("PlaybackGroupStream::GoOnDeactivate: DeactivateMicrophone() failed");
                }
                else
                {
                    LogService.LogRepeatedInfo("PlaybackGroupStream::GoOnDeactivate: Waiting for DeactivateMicrophone reply...", GetType());
                    return true;
                }
            }

            if (_bIsCameraInitialized)
            {
                if (!DeactivateCamera())
                {
                    LogService.LogError("PlaybackGroupStream::GoOnDeactivate: DeactivateCamera() failed");
                }
                else
                {
                    LogService.LogRepeatedInfo("PlaybackGroupStream::GoOnDeactivate: Waiting for DeactivateCamera reply...", GetType());
                    return true;
                }
            }

            CurrentState = State.Deactivated;
            return false;
        }

        /// <summary>
        /// Ends an activation attempt. On failure, pending and buffered frames are acked and
        /// discarded, any deferred deactivation is dropped, and listeners get a failed activation.
        /// On success, a Deactivate requested meanwhile runs now, before any buffered frame is
        /// played. Otherwise buffering stops, queued frames go to the handlers, playback is enabled
        /// and success is raised.
        /// </summary>
        private void HandleActivation(bool bResult)
        {
            LogService.LogRepeatedInfo("PlaybackGroupStream::HandleActivation()", GetType());

            if (!bResult)
            {
                ClearAllFrames();
                _bDelayDeactivate = false;
                CurrentState = State.Deactivated;
                RaiseActivatedEvent(false);
                return;
            }

            CurrentState = State.Activated;

            if (_bDelayDeactivate)
            {
                // Deactivate proceeds because the state was just set to Activated. The instance
                // lock is already held by the reply handler, but it is re-entrant on the same
                // thread.
                if (!Deactivate())
                {
                    CurrentState = State.Deactivated;
                    RaiseDeactivatedEvent(false);
                    return;
                }
            }
            else
            {
                // Buffering is switched off and the queues are flushed under the same lock, so
                // frames that arrive afterwards go straight to the handlers behind the flushed
                // ones.
                _bufferFrames = false;
                SendBufferedFramesToHandlers();

                _videoMediaHandler.CanPlay = true;
                _audioMediaHandler.CanPlay = true;
                RaiseActivatedEvent(bResult);
            }
        }

        /// <summary>
        /// Ends a deactivation attempt, and the state is Deactivated either way. A failure is
        /// reported as such. On success, a deferred Activate runs now, and no deactivated event is
        /// raised; only if that Activate cannot start is a failed activation raised. Without a
        /// deferred activation, listeners get a successful deactivation.
        /// </summary>
        private void HandleDeactivation(bool bResult)
        {
            CurrentState = State.Deactivated;
            if (!bResult)
            {
                RaiseDeactivatedEvent(false);
                return;
            }

            if (_bDelayActivate)
            {
                if (!Activate())
                {
                    CurrentState = State.Deactivated;
                    RaiseActivatedEvent(false);
                    return;
                }
            }
            else
            {
                RaiseDeactivatedEvent(bResult);
            }
        }

        /// <summary>
        /// Counts replies to the current round of play requests, counting each reply it receives
        /// whatever its success flag or context. With both requests accepted, _nRequestsSents is 2,
        /// so the first reply makes 1 of 2, and the second removes the operation, unsubscribes and
        /// flushes the frames buffered since the speed change.
        /// </summary>
        private void OnPlaybackServicePlayCompleted(bool bSuccess, ulong nDviceContext, int nPlayStep, uint nPlaySpeed)
        {
            var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            lock (this)
            {
                _nRepliesGotten++;

                if (_nRequestsSents == _nRepliesGotten)
                {
                    if (viewModel != null)
                    {
                        viewModel.RemoveOperation(this);
                    }

                    PlaybackVideoService.PlayCompleted -= OnPlaybackServicePlayCompleted;
                    _bufferFrames = false;
                    SendBufferedFramesToHandlers();
                }
            }
        }

        /// <summary>
        /// Uses the same counting as the play handler; once all pause replies are in, the group is
        /// marked paused. If a speed change issued the pause, playback is enabled and the saved
        /// step and speed are sent now. The state is Paused at that point, so
        /// RequestChangePlaybackSpeed does not pause again.
        /// </summary>
        private void OnPlaybackVideoServicePauseCompleted(bool bSuccess, ulong nDviceContext)
        {
            var device = Device as PlaybackGroup;
            var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            lock (this)
            {
                _nRepliesGotten++;

                if (_nRequestsSents == _nRepliesGotten)
                {
                    if (viewModel != null)
                    {
                        viewModel.RemoveOperation(this);
                    }

                    device.IsPaused = true;
                    _playbackStreamState = PlaybackStreamState.Paused;

                    PlaybackVideoService.PauseCompleted -= OnPlaybackVideoServicePauseCompleted;
                    if (_bDelayChangePlaybackSpeed)
                    {
                        _bDelayChangePlaybackSpeed = false;

                        _videoMediaHandler.CanPlay = true;
                        _audioMediaHandler.CanPlay = true;

                        RequestChangePlaybackSpeed(_nPlayStep, _nPlaySpeed);
                    }
                }
            }
        }

        /// <summary>
        /// Acks every frame held in both media handlers and both FIFO queues before discarding
        /// them, so the ack service sees them as consumed. The handlers are cleared only after the
        /// loops, so each ack reports the pending count from before clearing.
        /// </summary>
        private void ClearAllFrames()
        {
            foreach (var frame in _videoMediaHandler.GetPendingFrames())
            {
                AcknowledgeFrame(frame);
            }

            foreach (var frame in _audioMediaHandler.GetPendingFrames())
            {
                AcknowledgeFrame(frame);
            }

            foreach (var frame in _videoFramesQueue)
            {
                AcknowledgeFrame(frame);
            }

            foreach (var frame in _audioFramesQueue)
            {
                AcknowledgeFrame(frame);
            }

            _videoFramesQueue.Clear();
            _audioFramesQueue.Clear();

            _videoMediaHandler.ClearAllPendingFrames();
            _audioMediaHandler.ClearAllPendingFrames();
        }

        /// <summary>
        /// Called by either media handler once it has handled a frame. It acks the frame; for video
        /// it also records the timestamp as the resume position for speed changes and updates the
        /// camera's frame time and picture size. Unlike the frame entry points, it does not take
        /// the lock.
        /// </summary>
        private void OnMediaHandlerFrameHandled(Frame frame)
        {
            Int64 lFileTime = 0;

            AcknowledgeFrame(frame);

            if (frame is VideoFrame)
            {
                _lastDisplayedTimestamp = frame.Timestamp;
                VideoFrame videoFrame = frame as VideoFrame;

                lFileTime = (long)frame.Timestamp * 10000;
                DateTime timeStamp = DateTime.FromFileTimeUtc(lFileTime);

                LogService.LogRepeatedInfo("OnMediaHandlerFrameHandled: Displayed - " + timeStamp.ToString("hh:mm:ss.fff"), typeof (PlaybackGroupStream));
                SetNewFrameTime(timeStamp);
                SetImageSize(new Size(videoFrame.Width, videoFrame.Height));
            }
        }

        /// <summary>
        /// Forwards the video handler's image source to the camera; the audio handler is not
        /// subscribed.
        /// </summary>
        private void OnMediaHandlerImageSourceAvailable(System.Windows.Media.ImageSource source)
        {
            SetImageSource(source);
        }

        /// <summary>
        /// Audio is played only at normal forward speed; at any other speed, audio frames are acked
        /// and dropped.
        /// </summary>
        private bool IsCanPlayAudio()
        {
            var device = Device as PlaybackGroup;
            return device.PlaybackSpeed == PlaybackSpeedEnum.Forward1;
        }

        /// <summary>
        /// Drains the video queue before the audio queue, each in arrival order, into the media
        /// handlers.
        /// </summary>
        private void SendBufferedFramesToHandlers()
        {
            while (_videoFramesQueue.Count > 0)
            {
                _videoMediaHandler.HandleNewFrame(_videoFramesQueue.Dequeue());
            }

            while (_audioFramesQueue.Count > 0)
            {
                _audioMediaHandler.HandleNewFrame(_audioFramesQueue.Dequeue());
            }

            _videoFramesQueue.Clear();
            _audioFramesQueue.Clear();
        }

        #endregion

        #region IRequestable Members

        /// <summary>
        /// Works in two phases while playing. It saves the step and speed, issues a pause and
        /// returns true, and the pause-completed handler then calls it again with the state Paused.
        /// If the pause cannot be sent, it goes straight to the change. Returns false when the
        /// state is not Activated, when Device is not a PlaybackGroup, or when the service accepts
        /// neither request.
        /// </summary>
        public bool RequestChangePlaybackSpeed(int nPlayStep, uint nPlaySpeed)
        {
            lock (this)
            {
                if (CurrentState != State.Activated)
                {
                    LogService.LogErrorInfo("PlaybackGroupStream::RequestChangePlaybackSpeed: State is not activated");
                    return false;
                }

                var device = Device as PlaybackGroup;
                if (null == device)
                {
                    return false;
                }

                var viewModel = ApplicationDataManager.
                    Instance.ApplicationModel.CurrentMasterViewModel;

                if (_playbackStreamState == PlaybackStreamState.Playing)
                {
                    _nPlayStep = nPlayStep;
                    _nPlaySpeed = nPlaySpeed;
                    if (RequestPausePlayback())
                    {
                        _bDelayChangePlaybackSpeed = true;
                        return true;
                    }
                }

                // Starts a new reply round and reopens frame intake; frames that arrive from now
                // on are buffered until every play reply is in.
                _nRequestsSents = _nRepliesGotten = 0;
                _bIsReady = true;

                _videoMediaHandler.CanPlay = true;
                // Audio is enabled only for step 1 at speed 100. For example, step 1 at speed 200,
                // or step -1 at speed 100, leaves the audio handler stopped.
                _audioMediaHandler.CanPlay = (nPlayStep == 1 && nPlaySpeed == 100);

                _bufferFrames = true;
                // Zero makes the next frame of each kind start with a gap of 0, because playback
                // resumes from _lastDisplayedTimestamp rather than continuing.
                _lastVideoTimestamp = _lastAudioTimestamp = 0;

                // Send the play request for the Microphone...
                PlaybackVideoService.
                    PlayCompleted += OnPlaybackServicePlayCompleted;
                LogService.LogRepeatedInfo("PlaybackGroupStream::RequestChangePlaybackSpeed: Calling RequestChangePlaybackSpeed - Timestamp - " + _lastDisplayedTimestamp.ToString(), GetType());
                // Both devices resume from the last video timestamp the handler reported as
                // handled, so audio and video restart from the same point. Each accepted request
                // raises the number of replies expected.
                if (PlaybackVideoService.
                    RequestChangePlaybackSpeed(device.Microphone.ContextId, nPlayStep, nPlaySpeed, _lastDisplayedTimestamp))
                {
                    _nRequestsSents++;
                }

                // Send the play request for the Camera...
                if (PlaybackVideoService.
                    RequestChangePlaybackSpeed(device.Camera.ContextId, nPlayStep, nPlaySpeed, _lastDisplayedTimestamp))
                {
                    _nRequestsSents++;
                }

                // The state becomes Playing as soon as one request is out, before any reply
                // arrives, so a further speed change pauses first again.
                if (_nRequestsSents > 0)
                {
                    _playbackStreamState = PlaybackStreamState.Playing;
                    if (viewModel != null)
                    {
                        viewModel.
                            AddOperation(this,
                                         LocalizationManager.
                                             Instance.LoadString("ChangingGroupPlaybackSpeed", device.Camera.Name, 
                                             device.Microphone.Name, device.Camera.AssistantName));
                    }
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Stops both handlers and closes frame intake at once, acking and discarding the frames
        /// pending in the handlers. It then asks the service to pause each device and counts the
        /// accepted requests for OnPlaybackVideoServicePauseCompleted. The FIFO queues are not
        /// touched. Returns true if at least one pause request was accepted.
        /// </summary>
        public bool RequestPausePlayback()
        {
            lock (this)
            {
                if (CurrentState != State.Activated)
                {
                    LogService.LogErrorInfo("PlaybackGroupStream::RequestPausePlayback: State is not activated");
                    return false;
                }

                var device = Device as PlaybackGroup;
                if (null == device)
                {
                    return false;
                }

                var viewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                
                _videoMediaHandler.CanPlay = false;
                _audioMediaHandler.CanPlay = false;
                // With _bIsReady false, the frame entry points ack and drop every frame until the
                // next speed change sets it again.
                _bIsReady = false;

                foreach (var frame in _videoMediaHandler.GetPendingFrames())
                {
                    AcknowledgeFrame(frame);
                }

                foreach (var frame in _audioMediaHandler.GetPendingFrames())
                {
                    AcknowledgeFrame(frame);
                }

                _videoMediaHandler.ClearAllPendingFrames();
                _audioMediaHandler.ClearAllPendingFrames();

                _nRequestsSents = _nRepliesGotten = 0;
                PlaybackVideoService.
                    PauseCompleted += OnPlaybackVideoServicePauseCompleted;

                // Here the camera is paused first, while play requests go to the microphone first;
                // the reply counting does not depend on that order.
                if (PlaybackVideoService.
                    RequestPausePlayback(device.Camera.ContextId))
                {
                    _nRequestsSents++;
                }

                if (PlaybackVideoService.
                    RequestPausePlayback(device.Microphone.ContextId))
                {
                    _nRequestsSents++;
                }
                if (_nRequestsSents > 0)
                {
                    if (viewModel != null)
                    {
                        viewModel.
                            AddOperation(this,
                                         LocalizationManager.
                                             Instance.LoadString("PausingGroupPlayback", device.Camera.Name, device.Microphone.Name, device.Camera.AssistantName));
                    }

                    return true;
                }

                return false;
            }
        }

        #endregion
    }
}
