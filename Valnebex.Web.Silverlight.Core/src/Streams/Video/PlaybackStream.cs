/*
 * Drives one recorded-video playback session against a server through HTTP requests, a playback
 * video service and video events, and mirrors its progress onto the device and the master view
 * model. Activate first asks for camera masking; the masking reply then posts the start request,
 * and its reply moves the stream to Activated. Deactivate posts a stop request, and its reply
 * moves the stream to Deactivated. An Activate or Deactivate that comes in the wrong state is
 * remembered in a delay flag and replayed when the pending reply lands. A speed change while
 * playing runs as pause, then wait, then change, and frames are discarded in between. Reply and
 * event handlers are posted to the UI thread, while the public entry points take the instance
 * lock.
 */
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Events;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Services.PlaybackVideo;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Services.Settings;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Media;
using System.Windows.Threading;

namespace Valnebex.Web.Silverlight.Core.Streams.Video
{
    /// <summary>
    /// Implements IPlaybackManager so that speed and pause requests reach this stream directly;
    /// ChangeParams is not used for playback.
    /// </summary>
    public class PlaybackStream : Stream, IPlaybackManager
    {
        public PlaybackStream()
            : base(Stream.StreamType.PlaybackVideo)
        {
            // Registers this type with the log service because several handlers here log through
            // LogRepeatedInfo with GetType().
            LogService.RegisterRepeatedInfoObject(GetType());
        }

        #region Public Methods

        public override bool Activate()
        {
            lock (this)
            {
                // A start or stop is still in flight, so the request is only flagged;
                // OnReplyStopCamera calls Activate again when the stop completes, and true is
                // returned because the activation is still expected.
                if (CurrentState != State.Deactivated)
                {
                    _bDelayActivate = true;
                    LogService.LogWarning("PlaybackStream::Activate: Current state is not Deactivated.wait...");
                    return true;
                }

                // Clears the flags that belong to the previous session, since they decide whether
                // OnReplyStopCamera reports an error.
                _bDelayActivate = false;
                _bIsVideoFormatSupported = true;
                _bIsPlaybackDown = false;

                // get url from device 
                PlaybackDevice device = Device as PlaybackDevice;
                if (null == device)
                    return false;

                SetVideoFormat(VideoFormat.Unknown);  // must be first - updates image mode, used later by following Update*
                UpdateFps(string.Empty);
                UpdateIsConnected(true);
                UpdateConnectingMessage(string.Empty);
                SetImageSource(null);
                SetImageSize(new Size());

                // activate the camera via server
                SettingsService.RequestMaskingCompleted += new EventHandler<RequestCameraMaskingAsyncEventArgs>(OnReplyGetCameraMasking);
                // The state stays Deactivated until the masking reply arrives; that handler sends
                // the start request and only then sets Activating.
                SettingsService.RequestCameraMaskingSettings(device.Uri, device);

                return true;
            }
        }

        public override bool Deactivate()
        {
            lock (this)
            {
                // Mirrors Activate: HandleActivationReply checks this flag and calls Deactivate
                // once the start succeeds.
                if (CurrentState != State.Activated)
                {
                    _bDelayDeactivate = true;
                    LogService.LogWarning("PlaybackStream::Deactivate: Current state is not Activated.wait...");
                    return true;
                }

                _bDelayDeactivate = false;

                // get url from device 
                PlaybackDevice device = Device as PlaybackDevice;
                if (null == device)
                    return false;

                // Stops event callbacks here, so no end-of-stream or format events reach this
                // stream while it is stopping.
                EventsManager.Instance.Unregister(this);

                // The stop URL uses only the context id, unlike the start URL, which also carries
                // the camera URI.
                string url = String.Format("{0}stream/{1}", SourceHost.BasicUrl, device.ContextId);

                try
                {
                    // stop the camera via server
                    HttpUtil.RequestGetWebResponse(url, HttpUtil.DELETE, null, OnReplyStopCamera, null);
                    // Set only after the request has been issued, so a throwing request falls to
                    // the catch and leaves the state Deactivated.
                    CurrentState = State.Deactivating;
                    MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                    if (null != masterViewModel)
                        masterViewModel.AddOperation(this, LocalizationManager.Instance.LoadString("StoppingPlaybackCamera", device.Name, device.AssistantName));
                    // The streams manager is notified as soon as the stop is sent, before the
                    // server has replied.
                    StreamsManager.Instance.OnPlaybackVideoDeactivated(this, true);
                    return true;
                }
                catch (Exception)
                {
                    LogService.LogError("PlaybackStream::Deactivate: Request failed");
                    CurrentState = State.Deactivated;
                }
                // Callers treat false as a failed stop and raise the deactivated event with false
                // themselves.
                return false;
            }
        }

