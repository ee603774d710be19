/*
 * Adapts frames pushed in from outside into the Silverlight media pipeline for live and playback
 * video and live audio. The public HandleNewVideoFrame and HandleNewAudioFrame methods stamp each
 * frame with the time gap since the previous one and queue it in _bufferedFrames. H264/MPEG and
 * audio frames then leave the queue through GetSampleAsync or through a frame arrival while a
 * sample request is pending, via SendSample and the Upload methods. JPEG frames leave it on a
 * background display thread that paces them and posts bitmaps to the UI thread. The media element
 * must call OpenMediaAsync before samples flow. Every dequeued frame that needs it is acknowledged
 * to the ack service, and the CurrentState setter starts or tears down the timer, the thread and
 * the context registrations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services.Ack;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Streams.Audio;
using Valnebex.Web.Silverlight.Core.Streams.Events;
using Valnebex.Web.Silverlight.Core.Streams.Video;

namespace Valnebex.Web.Silverlight.Core.Streams
{
    /// <summary>
    /// Subclasses supply the device-specific UI updates and event reactions through the abstract
    /// members, while this base class owns buffering, timing and acknowledgement.
    /// </summary>
    public abstract class Stream : MediaStreamSource, IFrameHandler
    {
        /// <summary>
        /// Picks the processing path: LiveAudio goes through the audio upload path, LiveVideo caps
        /// gaps over one second, and PlaybackVideo turns negative gaps positive and rescales gaps
        /// by playback speed.
        /// </summary>
        public enum StreamType
        {
            LiveVideo,
            PlaybackVideo,
            PlaybackVideoAndAudio,
            LiveAudio
        }
        
        /// <summary>
        /// Only Activated keeps the display thread and the timer running; the CurrentState setter
        /// treats every other value as a teardown.
        /// </summary>
        public enum State
        {
            Deactivated,
            Activating,
            Activated,
            Deactivating
        }
        
        /// <summary>
        /// Signature of the Activated and Deactivated events; bSuccessful carries the value handed
        /// to RaiseActivatedEvent or RaiseDeactivatedEvent.
        /// </summary>
        public delegate void StreamCallbackDelegate(Stream sender, bool bSuccessful);

        /// <summary>
        /// Tracks the handshake with the media element: Closed until OpenMediaAsync sets Opening,
        /// Active once InitializeVideoMedia or InitializeAudioMedia reports completion, and Closed
        /// again after CloseMedia or when DisplayProc exits. H264 frames that arrive while Closed
        /// are discarded.
        /// </summary>
        protected enum MediaElementState
        {
            Closed = 0,
            Opening,
            Active
        }
        
        /// <summary>
        /// Minimum queued frames before a video sample is uploaded; IsCanUploadSample also requires
        /// the device not to be paused.
        /// </summary>
        private const int VIDEO_MINIMUM_BUFFER_SIZE = 1;
        private const int AUDIO_MINIMUM_BUFFER_SIZE = 1;
        /// <summary>
        /// Audio start-up buffer: the threshold is 25 minus the samples already loaded, floored at
        /// 1. With 0 loaded, 25 frames must be queued; with 10 loaded, 15; from 24 onward, 1.
        /// </summary>
        private const int AUDIO_FIRST_SAMPLE_MINIMUM_BUFFER_SIZE = 25;

        private const int IMMEDIATE_ACK_COUNT = 200;
        /// <summary>
        /// Audio frames with a non-positive sample rate are counted. The sixth such frame, and
        /// every one after it, raises the unsupported-format event with context 0.
        /// </summary>
        private const int BAD_FRAME_INFO_LIMIT = 5;
        private const int TIME_LAG_CORRECT_THR_MS = 500;
        
        /// <summary>
        /// Runs DisplayProc for JPEG frames only. HandleJpegFrame creates it on the first JPEG
        /// frame while Activated, and the CurrentState setter joins it and drops it.
        /// </summary>
        private Thread _displayThread;
        /// <summary>
        /// Shared by the caller threads that push frames, the media pipeline's GetSampleAsync and
        /// the display thread. Every access locks on the queue itself. It holds VideoFrame,
        /// AudioFrame and EndOfFileFrame markers in arrival order.
        /// </summary>
        private Queue<Frame> _bufferedFrames = new Queue<Frame>();
        /// <summary>
        /// Built in InitializeAudioMedia; SendEmptyAudioSample and UploadAudioFrame read its bit
        /// depth and rate, so audio media must be initialized before they run.
        /// </summary>
        private WaveFormatEx _waveFormat;
        /// <summary>
        /// One-second timer created on the UI thread; its ticks refresh the connection status and
        /// write the hourly counters log.
        /// </summary>
        private DispatcherTimer _fpsTimer;
        
        private State _state = State.Deactivated;
        private MediaElementState _mediaElementState = MediaElementState.Closed;
        /// <summary>
        /// Set by each video frame; the timer reports the stream as lost once this is more than 30
        /// seconds old.
        /// </summary>
        private DateTime _lastReceivedDateTime = DateTime.Now;
        /// <summary>
        /// Running presentation time of the next sample. Video adds milliseconds and converts them
        /// to ticks at upload, audio adds ticks directly. It is reset to 0 on media initialization
        /// and on the first frame.
        /// </summary>
        private double _lastUploadedTimeStamp;
        /// <summary>
        /// Wall-clock time of the first frame; together with _firstReceivedTimeStamp it gives the
        /// time lag computed in UploadMpegFrame.
        /// </summary>
        private DateTime _firstReceivedDateTime = DateTime.Now;
        private int _badFrameInfoCount;
        private VideoFormat _videoFormat;

        private StreamType _streamType;
        private MediaStreamDescription _mediaStreamDescription;
        /// <summary>
        /// True while the pipeline has an outstanding GetSampleAsync request. SendSample clears it,
        /// so each request is answered with at most one sample, and frame arrivals upload only
        /// while it is set.
        /// </summary>
        private bool _bIsWaitingForSample;
        /// <summary>
        /// One empty attribute dictionary reused for every audio sample.
        /// </summary>
        private Dictionary<MediaSampleAttributeKeys, string> _emptySampleDictionary = new Dictionary<MediaSampleAttributeKeys, string>();
        /// <summary>
        /// False until the first frame after activation. That frame triggers HandleFirstFrame, and
        /// the flag is reset when the state leaves Activated.
        /// </summary>
        private bool _bGotOneFrame;
        /// <summary>
        /// Environment.TickCount of the last hourly summary; it starts at 0.
        /// </summary>
        private int _nLogTick;
        private int _nTotalReceived;
        private int _nTotalAcked;
        /// <summary>
        /// Timestamp of the previous frame, used to compute each frame's gap. A value of 0 means
        /// there is no previous frame, and the next video frame's gap is forced to 0.
        /// </summary>
        private ulong _lastReceivedTimeStamp;
        private ulong _firstReceivedTimeStamp;
        private ulong _restartsCount;

        /* time lag in milliseconds between actual time and time when frame was sent from server */
        private long _timeLag;
        
        /// <summary>
        /// Counts video frames on arrival, audio frames that pass the sample-rate check, and frames
        /// passed to DiscardFrame or HandleReceivedFrame.
        /// </summary>
        private int _recievedFramesCount;
        private int _displayedFramesCount;
        private int _bytesCounter;
        private int _nAudioSampleNeeded;
        /// <summary>
        /// Samples uploaded since the last media initialization or first frame. It drives the audio
        /// buffer threshold and the point at which AdjustMilisecondsDiff starts shortening gaps.
        /// </summary>
        private int _nSamplesLoaded;
        /// <summary>
        /// Incremented by every video and audio frame call, including rejected audio frames; it
        /// appears only in log lines.
        /// </summary>
        private int _framesCounter;
        
        private int _naturalHeight;
        private int _naturalWidth;

        /// <summary>
        /// Shared by all instances; each constructor takes its value as the stream id and
        /// increments it, so ids run 0, 1, 2 in creation order.
        /// </summary>
        private static int _streamCount;

        private int _streamId;

        public abstract bool Activate();
        public abstract bool Deactivate();
        public abstract bool ChangeParams(VideoActivateParams videoParams);
        public abstract void SetImageSource(ImageSource source);
        public abstract void SetVideoFormat(VideoFormat format);
        public abstract void UpdateFps(string sFpsDescription);
        public abstract void UpdateConnectingMessage(string sConnectingMessage);
        public abstract void UpdateIsConnected(bool bIsConnected);
        public abstract void SetImageSize(Size size);
        public abstract string GetDeviceName();
        public abstract void SetNewFrameTime(DateTime frameTime);
        public abstract void OnVideoEventEndOfFile(ulong nContextId);
        public abstract void OnVideoEventEndOfStream(ulong nContextId);
        public abstract void OnVideoEventNoPlaybackRecord(ulong nContextId);
        public abstract void OnVideoEventUnsupportedResolution(ulong nContextId);
        public abstract void OnVideoEventUnsupportedFormat(ulong nContextId);
        public abstract void OnVideoEndOfPlaybackChunk(ulong nContextId);
        public abstract IEnumerable<ulong> GetContextIds();
        
        public event StreamCallbackDelegate Activated;
        public event StreamCallbackDelegate Deactivated;
        
        /// <summary>
        /// Stores the type and takes the next sequential id. The DispatcherTimer is created inside
        /// a UI-thread callback because it ticks on the dispatcher of the thread that creates it.
        /// The null checks on _fpsTimer elsewhere cover the time before that callback has run.
        /// </summary>
        public Stream(StreamType streamType)
        {
            _streamType = streamType;

            _streamId = _streamCount;
            ++_streamCount;           

            Execute.Instance.SendToUiThread(s =>
            {
                _fpsTimer = new DispatcherTimer();
                _fpsTimer.Interval = TimeSpan.FromMilliseconds(1000);
                _fpsTimer.Tick += OnFpsTimerTick;
            }, null);            
        }

        public object Device { get; set; }
        protected VideoFormat Format { get { return this._videoFormat; } }

        /// <summary>
        /// The setter acts only on an actual change. Leaving Activated stops the display thread and
        /// the timer, acknowledges and empties the queue, unregisters every context and re-arms
        /// first-frame handling. Entering Activated registers the contexts and starts the timer.
        /// </summary>
        public State CurrentState
        {
            get
            {
                return this._state;
            }
            protected set
            {
                if (this._state != value)
                {
                    // The new value is stored before the join because DisplayProc loops while
                    // _state is Activated. Setting it first lets the thread see the change and
                    // exit inside the one-second wait.
                    this._state = value;

                    if (this._state != State.Activated)
                    {
                        if (_displayThread != null)
                        {
                            // The join is bounded at one second. The reference is dropped either
                            // way, so the next JPEG frame after reactivation starts a new thread.
                            _displayThread.Join(1000);
                        }
                        _displayThread = null;
                        Execute.Instance.SendToUiThread(s =>
                        {
                            if (_fpsTimer != null && _fpsTimer.IsEnabled)
                            {
                                this._fpsTimer.Stop();
                            }
                        }, null);              
                        // Queued frames are acknowledged as they are removed, so the ack service
                        // sees them as handled and not as lost.
                        ClearBufferedFrames();
                        
                        // Unregistration mirrors the registration done on activation and in
                        // HandleFirstFrame, for the context ids the subclass reports.
                        foreach (var contextId in GetContextIds())
                        {
                            StreamsAckManagementService.Instance.Unregister(contextId);
                        }
                        this._bGotOneFrame = false;
                    }
                    else
                    {
                        foreach (var contextId in GetContextIds())
                        {
                            StreamsAckManagementService.Instance.Register(contextId);
                        }
                        Execute.Instance.SendToUiThread(s =>
                        {
                            if (_fpsTimer != null)
                            {
                                this._fpsTimer.Start();
                            }
                        }, null);
                    }
                }
            }
        }

        public VideoActivateParams ActivateParams { get; set; }

        public int NaturalHeight
        {
            get { return this._naturalHeight; }
            set { this._naturalHeight = value; }
        }

        public int NaturalWidth
        {
            get { return this._naturalWidth; }
            set { this._naturalWidth = value; }
        }

        /// <summary>
        /// Acknowledges and drops everything queued. Zeroing the last timestamp makes the next
        /// video frame's gap 0, rather than the distance from the position before the reset.
        /// </summary>
        public virtual bool ResetDisplay()
        {
            lock (this._bufferedFrames)
            {
                foreach (var frame in this._bufferedFrames)
                {
                    this.AcknowledgeFrame(frame);
                }

                this._bufferedFrames.Clear();
            }

            this._lastReceivedTimeStamp = 0;

            return true;
        }

        /// <summary>
        /// Called once a frame has been handed to the pipeline or the image, so the acknowledgement
        /// reflects actual display.
        /// </summary>
        protected void HandleDisplayedFrame(Frame frame)
        {
            this._displayedFramesCount++;
            this.AcknowledgeFrame(frame);
        }

        protected void HandleReceivedFrame(Frame frame)
        {
            this._recievedFramesCount++;            
        }

        /// <summary>
        /// Counts the frame as received and acknowledges it without displaying it. The last
        /// timestamp still advances, so the next frame's gap is measured from the discarded one.
        /// </summary>
        protected void DiscardFrame(Frame frame)
        {
            this._recievedFramesCount++;
            this._nTotalReceived++;
            this._lastReceivedTimeStamp = frame.Timestamp;
            this.AcknowledgeFrame(frame);
        }

        /// <summary>
        /// Frames with IsAckNeeded false are skipped, such as end-of-file markers, merged frames
        /// and generated silence. For each context id, the current queue length is reported to the
        /// ack service together with the displayed frame.
        /// </summary>
        protected virtual void AcknowledgeFrame(Frame frame)
        {
            if (!frame.IsAckNeeded)
            {
                return;
            }

            this._nTotalAcked++;
            foreach (var contextId in GetContextIds())
            {
                StreamsAckManagementService.Instance.HandleNewDisplayedFrame(contextId,(ulong) _bufferedFrames.Count);
            }
        }

        /// <summary>
        /// Posts to the UI thread so handlers run there. The handler is checked when the post runs,
        /// not when it is queued.
        /// </summary>
        protected void RaiseActivatedEvent(bool bResult)
        {
            Execute.Instance.PostToUiThread(state =>
            {
                if (Activated != null)
                {
                    Activated(this, bResult);
                }
            }, null);
        }

        /// <summary>
        /// Same UI-thread posting as RaiseActivatedEvent, for the Deactivated event.
        /// </summary>
        protected void RaiseDeactivatedEvent(bool bResult)
        {
            Execute.Instance.PostToUiThread(state =>
            {
                if (Deactivated != null)
                {
                    Deactivated(this, bResult);
                }
            }, null);
        }
        
        /// <summary>
        /// Live devices keep the original gap. Otherwise the speed comes from the PlaybackDevice or
        /// PlaybackGroup, falling back to Forward1 for other device types. Steps 1 and 2 scale the
        /// gap by 100/percent/step with integer division; for example, a 40 ms gap at 50 percent
        /// and step 1 gives 40*100/50/1 = 80. Step 21 returns a fixed 200, and every other step
        /// returns 100. Steps 1 and 2 need a nonzero percent.
        /// </summary>
        protected long CalcActualFramesDiffForPlaybackStream(long nOriginalDiff)
        {
            int playbackSpeedStep = 0;
            uint playbackCoeff = 0;
            PlaybackSpeedEnum playbackSpeed = PlaybackSpeedEnum.Forward1;
            if (Device is LiveDevice)
            {
                return nOriginalDiff;
            }
            else if (Device is PlaybackDevice)
            {
                PlaybackDevice _device = Device as PlaybackDevice;
                playbackSpeed = _device.PlaybackSpeed;
            }
            else if (Device is PlaybackGroup)
            {
                PlaybackGroup _device = Device as PlaybackGroup;
                playbackSpeed = _device.PlaybackSpeed;
            }

            playbackSpeedStep = PlaybackSpeedUtil.PlaybackSpeedEnumToPlayStep(playbackSpeed);
            playbackCoeff = PlaybackSpeedUtil.PlaybackSpeedEnumToSpeedPercent(playbackSpeed);
            // The absolute value lets reverse speeds share the forward cases.
            playbackSpeedStep = Math.Abs(playbackSpeedStep); //Changed to support playback in reverse
            switch (playbackSpeedStep)
            {
                case 1:
                case 2:
                    return (nOriginalDiff * 100) / playbackCoeff / playbackSpeedStep;
                case 21:
                    return (200);
                case 25:
                case 50:
                case 100:
                    return 100;

                default:
                    return 100;
            }
        }

        /// <summary>
        /// Same device lookup as CalcActualFramesDiffForPlaybackStream. Every Backward speed listed
        /// counts as reverse, and live devices and all other speeds count as forward.
        /// </summary>
        protected bool IsPlaybackRunningBackwards()
        {
            PlaybackSpeedEnum playbackSpeed = PlaybackSpeedEnum.Forward1;
            if (Device is LiveDevice)
            {
                return false;
            }
            else if (Device is PlaybackDevice)
            {
                PlaybackDevice _device = Device as PlaybackDevice;
                playbackSpeed = _device.PlaybackSpeed;
            }
            else if (Device is PlaybackGroup)
            {
                PlaybackGroup _device = Device as PlaybackGroup;
                playbackSpeed = _device.PlaybackSpeed;
            }

            switch (playbackSpeed)
            {
                case PlaybackSpeedEnum.Backward100:
                case PlaybackSpeedEnum.Backward50:
                case PlaybackSpeedEnum.Backward10:
                case PlaybackSpeedEnum.Backward5:
                case PlaybackSpeedEnum.Backward2:
                case PlaybackSpeedEnum.Backward1:
                case PlaybackSpeedEnum.Backward1_2:
                case PlaybackSpeedEnum.Backward1_4:
                    return true;

                default:
                    return false;
            }
        }

        #region Stream handling methods

        /// <summary>
        /// Entry point for each video frame. It records arrival, updates the format and natural
        /// size, builds a VideoFrame with the gap from the previous timestamp, normalizes that gap
        /// by stream type, and routes the frame to the JPEG or H264/MPEG handler. The order
        /// matters: HandleFirstFrame must run before the gap is computed so the first frame's gap
        /// is 0.
        /// </summary>
        public virtual void HandleNewVideoFrame(byte[] aFrameBytes, VideoFormat format, ulong timeStamp, int width, int height)
        {
            this._lastReceivedDateTime = DateTime.Now;
            this._framesCounter++;
            
            LogService.LogWarning(string.Format("Stream::HandleNewVideoFrame context={0} _framesCounter={1} bytes={2} timestamp={3}",
                                                GetContextIds().FirstOrDefault(), this._framesCounter, aFrameBytes != null ? aFrameBytes.Length : 0, timeStamp));
        
            this.SetVideoFormat(format);

            // The first frame after activation registers contexts, clears leftovers and sets the
            // last timestamp to this frame's timestamp, so its own gap comes out 0.
            if (!this._bGotOneFrame)
            {
                this.HandleFirstFrame(timeStamp);
            }
            
            // A non-positive width or height leaves the previous natural size in place.
            if (height > 0 && width > 0)
            {
                this._naturalHeight = height;
                this._naturalWidth = width;
            }

            this._recievedFramesCount++;
            this._nTotalReceived++;
            // The gap is computed in unsigned arithmetic and then cast. An older timestamp
            // therefore comes out negative; for example, 1000 after 1040 yields -40, which the
            // checks below handle.
            var frame = new VideoFrame
                            {
                                DiffFromLastTimestamp = (long)(timeStamp - this._lastReceivedTimeStamp),
                                FrameBytes = aFrameBytes,
                                Height = height,
                                Timestamp = timeStamp,
                                Width = width,
                                VideoFormat = format,
                                IsAckNeeded = true
                                            };

            // Covers the case after ResetDisplay, where the last timestamp is 0 while the
            // first-frame flag is still set. Without it, the gap would equal the full timestamp.
            if (this._lastReceivedTimeStamp == 0)
            {
                frame.DiffFromLastTimestamp = 0;
                this._lastReceivedTimeStamp = timeStamp;

            }

            // An empty payload is acknowledged and dropped before the last timestamp moves. The
            // next frame's gap then spans back over the empty one.
            if (aFrameBytes == null || aFrameBytes.Length == 0)
            {
                this.AcknowledgeFrame(frame);
                return;
            }

            // A backwards jump is kept as a positive gap for playback video, which can run in
            // reverse. Other types treat it as no gap.
            if (frame.DiffFromLastTimestamp < 0)
            {
                if (this._streamType == StreamType.PlaybackVideo)
                {
                    frame.DiffFromLastTimestamp = Math.Abs(frame.DiffFromLastTimestamp);
                }
                else
                {
                    frame.DiffFromLastTimestamp = 0;
                }
            }

            long nDiffLog = frame.DiffFromLastTimestamp;
            if (this._streamType == StreamType.PlaybackVideo)
            {
                frame.DiffFromLastTimestamp = CalcActualFramesDiffForPlaybackStream(frame.DiffFromLastTimestamp);
            }

            // The log runs only when playback scaling changed the value. Live devices return the
            // gap unchanged, so they never reach the cast to PlaybackDevice here.
            if (nDiffLog != frame.DiffFromLastTimestamp)
            {
                LogService.LogRepeatedInfo(string.Format("Diff changed to {0} from {1}. Current speed in the object is {2}",
                                                         frame.DiffFromLastTimestamp, nDiffLog,
                                                         this.Device is PlaybackGroup ? ((PlaybackGroup)this.Device).PlaybackSpeed : ((PlaybackDevice)this.Device).PlaybackSpeed), this.GetType());
            }

            this._lastReceivedTimeStamp = timeStamp;

            // A live stall longer than a second collapses to 1 ms, so a burst after a pause is not
            // spread out over the original gap.
            if (this._streamType == StreamType.LiveVideo)
            {
                if (frame.DiffFromLastTimestamp > 1000)
                {
                    frame.DiffFromLastTimestamp = 1;
                }
            }
            if (frame.DiffFromLastTimestamp > 1500)
            {
                LogService.LogErrorInfo("HandleNewVideoFrame - DiffFromLastTimestamp is - " + frame.DiffFromLastTimestamp);
            }

            switch (format)
            {
                case VideoFormat.JPEG:
                    this.HandleJpegFrame(frame);
                    break;

                default: //H264 or MPEG
                    this.HandleH264Frame(frame);
                    break;
            }

            // Counts payload bytes only for frames that were handed on.
            this._bytesCounter += aFrameBytes.Length;            
        }

        /// <summary>
        /// Entry point for each audio frame. Frames with a bad sample rate are dropped without
        /// acknowledgement and counted toward the unsupported-format limit. Valid frames are timed
        /// against the previous timestamp, queued, and then offered to the media element through
        /// the private overload.
        /// </summary>
        public virtual void HandleNewAudioFrame(byte[] aFrameBytes, int sampleRate, ulong timeStamp)
        {
            this._framesCounter++;

            if (sampleRate <= 0)
            {
                this._badFrameInfoCount++;

                if (this._badFrameInfoCount > BAD_FRAME_INFO_LIMIT)
                {
                    this.OnEventUnsupportedFormat(0);
                }
                return;
            }

            if (!this._bGotOneFrame)
            {
                this.HandleFirstFrame(timeStamp);
            }

            this._recievedFramesCount++;
            var frame = new AudioFrame
                            {
                                SampleRate = sampleRate,
                                DiffFromLastTimestamp = (long)(timeStamp - this._lastReceivedTimeStamp),
                                FrameBytes = aFrameBytes,
                                Timestamp = timeStamp,
                                IsAckNeeded = true
                            };
            // Unlike video, the last timestamp advances even for an empty payload, and a negative
            // gap is left as it is.
            this._lastReceivedTimeStamp = timeStamp;

            if (aFrameBytes == null || aFrameBytes.Length == 0)
            {
                this.AcknowledgeFrame(frame);
                return;
            }

            lock (this._bufferedFrames)
            {
                this._bufferedFrames.Enqueue(frame);
            }

            this._bytesCounter += aFrameBytes.Length;
            this.HandleNewAudioFrame(frame);
        }

        public void OnEventEndOfStream(ulong nContextId)
        {
            this.OnVideoEventEndOfStream(nContextId);
        }

        /// <summary>
        /// Queues a marker instead of reporting at once, so end of file is reported only after the
        /// frames queued before it have been consumed by GetSampleAsync, SendVideoSample or
        /// DisplayProc. IsAckNeeded is false so clearing the queue does not acknowledge it.
        /// </summary>
        public void OnEventEndOfFile(ulong nContextId)
        {
            lock (this._bufferedFrames)
            {
                this._bufferedFrames.Enqueue(new EndOfFileFrame() { ContextID = nContextId, IsAckNeeded = false});
                
            }
        }

        public void OnEventNoPlaybackRecord(ulong nContextId)
        {
            this.OnVideoEventNoPlaybackRecord(nContextId);
        }

        public void OnEventUnsupportedResolution(ulong nContextId)
        {
            this.OnVideoEventUnsupportedResolution(nContextId);
        }

        public void OnEventUnsupportedFormat(ulong nContextId)
        {
            this.OnVideoEventUnsupportedFormat(nContextId);
        }

        /// <summary>
        /// Adds a localized error to the current master view model when one exists; with no master
        /// view model nothing happens.
        /// </summary>
        public void OnEventUnauthorizedAction(ulong nContextId)
        {
            MasterViewModel mvm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            if (mvm != null)
            {
                mvm.AddError(LocalizationManager.Instance.LoadString("4"));
            }
        }

        public void OnEventEndOfPlaybackChunk(ulong nContextId)
        {
            this.OnVideoEndOfPlaybackChunk(nContextId);
        }
        #endregion

        #region MediaStreamSource methods

        /// <summary>
        /// Acknowledges and drops queued frames. Moving to Closed makes later H264 frames be
        /// discarded until the media element calls OpenMediaAsync again.
        /// </summary>
        protected override void CloseMedia()
        {            
            LogService.LogErrorInfo(string.Format("Stream::CloseMedia context={0} _framesCounter={1}", GetContextIds().FirstOrDefault(), this._framesCounter));
            ClearBufferedFrames();
            this._mediaElementState = MediaElementState.Closed;
        }

        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
        }

        /// <summary>
        /// Pipeline request for the next sample. When not Activated, it answers with a null-stream
        /// sample, which the media pipeline treats as the end of the stream. Otherwise it flags the
        /// pending request, reports one leading end-of-file marker, and uploads if enough frames
        /// are queued. If not, it reports zero progress, and a later frame arrival fulfils the
        /// request.
        /// </summary>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            if (this._state != State.Activated)
            {
                this._bIsWaitingForSample = false;                

                this.ReportGetSampleCompleted(new MediaStreamSample(this._mediaStreamDescription, null, 0, 0, 0, new Dictionary<MediaSampleAttributeKeys, string>()));
                return;
            }

            lock (this._bufferedFrames)
            {
                this._bIsWaitingForSample = true;
                if (this._bufferedFrames.Count > 0 && this._bufferedFrames.Peek() is EndOfFileFrame)
                {
                    EndOfFileFrame frame = this._bufferedFrames.Dequeue() as EndOfFileFrame;
                    this.OnVideoEventEndOfFile(frame.ContextID);
                }
                if (this.IsCanUploadSample())
                {
                    if (this._streamType == StreamType.LiveAudio)
                    {
                        this.SendAudioSample();
                    }
                    else
                    {
                        this.SendVideoSample();
                    }
                }
                else
                {
                    LogService.LogInfo("GetSampleAsync: Buffering...");
                    this.ReportGetSampleProgress(0.0);
                }
            }
        }

        /// <summary>
        /// Moves to Opening. If a frame is already queued, media is initialized at once from that
        /// frame's kind; a head end-of-file marker initializes nothing. With an empty queue, the
        /// next video or audio frame handler sees Opening and initializes.
        /// </summary>
        protected override void OpenMediaAsync()
        {
            LogService.LogInfo("Stream::OpenMediaAsync()");

            this._mediaElementState = MediaElementState.Opening;
            this._restartsCount++;

            lock (this._bufferedFrames)
            {
                if (this._bufferedFrames.Count > 0)
                {
                    if (this._bufferedFrames.Peek() is VideoFrame)
                    {
                        VideoFrame frame = this._bufferedFrames.Peek() as VideoFrame;
                        this.InitializeVideoMedia(this._videoFormat, frame.Width, frame.Height);
                    }
                    else
                    {
                        if (this._bufferedFrames.Peek() is AudioFrame)
                        {
                            var frame = this._bufferedFrames.Peek() as AudioFrame;
                            this.InitializeAudioMedia(frame.SampleRate);
                        }
                    }
                    return;
                }
            }
        }


        /// <summary>
        /// Reports completion at the requested time without repositioning anything; the source
        /// already declares CanSeek false.
        /// </summary>
        protected override void SeekAsync(long seekToTime)
        {
            ReportSeekCompleted(seekToTime);
        }

        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
            
        }
        #endregion

        #region Display methods

        /// <summary>
        /// Resets timing to this frame: the last and first timestamps, the first wall-clock time
        /// and the running upload time. It also clears any frames queued before activation,
        /// acknowledging them. Live audio starts by requiring the full 25-frame buffer.
        /// </summary>
        private void HandleFirstFrame(ulong timeStamp)
        {
            LogService.LogInfo("HandleFirstFrame - First frame");

            foreach (var contextId in GetContextIds())
            {
                StreamsAckManagementService.Instance.Register(contextId);                
            }

            this._lastReceivedTimeStamp = timeStamp;
            this._firstReceivedTimeStamp = timeStamp;
            this._firstReceivedDateTime = DateTime.Now;
            this._lastUploadedTimeStamp = 0;

            this._bGotOneFrame = true;
            this._nSamplesLoaded = 0;
            this.ClearBufferedFrames();

            if (this._streamType == StreamType.LiveAudio)
            {
                this._nAudioSampleNeeded = AUDIO_FIRST_SAMPLE_MINIMUM_BUFFER_SIZE;
            }
        }

        /// <summary>
        /// The frame is already queued by the caller. If the media element is Opening, this frame's
        /// rate initializes audio media. If it is Closed, nothing happens until OpenMediaAsync.
        /// When Active, the queued audio is uploaded only if a request is pending and the buffer
        /// threshold is met.
        /// </summary>
        private void HandleNewAudioFrame(AudioFrame frame)
        {
            if (this._mediaElementState != MediaElementState.Active)
            {
                LogService.LogWarning("HandleNewAudioFrame: Media element is not active - " + this._mediaElementState);

                if (this._mediaElementState == MediaElementState.Opening)
                {
                    LogService.LogInfo("HandleNewAudioFrame: Calling InitializeMedia");                        
                    this.InitializeAudioMedia(frame.SampleRate);
                }
                else
                {
                    LogService.LogInfo("HandleNewAudioFrame: Calling Waiting for media element to request init");
                    //Waiting for request to init
                }

                return;

            }

            lock (this._bufferedFrames)
            {
                if (this.IsCanUploadSample())
                {
                    this.SendAudioSample();
                }
            }
        }

        private void HandleH264Frame(VideoFrame frame)
        {
            // Every non-JPEG format other than MPEG is treated as H264 for upload.
            this._videoFormat = frame.VideoFormat == VideoFormat.MPEG ? VideoFormat.MPEG : VideoFormat.H264;

            // A frame arriving before OpenMediaAsync or after CloseMedia is acknowledged and
            // dropped, so it is never queued.
            if (this._mediaElementState == MediaElementState.Closed)
            {
                LogService.LogErrorInfo(string.Format("Stream::HandleH264Frame context={0} MediaElementState is closed. Frame will be discarded!", GetContextIds().FirstOrDefault()));
                this.DiscardFrame(frame);
                frame = null;

                return;
            }
            // Only LiveVideo and PlaybackVideo streams queue the frame here.
            if (this._streamType == StreamType.LiveVideo)
            {
                this.DecomposeLiveFrame(frame);
            }
            else
            {
                if (this._streamType == StreamType.PlaybackVideo)
                {
                    this.DecomposePlaybackFrame(frame);
                }
            }

            // The frame stays queued. If the element is Opening, this frame initializes video
            // media, and the first GetSampleAsync afterwards can take it.
            if (this._mediaElementState != MediaElementState.Active)
            {
                LogService.LogErrorInfo(string.Format("Stream::HandleH264Frame context={0} Media element is not active - {1}",GetContextIds().FirstOrDefault(), this._mediaElementState));
                if (this._mediaElementState == MediaElementState.Opening)
                {
                    LogService.LogInfo(string.Format("Stream::HandleH264Frame context={0} Calling InitializeMedia", GetContextIds().FirstOrDefault()));
                    this.InitializeVideoMedia(this._videoFormat, frame.Width, frame.Height);
                }
                else
                {
                    LogService.LogInfo(string.Format("Stream::HandleH264Frame context={0} Calling Waiting for media element to request init", GetContextIds().FirstOrDefault()));
                    //Waiting for reqest for init
                }
                return;
            }
            
            lock (this._bufferedFrames)
            {
                if (this.IsCanUploadSample())
                {
                    this.SendVideoSample();
                }
            }
        }

        /// <summary>
        /// JPEG frames bypass the media pipeline. Marking the element Active and starting
        /// DisplayProc when Activated lets the thread pace frames and draw them as bitmaps. Frames
        /// queued while not Activated wait until activation clears them or a later frame starts the
        /// thread.
        /// </summary>
        private void HandleJpegFrame(VideoFrame frame)
        {
            this._videoFormat = VideoFormat.JPEG;
            
            lock (this._bufferedFrames)
            {
                this._bufferedFrames.Enqueue(frame);
            }

            if (this._displayThread == null)
            {
                if (this._state == State.Activated)
                {
                    this._mediaElementState = MediaElementState.Active;
                    this._displayThread = new Thread(this.DisplayProc);
                    this._displayThread.Start();
                }
            }
        }
        /// <summary>
        /// Loop run on the display thread until the state leaves Activated. It polls the queue
        /// every 10 ms, reports end-of-file markers, and waits 80 percent of each frame's gap
        /// before drawing; for example, a 100 ms gap gives (int)(100 - 20.0) = 80 ms of sleep. A
        /// paused playback device gets the frame acknowledged without drawing it.
        /// </summary>
        private void DisplayProc()
        {
            Frame frame;
            int nDelay = 0;
            ulong nDiff = 0;
            
            while (this._state == State.Activated)
            {                
                lock (this._bufferedFrames)
                {
                    if (this._bufferedFrames.Count == 0)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    frame = this._bufferedFrames.Dequeue();
                }

                if (frame is EndOfFileFrame)
                {
                    EndOfFileFrame endOfFile = frame as EndOfFileFrame;
                    this.OnVideoEventEndOfFile(endOfFile.ContextID);
                    continue;
                }

                
                var vFrame = frame as VideoFrame;
                
                nDiff = (ulong)frame.DiffFromLastTimestamp;
                // Waiting slightly less than the real gap keeps the display from falling behind
                // the incoming rate.
                nDelay = (int)(nDiff - (nDiff * 0.2));
                if (nDelay > 0)
                {
                    Thread.Sleep(nDelay);
                }

                if (this.IsDeviceReadyForDisplay())
                {
                    this.UploadJpegFrame(vFrame);
                }
                else
                {
                    this.AcknowledgeFrame(vFrame);
                }
            }
            
            // Returning to Closed on exit means a later H264 frame would be discarded until the
            // element reopens.
            this._mediaElementState = MediaElementState.Closed;
        }

        /// <summary>
        /// Describes a single non-seekable video stream with zero duration and a FourCC chosen by
        /// format: H264, MP42 for MPEG, or RGBA for JPEG. It resets the upload clock and counters,
        /// marks the element Active, and answers the pending OpenMediaAsync through
        /// ReportOpenMediaCompleted.
        /// </summary>
        private bool InitializeVideoMedia(VideoFormat format, int width, int height)
        {
            var streamDescriptions = new List<MediaStreamDescription>();
            var streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            var sourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();

            switch (format)
            {
                case VideoFormat.H264:
                    streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "H264";
                    break;

                case VideoFormat.MPEG:
                    streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "MP42";
                    break;

                case VideoFormat.JPEG:
                    streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "RGBA";
                    break;
            }


            this._mediaStreamDescription = new MediaStreamDescription(MediaStreamType.Video, streamAttributes);
            streamDescriptions.Add(this._mediaStreamDescription);
            sourceAttributes[MediaSourceAttributesKeys.CanSeek] = false.ToString();
            sourceAttributes[MediaSourceAttributesKeys.Duration] = TimeSpan.FromMilliseconds(0).Ticks.ToString();

            this._mediaElementState = MediaElementState.Active;
            this._lastUploadedTimeStamp = 0;
            this._nSamplesLoaded = 0;
            this._bIsWaitingForSample = false;

            this.ReportOpenMediaCompleted(sourceAttributes, streamDescriptions);
            return true;
        }

        /// <summary>
        /// Describes mono 16-bit PCM (format tag 1), with the given rate or 8000 Hz when it is not
        /// positive. BlockAlign is 1*16/8 = 2 bytes, and AvgBytesPerSec is the rate times 2, for
        /// example 16000 at 8000 Hz. The structure goes to the pipeline as hex codec private data.
        /// </summary>
        private bool InitializeAudioMedia(int nSampleRate)
        {
            var streamDescriptions = new List<MediaStreamDescription>();
            var streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            var sourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();

            this._waveFormat = new WaveFormatEx();
            this._waveFormat.SamplesPerSec = nSampleRate > 0 ? nSampleRate : 8000;
            this._waveFormat.FormatTag = 1;
            this._waveFormat.Channels = 1;
            this._waveFormat.BitsPerSample = 16;
            this._waveFormat.BlockAlign = (short)(this._waveFormat.Channels * this._waveFormat.BitsPerSample / 8);
            this._waveFormat.AvgBytesPerSec = this._waveFormat.SamplesPerSec * this._waveFormat.BlockAlign;
            this._waveFormat.Size = 0;
            this._waveFormat.ext = null;

            streamAttributes[MediaStreamAttributeKeys.CodecPrivateData] = this._waveFormat.ToHexString();

            this._mediaStreamDescription = new MediaStreamDescription(MediaStreamType.Audio, streamAttributes);
            streamDescriptions.Add(this._mediaStreamDescription);

            sourceAttributes[MediaSourceAttributesKeys.Duration] = TimeSpan.FromMinutes(0).Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
            sourceAttributes[MediaSourceAttributesKeys.CanSeek] = "0";
            
            this._mediaElementState = MediaElementState.Active;
            this._lastUploadedTimeStamp = 0;

            this._nSamplesLoaded = 0;
            this._bIsWaitingForSample = false;

            this.ReportOpenMediaCompleted(sourceAttributes, streamDescriptions);
            return true;
        }

        /// <summary>
        /// Must be called with the queue lock held. Nothing uploads unless a request is pending.
        /// Live audio needs the shrinking start-up buffer, and video needs at least one queued
        /// frame and a device that is not paused.
        /// </summary>
        private bool IsCanUploadSample()
        {
            if (!this._bIsWaitingForSample)
            {
                return false;
            }

            if (this._streamType == StreamType.LiveAudio)
            {
                this._nAudioSampleNeeded = AUDIO_FIRST_SAMPLE_MINIMUM_BUFFER_SIZE - this._nSamplesLoaded;
                if (this._nAudioSampleNeeded < 1)
                {
                    this._nAudioSampleNeeded = 1;
                }

                return this._bufferedFrames.Count >= this._nAudioSampleNeeded;
            }

            return (this._bufferedFrames.Count >= VIDEO_MINIMUM_BUFFER_SIZE && this.IsDeviceReadyForDisplay());
        }

        /// <summary>
        /// Reports every end-of-file marker at the head of the queue. If that empties the queue, it
        /// returns without a sample, and the request stays pending for the next frame. The caller
        /// must ensure the queue is non-empty first, because Peek on an empty queue throws.
        /// </summary>
        private void SendVideoSample()
        {
            while (this._bufferedFrames.Peek() is EndOfFileFrame)
            {
                EndOfFileFrame endOfFile = this._bufferedFrames.Dequeue() as EndOfFileFrame;
                this.OnVideoEventEndOfFile(endOfFile.ContextID);
                if (this._bufferedFrames.Count == 0)
                {
                    return;
                }
            }

            if (this._bIsWaitingForSample)
            {
                this.ReportGetSampleProgress(1);
            }
            
            this.SendSample(this._bufferedFrames.Dequeue());
        }

        /// <summary>
        /// Builds one sample's worth of zero bytes (2 bytes at 16 bits) at the current rate,
        /// without acknowledgement, and uploads it like a normal audio frame.
        /// </summary>
        private void SendEmptyAudioSample()
        {
            if (this._bIsWaitingForSample)
            {
                this.ReportGetSampleProgress(1);
            }
            double bits = this._waveFormat.BitsPerSample;
            int bytesPerSample = (Int32)(bits / 8);

            var frame = new AudioFrame
            {
                DiffFromLastTimestamp = 0,
                FrameBytes = new byte[bytesPerSample],
                IsAckNeeded = false,
                SampleRate = this._waveFormat.SamplesPerSec,
                Timestamp = 0
            };
            this.SendSample(frame);
        }

        private void SendAudioSample()
        {
            if (this._bIsWaitingForSample)
            {
                this.ReportGetSampleProgress(1);
            }

            this.SendSample(this._bufferedFrames.Dequeue());
        }
        /// <summary>
        /// Uploads by stream type and, for video, by the stored format; JPEG-formatted frames are
        /// drawn by the display thread instead of here. It then acknowledges the frame, counts the
        /// sample and clears the pending request.
        /// </summary>
        private void SendSample(Frame frame)
        {
            
                if (this._streamType == StreamType.LiveAudio)
                {
                    this.UploadAudioFrame(frame as AudioFrame);
                }
                else
                {
                    switch (this._videoFormat)
                    {
                        case VideoFormat.H264:
                            this.UploadH264Frame(frame as VideoFrame);
                            break;

                        case VideoFormat.MPEG:
                            this.UploadMpegFrame(frame as VideoFrame);
                            break;
                    }
                }

                this.HandleDisplayedFrame(frame);

                this._nSamplesLoaded++;
                this._bIsWaitingForSample = false;
            
        }

        /// <summary>
        /// Joins the payloads of a non-empty array into one frame that carries the first frame's
        /// timing and size. For example, parts of 320, 320 and 160 bytes land at offsets 0, 320 and
        /// 640 of an 800-byte buffer. The joined frame needs no acknowledgement; each original that
        /// needs one is acknowledged after the upload.
        /// </summary>
        private void SendSample(Frame[] aFrames)
        {            
            Frame frame = null;
            int nLength = 0;
            int nCurPos = 0;
            
            foreach (var f in aFrames)
            {
                nLength += f.FrameBytes.Length;
            }

            switch (this._streamType)
            {
                case StreamType.LiveAudio:
                    frame = new AudioFrame
                                {
                                    DiffFromLastTimestamp = aFrames[0].DiffFromLastTimestamp,
                                    FrameBytes = new byte[nLength],
                                    IsAckNeeded = false,
                                    SampleRate = ((AudioFrame)aFrames[0]).SampleRate,
                                    Timestamp = aFrames[0].Timestamp
                            };
                    break;
                
                default:
                    frame = new VideoFrame
                                {
                                    DiffFromLastTimestamp = aFrames[0].DiffFromLastTimestamp,
                                    FrameBytes = new byte[nLength],
                                    Height = ((VideoFrame)aFrames[0]).Height,
                                    Width = ((VideoFrame)aFrames[0]).Width,
                                    IsAckNeeded = false,
                                    Timestamp = aFrames[0].Timestamp
                            };
                    break;
            }

            foreach (var f in aFrames)
            {
                Array.Copy(f.FrameBytes, 0, frame.FrameBytes, nCurPos, f.FrameBytes.Length);
                nCurPos += f.FrameBytes.Length;
            }
            
            this.SendSample(frame);
            foreach (Frame f in aFrames)
            {
                if (f.IsAckNeeded)
                {
                    this.AcknowledgeFrame(f);
                }
            }
            
            this._nSamplesLoaded++;
            this._bIsWaitingForSample = false;
        }

        /// <summary>
        /// Computes the time lag as the wall-clock time since the first frame minus the timestamp
        /// span received so far, clamped at 0. For example, 10,000 ms elapsed against a 9,400 ms
        /// span gives 600. It then updates the image size and frame time and reports the sample.
        /// </summary>
        private void UploadMpegFrame(VideoFrame frame)
        {
            long framediff;
            double milisecondsDiff = 0;

            var lastReceivedTimestamp = (long)this._lastReceivedTimeStamp;
            var firstReceivedTimestamp = (long)this._firstReceivedTimeStamp;
            var replayedMilisecondsFromFirstFrame = (long)(DateTime.Now - this._firstReceivedDateTime).TotalMilliseconds;
            
            this._timeLag = replayedMilisecondsFromFirstFrame - (lastReceivedTimestamp - firstReceivedTimestamp);
            this._timeLag = Math.Max(this._timeLag, 0);

            this.SetImageSize(new Size(frame.Width, frame.Height));            
            this.UpdateNewFrameTime(frame);


            using (MemoryStream stream = new MemoryStream(frame.FrameBytes))
            {
                var attributes = new Dictionary<MediaSampleAttributeKeys, string>();

                attributes[MediaSampleAttributeKeys.FrameWidth] = frame.Width.ToString();
                attributes[MediaSampleAttributeKeys.FrameHeight] = frame.Height.ToString();
                // Live gaps may be shortened by backlog. Playback gaps already reflect speed
                // scaling and are used as they are.
                milisecondsDiff = frame.DiffFromLastTimestamp;
               
                if (this._streamType != StreamType.PlaybackVideo)
                {
                    milisecondsDiff = this.AdjustMilisecondsDiff(milisecondsDiff);
                }

                // The sample time is the running total before this frame's gap is added, so each
                // gap sets the spacing to the next sample. For gaps of 0, 40 and 40 ms, the sample
                // times are 0, 0 and 400,000 ticks.
                framediff = TimeSpan.FromMilliseconds(this._lastUploadedTimeStamp).Ticks;
                this._lastUploadedTimeStamp = this._lastUploadedTimeStamp + milisecondsDiff;
                
                this.ReportGetSampleCompleted(new MediaStreamSample(this._mediaStreamDescription, stream, 0, stream.Length, framediff, attributes));
                LogService.LogInfo("UploadMpegFrame: Timestamp is - " + framediff);
            }

            LogService.LogWarning(string.Format("Stream::UploadMpegFrame context={0} _framesCounter={1} bytes={2} timestamp={3} render_time={4} time_lag={5}",
                                                GetContextIds().FirstOrDefault(), this._framesCounter, frame.FrameBytes.Length,
                                                frame.Timestamp, (framediff / 10000).ToString(), _timeLag));
        }

        /// <summary>
        /// Shortens live gaps when frames pile up, so playback catches up. There is no change until
        /// 50 samples have been loaded; after that the cut is 2.5 percent below 10 queued, 5
        /// percent below 50, 10 percent below 100 and 20 percent otherwise. For example, a 40 ms
        /// gap with 60 queued becomes 40 - 4 = 36.
        /// </summary>
        private double AdjustMilisecondsDiff(double milisecondsDiff)
        {
            double decrementFlag = 0;
            int lowBufferedFrames = 10;
            int middleBufferedFrames = 50;
            int nStartCorrectPosition = 50;

            if (this._nSamplesLoaded < nStartCorrectPosition)
            {
                decrementFlag = 0;
            }
            else if (this._bufferedFrames.Count < lowBufferedFrames)
            {
                decrementFlag = 0.025;
            }
            else if (this._bufferedFrames.Count < middleBufferedFrames)
            {
                decrementFlag = 0.05;
            }
            else if (this._bufferedFrames.Count < 100)
            {
                decrementFlag = 0.1;
            }
            else
            {
                decrementFlag = 0.2;
            }

            milisecondsDiff -= milisecondsDiff * decrementFlag;

            return milisecondsDiff;
        }

        /// <summary>
        /// H264 samples use the same timing and attributes as MPEG.
        /// </summary>
        private void UploadH264Frame(VideoFrame frame)
        {
            this.UploadMpegFrame(frame);
        }

        /// <summary>
        /// Stamps the sample with the running tick total, then advances it by the payload's
        /// duration. For example, 320 bytes at 16 bits and 8000 Hz is 2560 bits, or 160 samples, or
        /// 0.02 s, which adds 200,000 ticks. Any exception is logged and swallowed.
        /// </summary>
        private void UploadAudioFrame(AudioFrame frame)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(frame.FrameBytes))
                {
                    this.ReportGetSampleCompleted(new MediaStreamSample(this._mediaStreamDescription, ms, 0, ms.Length, (long)this._lastUploadedTimeStamp, this._emptySampleDictionary));

                    long bits = ms.Length * 8;
                    double samples = (double)bits / (double)this._waveFormat.BitsPerSample;
                    double seconds = samples / this._waveFormat.SamplesPerSec;
                    this._lastUploadedTimeStamp += (ulong)TimeSpan.FromSeconds(seconds).Ticks;
                    
                }    
            }
            catch (Exception ex)
            {
                LogService.LogError("Stream::UploadAudioFrame: Creation of MemoryStream or MediaStreamSample threw - " + ex.Message);
            }
            
        }

        /// <summary>
        /// Runs on the display thread. Bitmap creation is posted to the UI thread because
        /// Silverlight imaging objects belong to that thread.
        /// </summary>
        private void UploadJpegFrame(VideoFrame frame)
        {
            this.SetImageSize(new Size(frame.Width, frame.Height));
            this.UpdateNewFrameTime(frame);
         
            Execute.Instance.PostToUiThread(this.UpdateImageSource, frame);
            
        }

        /// <summary>
        /// Acknowledges the frame before decoding, so a frame that fails to decode still counts as
        /// handled. The failure is logged and the previous image stays.
        /// </summary>
        private void UpdateImageSource(object obj)
        {
            var frame = (VideoFrame)obj;
            this.HandleDisplayedFrame(frame);

            using (var stream = new MemoryStream(frame.FrameBytes))
            {
                try
                {                    
                    var bitmap = new BitmapImage { CreateOptions = BitmapCreateOptions.DelayCreation };
                    bitmap.SetSource(stream);
                    this.SetImageSource(bitmap);

                }
                catch (Exception ex)
                {
                    LogService.LogError("Stream::UpdateImageSource: Creation of BitmapImage threw - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Acknowledges each frame as it leaves; markers and merged frames skip acknowledgement
        /// through IsAckNeeded.
        /// </summary>
        private void ClearBufferedFrames()
        {
            lock (this._bufferedFrames)
            {
                while (this._bufferedFrames.Count > 0)
                {
                    this.AcknowledgeFrame(this._bufferedFrames.Dequeue());
                }

                this._bufferedFrames.Clear();
            }
        }

        /// <summary>
        /// Reports the stream as disconnected with a localized message once no video frame has
        /// arrived for 30 seconds, and clears the message otherwise. Because _nLogTick starts at 0,
        /// the first counters summary is written on the first tick after the machine has been up
        /// more than an hour, and then hourly.
        /// </summary>
        private void OnFpsTimerTick(object sender, EventArgs e)
        {
            if (DateTime.Now - this._lastReceivedDateTime > TimeSpan.FromSeconds(30))
            {
                this.UpdateIsConnected(false);
                this.UpdateConnectingMessage(LocalizationManager.Instance.LoadString("StreamLoss"));
            }
            else
            {
                this.UpdateConnectingMessage(String.Empty);
                this.UpdateIsConnected(true);
            }

            if (Environment.TickCount - this._nLogTick > TimeSpan.FromHours(1).TotalMilliseconds)
            {
                var sLog = string.Format("{0}: Got - {1}, Acked - {2}, Delta - {3}",
                                         GetDeviceName(), this._nTotalReceived, this._nTotalAcked,
                                         this._nTotalReceived - this._nTotalAcked);

                LogService.LogInfo(sLog);
                this._nLogTick = Environment.TickCount;
            }
        }

        #endregion

        #region DecomposeHandling

        /// <summary>
        /// Treats the timestamp as milliseconds since the Windows file-time epoch. Multiplying by
        /// 10,000 gives the 100-ns units FromFileTimeUtc expects, so a timestamp of 1 becomes 1 ms
        /// after the epoch.
        /// </summary>
        private void UpdateNewFrameTime(VideoFrame frame)
        {
            var lFileTime = (long)frame.Timestamp * 10000;
            var date = DateTime.FromFileTimeUtc(lFileTime);
            this.SetNewFrameTime(date);
        }

        /// <summary>
        /// Live and playback frames are queued by the same routine.
        /// </summary>
        private void DecomposeLiveFrame(VideoFrame frame)
        {
            this.DecomposeFrame(frame);
        }

        private void DecomposePlaybackFrame(VideoFrame frame)
        {
            this.DecomposeFrame(frame);
        }

        /// <summary>
        /// Walks the payload as blocks. Each block starts with a 16-byte header whose first four
        /// bytes, read in machine byte order, give the block size including that header. For
        /// example, sizes 116 and 66 give payloads of 100 bytes at 16..115 and 50 bytes at
        /// 132..181, for a 150-byte output frame.
        /// </summary>
        private void DecomposeBackwardPlaybackFrame(VideoFrame frame)
        {
            int nSrcPos = 0;
            int nDstPos = 0;
            byte[] nalUnit = null;
            uint nPackedSize;
            uint nCommonPackedSize = 0;
            Stack<byte[]> units = new Stack<byte[]>();
            VideoFrame vf;

            while (nSrcPos < frame.FrameBytes.Length)
            {
                nPackedSize = BitConverter.ToUInt32(frame.FrameBytes, nSrcPos);
                nPackedSize -= 16;
                nSrcPos += 16;
                nCommonPackedSize += nPackedSize;

                nalUnit = new byte[nPackedSize];
                Array.Copy(frame.FrameBytes, nSrcPos, nalUnit, 0, (int)nPackedSize);
                nSrcPos += (int)nPackedSize;
            }

            vf = new VideoFrame()
                            {
                                FrameBytes = new byte[nCommonPackedSize],
                                Height = frame.Height,
                                Width = frame.Width,
                                Timestamp = frame.Timestamp,
                                DiffFromLastTimestamp = frame.DiffFromLastTimestamp,
                                IsAckNeeded = frame.IsAckNeeded
                            };

            nSrcPos = 0;
            // Units come off the stack in reverse push order and are written back to back into the
            // new frame, which is then queued under the lock.
            while (units.Count > 0)
            {
                nalUnit = units.Pop();
                Array.Copy(nalUnit, 0, vf.FrameBytes, nDstPos, nalUnit.Length);
                nDstPos += nalUnit.Length;
            }
            
            lock (this._bufferedFrames)
            {
                _bufferedFrames.Enqueue(vf);
            }
        }

        /// <summary>
        /// Pushes the incoming frame onto a stack and queues everything popped under the lock. With
        /// the single frame pushed, dividing its gap by nIndex of 1 leaves the gap unchanged.
        /// </summary>
        private void DecomposeFrame(VideoFrame frame)
        {
            VideoFrame vf;
            int nIndex = 1;
            Stack<VideoFrame> nalUnits = new Stack<VideoFrame>();
            nalUnits.Push(frame);

            if (nalUnits.Count > 0)
            {
                nalUnits.Peek().IsAckNeeded = frame.IsAckNeeded;
            }

            if (nalUnits.Count > 1)
            {
                LogService.LogInfo("DecomposeFrame: Total frames - " + nalUnits.Count);
            }

            lock (_bufferedFrames)
            {
                while (nalUnits.Count > 0)
                {
                    vf = nalUnits.Pop();
                    vf.DiffFromLastTimestamp = frame.DiffFromLastTimestamp / nIndex;
                    _bufferedFrames.Enqueue(vf);
                }
            }
        }

        /// <summary>
        /// Live devices are always ready. A PlaybackDevice is ready only when not paused, and any
        /// other device type, including a PlaybackGroup, counts as ready.
        /// </summary>
        private bool IsDeviceReadyForDisplay()
        {
            if (this.Device is LiveDevice)
            {
                return true;
            }

            return !(this.Device is PlaybackDevice) || !((PlaybackDevice)this.Device).IsPaused;
        }

        #endregion
    }
}