        //
        // Called once for every video frame - when it arrives
        //
        public override void HandleNewVideoFrame(byte[] aFrameBytes,
            VideoFormat format, ulong timeStamp, int width, int height)
        {
            _lastReceivedFrameTick = Environment.TickCount;

            long fileTime = (long)timeStamp * 10000;
            DateTime dateTime = DateTime.FromFileTimeUtc(fileTime);

            // Set while a pause is in flight, so frames already queued at the old speed are
            // dropped instead of shown.
            if (_discardNewFrames)
            {
                // Frames that are dropped are still wrapped with IsAckNeeded set, so DiscardFrame
                // can acknowledge them to the server.
                VideoFrame f = new VideoFrame
                {
                    FrameBytes = aFrameBytes,
                    VideoFormat = format,
                    Timestamp = timeStamp,
                    Width = width,
                    Height = height,
                    IsAckNeeded = true  // we need to ack the frame from the server
                };
                DiscardFrame(f);
                return;
            }

            base.HandleNewVideoFrame(aFrameBytes, format, timeStamp, width, height);
        }

        public override IEnumerable<ulong> GetContextIds()
        {
            // A playback stream always holds exactly one context id; the cast throws if Device is
            // not a PlaybackDevice.
            return new List<ulong> { ((PlaybackDevice)Device).ContextId };
        }

        /// <summary>
        /// Always returns false, so callers cannot change parameters on an active playback this
        /// way.
        /// </summary>
        public override bool ChangeParams(VideoActivateParams videoParams)
        {
            // Playback is changed through its speed and pause requests.
            return false;
        }

        #endregion

        #region Protected methods

        // device image source 
        public override void SetImageSource(ImageSource source)
        {
            // This override and the setters below write to the device only when it is a
            // PlaybackCamera; on any other device they do nothing.
            PlaybackCamera camera = Device as PlaybackCamera;
            if (null != camera)
                camera.ImageSource = source;
        }

        public override void SetVideoFormat(VideoFormat format)
        {
            PlaybackCamera camera = Device as PlaybackCamera;
            if (null != camera)
                camera.VideoFormat = format;
        }

        public override void UpdateFps(string sFpsDescription)
        {
            PlaybackCamera camera = Device as PlaybackCamera;
            if (null != camera)
                camera.Fps = sFpsDescription;
        }

        public override void UpdateConnectingMessage(string sConnectingMessage)
        {
            PlaybackCamera camera = Device as PlaybackCamera;
            if (null != camera)
                camera.ConnectingMessage = sConnectingMessage;
        }

        public override void UpdateIsConnected(bool bIsConnected)
        {
            PlaybackCamera camera = Device as PlaybackCamera;
            if (null != camera)
                camera.IsConnected = bIsConnected;
        }

        public override void SetImageSize(Size size)
        {
            PlaybackCamera camera = Device as PlaybackCamera;
            if (null != camera)
            {
                camera.PictureWidth = size.Width;
                camera.PictureHeight = size.Height;
            }
        }

        public override string GetDeviceName()
        {
            return ((PlaybackDevice)Device).Name;
        }

        /// <summary>
        /// Stores the frame time in the same units that the speed change sends as its resume point:
        /// milliseconds since 1601 UTC.
        /// </summary>
        public override void SetNewFrameTime(DateTime frameTime)
        {
            long fileTime = frameTime.ToFileTimeUtc();
            // TimeSpan ticks and file time both count 100 ns, so TotalMilliseconds is fileTime /
            // 10000; for example, fileTime 123456789 gives 12345.6789, truncated to 12345.
            _lastVideoTimestamp = (ulong)TimeSpan.FromTicks(fileTime).TotalMilliseconds;
            ((PlaybackDevice)Device).LastFrameTime = frameTime;
        }

        #region IFrameHandler

        public override void OnVideoEventEndOfFile(ulong nContextId)
        {
            // Reaching the end of the recorded file leaves the session open but paused, so a later
            // speed request resumes it.
            Execute.Instance.PostToUiThread(param =>
            {
                // pause the playback
                ((PlaybackDevice)Device).IsPaused = true;
                _playbackStreamState = PlaybackStreamState.Paused;

                ResetDisplay();
            }, null);
        }

        public override void OnVideoEventEndOfStream(ulong nContextId)
        {
            Execute.Instance.PostToUiThread(param =>
            {
                PlaybackCamera camera = Device as PlaybackCamera;
                MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                LogService.LogRepeatedInfo("OnVideoEventEndOfStream()", GetType());

                // The event is ignored while starting or stopping; only an active stream is torn
                // down.
                if (Stream.State.Activated == CurrentState)
                {
                    // Marks the session as down so that OnReplyStopCamera does not add a second
                    // error for the stop reply.
                    _bIsPlaybackDown = true;
                    if ((null != masterViewModel) && (null != camera))
                        masterViewModel.AddError(LocalizationManager.Instance.LoadString("PlaybackCameraDown", camera.Name, camera.AssistantName));
                    // Deactivate is posted again rather than called here, so it runs after this
                    // callback has finished on the UI thread.
                    Execute.Instance.PostToUiThread(OnSwitchToDeactivate, null);
                }
            }, null);
        }

        public override void OnVideoEventNoPlaybackRecord(ulong nContextId)
        {
            Execute.Instance.PostToUiThread(param =>
            {
                PlaybackDevice device = Device as PlaybackDevice;
                MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

                // Only an error is shown; the state is left unchanged, so the session stays open.
                if (CurrentState == State.Activating || CurrentState == State.Activated)
                {
                    if ((null != masterViewModel) && (null != device))
                        masterViewModel.AddError(LocalizationManager.Instance.LoadString("NoPlaybackRecord", device.Name));
                }
            }, null);
        }

        public override void OnVideoEventUnsupportedResolution(ulong nContextId)
        {
            Execute.Instance.PostToUiThread(param =>
            {
                PlaybackDevice device = Device as PlaybackDevice;
                MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

                if (Stream.State.Activated == CurrentState)
                {
                    // Clearing this suppresses the stop-reply error, because the
                    // unsupported-resolution error has already been shown.
                    _bIsVideoFormatSupported = false;
                    if ((null != masterViewModel) && (null != device))
                        masterViewModel.AddError(LocalizationManager.Instance.LoadString("PlaybackVideoResolutionUnsupported", device.Name, device.AssistantName));
                    // A false Deactivate means no stop request went out, so listeners are told
                    // here that deactivation failed.
                    if (!Deactivate())
                        RaiseDeactivatedEvent(false);
                }
            }, null);
        }

        public override void OnVideoEventUnsupportedFormat(ulong nContextId)
        {
            Execute.Instance.PostToUiThread(param =>
            {
                PlaybackDevice device = Device as PlaybackDevice;
                MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

                if (Stream.State.Activated == CurrentState)
                {
                    // The unsupported-format error has already been shown, so the stop-reply error
                    // is suppressed as in the resolution case.
                    _bIsVideoFormatSupported = false;
                    if ((null != masterViewModel) && (null != device))
                        masterViewModel.AddError(LocalizationManager.Instance.LoadString("PlaybackVideoFormatUnsupported", device.Name, device.AssistantName));
                    if (!Deactivate())
                        RaiseDeactivatedEvent(false);
                }
            }, null);
        }
        #endregion
        #endregion

        #region Private Methods

        /// <summary>
        /// Step and speed waiting for the pause to finish; they are replayed by the pause or
        /// end-of-chunk handler.
        /// </summary>
        private uint _nPlaySpeed;
        /// <summary>
        /// Position of the last shown frame in milliseconds since 1601 UTC, sent as the start point
        /// when speed changes.
        /// </summary>
        private ulong _lastVideoTimestamp;
        /// <summary>
        /// Local Playing/Paused mirror; RequestChangePlaybackSpeed reads it to decide whether it
        /// must pause first.
        /// </summary>
        private PlaybackStreamState _playbackStreamState;
        private int _nPlayStep;
        private int _lastReceivedFrameTick;
        /// <summary>
        /// A pending Activate or Deactivate request that arrived while a start or stop reply was
        /// still outstanding.
        /// </summary>
        private bool _bDelayActivate;
        private bool _bDelayDeactivate;
        /// <summary>
        /// This flag and _bIsVideoFormatSupported record that an error was already reported, so a
        /// failing stop reply is not reported again.
        /// </summary>
        private bool _bIsPlaybackDown;
        /// <summary>
        /// Set when a speed change is waiting for a pause to finish.
        /// </summary>
        private bool _bDelayChangePlaybackSpeed;
        /// <summary>
        /// True from a successful pause request until the end-of-chunk, play-completed or plain
        /// pause-completed handler clears it.
        /// </summary>
        private bool _discardNewFrames;
        private bool _bIsVideoFormatSupported = true;

        /// <summary>
        /// Second stage of Activate: applies the masking and sends the start request.
        /// </summary>
        private void OnReplyGetCameraMasking(object sender, RequestCameraMaskingAsyncEventArgs e)
        {
            lock (this)
            {
            // The masking event is shared across devices, so replies for other devices are ignored
            // and the handler stays subscribed until its own reply arrives.
            if (e.Device == Device)
            {
                SettingsService.RequestMaskingCompleted -= OnReplyGetCameraMasking;

                PlaybackCamera camera = e.Device as PlaybackCamera;
                    // A failed or empty masking reply does not stop activation; the start request
                    // is sent anyway.
                    if (e.Exception == null && e.Masking != null)
                    {
                        camera.Masking = e.Masking;
                    }


                // activate the camera via server
                PlaybackVideoActivateParams videoParams = ActivateParams as PlaybackVideoActivateParams;
                // For example, the starttime value is the init time in milliseconds since 1601
                // UTC, as computed by ConvertDateTimeToLong.
                string url = String.Format("{0}playback/{1}/stream/{2}", SourceHost.BasicUrl, camera.Uri, camera.ContextId);
                string query = String.Format("assistanturi={0}&starttime={1}",
                    HttpUtility.UrlEncode(videoParams.AssistantUri),
                    ConvertDateTimeToLong(videoParams.InitTime));

                try
                {
                    HttpUtil.RequestGetWebResponse(url, HttpUtil.POST, query, null, OnReplyStartCamera, null);
                    // Events are registered only once the start request is out, which pairs with
                    // the Unregister calls in Deactivate and in a failed activation reply.
                    CurrentState = State.Activating;
                    EventsManager.Instance.Register(this);
                    MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                    if (null != masterViewModel) masterViewModel.AddOperation(this, LocalizationManager.Instance.LoadString("StartingPlaybackCamera", camera.Name, camera.AssistantName));
                }
                catch (Exception)
                {
                    LogService.LogError("PlaybackStream::Activate: Request failed");
                    CurrentState = State.Deactivated;
                }
            }

            }
        }



        /// <summary>
        /// End of the last chunk sent at the old speed; this is the point where a deferred speed
        /// change can be sent safely.
        /// </summary>
        public override void OnVideoEndOfPlaybackChunk(ulong nContextId)
        {
            Execute.Instance.PostToUiThread(param =>
            {
                MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                LogService.LogRepeatedInfo("OnVideoEndOfPlaybackChunk()", GetType());
                ResetDisplay();
                // Frames after this belong to the new request, so they are shown again.
                _discardNewFrames = false;
                if (null != masterViewModel)
                    masterViewModel.RemoveOperation(this);
                _playbackStreamState = PlaybackStreamState.Paused;
                // The flag is cleared before the call, so that the pause-completed handler,
                // whichever comes second, does not send the same change again.
                if (_bDelayChangePlaybackSpeed)
                {
                    _bDelayChangePlaybackSpeed = false;
                    RequestChangePlaybackSpeed(_nPlayStep, _nPlaySpeed);
                }
            }, null);
        }

        private void OnSwitchToDeactivate(object o)
        {
            if (!Deactivate())
                RaiseDeactivatedEvent(false);
        }

        /// <summary>
        /// Returns whole milliseconds since 1601 UTC; for example, 25,000,000 file-time units
        /// divide to 2500.
        /// </summary>
        private long ConvertDateTimeToLong(DateTime time)
        {
            // to file time (100 nanoseconds from 1/1/1601)
            long fileTime = time.ToFileTimeUtc();
            // return a millisecond rendering
            return fileTime / 10000;
        }

        // Response from a 'StartCamera' asynchronous call
        private void OnReplyStartCamera(WebResponse webResponse, object state)
        {
            // The reply comes from a web request callback, so all view-model and state changes are
            // moved to the UI thread.
            Execute.Instance.PostToUiThread(param =>
            {
            Response response = ResponseHelper.GetResponseFromWebResponse(webResponse);
            // A missing or unreadable response becomes a local error response, so the code below
            // always has a header result to check.
            if (response == null)
                response = ResponseHelper.CreateErrorResponse("");  // create local error response

            MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            if (null != masterViewModel)
                masterViewModel.RemoveOperation(this);

            if (null != masterViewModel && !ResponseHelper.IsResponseOk(response))
            {
                masterViewModel.AddError(LocalizationManager.Instance.LoadErrorString(response.Header.Result) );
            }

            // The header result decides the state: zero means the camera started.
            HandleActivationReply(response.Header.Result);
            }, null);
        }

        /// <summary>
        /// Completes activation from the server result and replays a Deactivate that was requested
        /// while starting.
        /// </summary>
        private void HandleActivationReply(int nResult)
        {
            if (nResult == 0)   // success
            {
                CurrentState = State.Activated;

                PlaybackDevice device = Device as PlaybackDevice;
                if (null != device)
                {
                    device.PlaybackSpeed = PlaybackSpeedEnum.Forward1;
                    device.IsPaused = false;
                    _playbackStreamState = PlaybackStreamState.Playing;
                }

                // A stop requested during start is sent now; on success no activated event is
                // raised, because the stream is already stopping.
                if (_bDelayDeactivate)
                {
                    LogService.LogInfo("PlaybackStream::HandleActivationReply: Calling Deactivate");
                    if (!Deactivate())
                    {
                        RaiseDeactivatedEvent(false);
                        return;
                    }
                }
                else
                {
                    RaiseActivatedEvent(true);
                    return;
                }
            }
            else
            {
                // A failed start undoes the Register from the masking reply and drops any pending
                // deactivate, since there is nothing to stop.
                EventsManager.Instance.Unregister(this);
                LogService.LogInfo("PlaybackStream::HandleActivationReply: Done");
                _bDelayDeactivate = false;
                CurrentState = State.Deactivated;
                RaiseActivatedEvent(false);
            }
        }

        // Response from a 'StopCamera' asynchronous call
        private void OnReplyStopCamera(WebResponse webResponse, object state)
        {
            // Also runs on the UI thread; after this the stream is Deactivated whatever the server
            // replied.
            Execute.Instance.PostToUiThread(param =>
            {
            LogService.LogInfo("PlaybackStream::StopCameraResponse: Reset");

            Response response = ResponseHelper.GetResponseFromWebResponse(webResponse);
            if (response == null)
                response = ResponseHelper.CreateErrorResponse("");  // create local error response

            MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            if (null != masterViewModel)
            {
                masterViewModel.RemoveOperation(this);

                // only report error if we had no problems in previous activation
                if (_bIsVideoFormatSupported && !_bIsPlaybackDown && !ResponseHelper.IsResponseOk(response))
                {
                    masterViewModel.AddError(LocalizationManager.Instance.LoadErrorString(response.Header.Result) );
                }
            }

            CurrentState = State.Deactivated;

            // Replays an Activate that arrived during the stop; Activate clears the flag itself
            // now that the state is Deactivated.
            if (_bDelayActivate)
            {
                LogService.LogInfo("PlaybackStream::StopCameraResponse: Calling Activte");
                if (!Activate())
                    RaiseActivatedEvent(false);
            }
            }, null);
        }

        /// <summary>
        /// Runs once per speed change: the handler unsubscribes itself after moving the stream to
        /// Playing.
        /// </summary>
        private void OnPlaybackServicePlayCompleted(bool bSuccess, ulong nDviceContext, int nPlayStep, uint nPlaySpeed)
        {
            Execute.Instance.PostToUiThread(param =>
            {
            PlaybackDevice device = Device as PlaybackDevice;
            MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            if (null != masterViewModel)
                masterViewModel.RemoveOperation(this);

            device.IsPaused = false;
            _playbackStreamState = PlaybackStreamState.Playing;

            // Ends the discard window in case no end-of-chunk message arrived for the pause.
            _discardNewFrames = false;

            PlaybackVideoService.PlayCompleted -= OnPlaybackServicePlayCompleted;
            }, null);
        }

        /// <summary>
        /// Runs once per pause request: it marks the stream paused, unsubscribes itself and either
        /// finishes a plain pause or drives a deferred speed change.
        /// </summary>
        private void OnPlaybackVideoServicePauseCompleted(bool bSuccess, ulong nDviceContext)
        {
            Execute.Instance.PostToUiThread(param =>
            {
            PlaybackDevice device = Device as PlaybackDevice;
            MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            LogService.LogRepeatedInfo("OnPlaybackVideoServicePauseCompleted: Pause completed. Result - " + bSuccess, GetType());
            ResetDisplay();

            device.IsPaused = true;
            _playbackStreamState = PlaybackStreamState.Paused;

            PlaybackVideoService.PauseCompleted -= OnPlaybackVideoServicePauseCompleted;

            // A speed change was waiting on this pause, so it continues either here or in the
            // end-of-chunk handler.
            if (_bDelayChangePlaybackSpeed)
            {
                // With success, _discardNewFrames stays set until OnVideoEndOfPlaybackChunk clears
                // it.
                if (!bSuccess)
                    _discardNewFrames = false;  // if the service failed to completed we will not get the expected end of chunk callback
                    
                // if not end of chunk call back .. wait for it
                if (_discardNewFrames)
                {
                    // The end-of-chunk handler will remove the operation and send the deferred
                    // change.
                    LogService.LogRepeatedInfo("OnPlaybackVideoServicePauseCompleted: Waiting for end of chunk message", GetType());
                    return;
                }

                if (null != masterViewModel)
                    masterViewModel.RemoveOperation(this);

                // The flag is cleared before sending, so the end-of-chunk handler does not repeat
                // the change.
                _bDelayChangePlaybackSpeed = false;
                RequestChangePlaybackSpeed(_nPlayStep, _nPlaySpeed);
            }
            else
            {
                // A plain pause with no change pending: close the operation and show frames again.
                if (null != masterViewModel)
                    masterViewModel.RemoveOperation(this);
                _discardNewFrames = false;
            }
            }, null);
        }

        #endregion

        #region IPlaybackManager
        /// <summary>
        /// When Playing, the request is split into a pause followed by a deferred change; when
        /// Paused, it is sent straight to the service, starting at the last shown frame.
        /// </summary>
        public bool RequestChangePlaybackSpeed(int nPlayStep, uint nPlaySpeed)
        {
            lock (this)
            {
            LogService.LogRepeatedInfo("PlaybackStream::RequestChangePlaybackSpeed: to: " + nPlayStep + "," + nPlaySpeed, GetType());
            // This and the other entry points use lock(this); the lock is reentrant, so the nested
            // RequestPausePlayback call below does not block.
            if (CurrentState != State.Activated)
            {
                LogService.LogErrorInfo("PlaybackStream::RequestChangePlaybackSpeed: State is not activated");
                return false;
            }
            PlaybackDevice device = Device as PlaybackDevice;
            if (null == device)
                return false;

            MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            // are we still playing?
            if (_playbackStreamState == PlaybackStreamState.Playing)
            {
                // Saved for the pause-completed or end-of-chunk handler, which sends them once the
                // old chunk is finished.
                _nPlayStep = nPlayStep;
                _nPlaySpeed = nPlaySpeed;
                // If the pause request fails, the code falls through and sends the change directly
                // while still playing.
                if (RequestPausePlayback())
                {
                    _bDelayChangePlaybackSpeed = true;
                    return true;
                }
            }

            _discardNewFrames = false;

            // Subscribed before the request, so a fast completion is not missed; the handler
            // unsubscribes itself.
            PlaybackVideoService.PlayCompleted += OnPlaybackServicePlayCompleted;

            // Converts the stored milliseconds back to file time only for the log line, by
            // multiplying by 10000.
            long fileTime = (long)_lastVideoTimestamp * 10000;
            LogService.LogRepeatedInfo("RequestChangePlaybackSpeed: Calling RequestChangePlaybackSpeed from - " + DateTime.FromFileTimeUtc(fileTime), GetType());
            // The last frame timestamp is the resume point, so playback continues from the frame
            // shown last.
            if (PlaybackVideoService.RequestChangePlaybackSpeed(device.ContextId, nPlayStep, nPlaySpeed, _lastVideoTimestamp))
            {
                if (null != masterViewModel)
                    masterViewModel.AddOperation(this, LocalizationManager.Instance.LoadString("ChangingPlaybackSpeed", device.Name, device.AssistantName));
                return true;
            }
            }
            return false;
        }

        /// <summary>
        /// Asks the service to pause; from a successful request onward, incoming frames are
        /// discarded until a completion or end-of-chunk handler clears the flag.
        /// </summary>
        public bool RequestPausePlayback()
        {
            lock (this)
            {
            if (CurrentState != State.Activated)
            {
                LogService.LogErrorInfo("PlaybackStream::RequestPausePlayback: State is not activated");
                return false;
            }
            PlaybackDevice device = Device as PlaybackDevice;
            if (null == device)
                return false;

            MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            // Subscribed before the call, for the same reason as PlayCompleted;
            // OnPlaybackVideoServicePauseCompleted removes itself.
            PlaybackVideoService.PauseCompleted += OnPlaybackVideoServicePauseCompleted;

            LogService.LogRepeatedInfo("RequestPausePlayback: Calling RequestPausePlayback()", GetType());
            if (PlaybackVideoService.RequestPausePlayback(device.ContextId))
            {
                if (null != masterViewModel)
                    masterViewModel.AddOperation(this, LocalizationManager.Instance.LoadString("PausingPlayback", device.Name, device.AssistantName));
                // Set only when the request succeeds, so a failed pause never leaves frames
                // hidden.
                _discardNewFrames = true;
                return true;
            }
            return false;
            }

        }
        #endregion
    }
}
