/*
 * Feeds live video or audio frames into Silverlight's media pipeline as a MediaStreamSource.
 * Frames arrive from outside through HandleNewFrame and wait in a FIFO queue. Once the host has
 * called OpenMediaAsync, the first queued frame decides whether a single video stream or a single
 * audio stream is described and reported open. After that, H.264 and audio frames are handed over
 * one per GetSampleAsync request, or later from HandleNewFrame or the CanPlay setter if a request
 * was left waiting. JPEG frames are instead paced by a background thread and decoded to bitmaps on
 * the UI thread, then raised through ImageSourceAvailable. Code paths that hold both locks take
 * the instance lock before the queue's own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Streams.Audio;
using Valnebex.Web.Silverlight.Core.Streams.Video;

namespace Valnebex.Web.Silverlight.Core.Streams
{
    public class MediaHandler : MediaStreamSource
    {
        #region Fields

        /// <summary>
        /// Frames not yet delivered, oldest first. HandleNewFrame fills it, and SendSample and the
        /// JPEG thread drain it. Every change to it is made under a lock on the queue itself.
        /// </summary>
        private Queue<Frame> _framesQueue = new Queue<Frame>();
        /// <summary>
        /// Used as the attribute set of every audio sample; nothing in this class ever adds entries
        /// to it.
        /// </summary>
        private Dictionary<MediaSampleAttributeKeys, string> _emptySampleDictionary = new Dictionary<MediaSampleAttributeKeys, string>();

        /// <summary>
        /// Running presentation time in 100-ns ticks, advanced by each frame's
        /// DiffFromLastTimestamp. H.264 samples are stamped after the advance, audio samples before
        /// it.
        /// </summary>
        private long _currentTimeStamp;

        /// <summary>
        /// The JPEG display loop runs only while this field refers to its own thread, so clearing
        /// it or replacing it ends that loop.
        /// </summary>
        private Thread _jpegDisplayThread;
        private WaveFormatEx _waveFormatEx;

        private bool _bCanPlay;
        /// <summary>
        /// Set when GetSampleAsync had nothing to send. HandleNewFrame and the CanPlay setter then
        /// answer that outstanding request, and the H.264 and audio send methods clear the flag
        /// after reporting full progress.
        /// </summary>
        private bool _bIsWaitingForSample;
        /// <summary>
        /// The one stream description built at open time; every sample is tied to it.
        /// </summary>
        private MediaStreamDescription _mediaStreamDescription;

        /// <summary>
        /// Starts as Closed, the enum's zero value; in that state HandleNewFrame only queues
        /// frames.
        /// </summary>
        private MediaStreamSourceState _state;

        #endregion

        public delegate void FrameHandledEventHandler(Frame frame);

        public delegate void ImageSourceAvailableEventHandler(ImageSource source);

        #region Properties

        public bool CanPlay
        {
            get
            {
                lock (this)
                {
                    return _bCanPlay;
                }
            }
            set
            {
                lock (this)
                {
                    if (_bCanPlay != value)
                    {
                        _bCanPlay = value;
                        // Turning playback on while the host is waiting and frames are queued
                        // answers the pending request at once. Turning it off only stops further
                        // sends.
                        if (_bCanPlay && _framesQueue.Count > 0 && _bIsWaitingForSample)
                        {
                            SendSample();
                        }
                    }
                }
            }
        }

        #endregion

        #region Events

        public event FrameHandledEventHandler FrameHandled;

        public event ImageSourceAvailableEventHandler ImageSourceAvailable;

        #endregion


        public void HandleNewFrame(Frame frame)
        {
            // Re-entering the instance lock through the CanPlay getter below is allowed, because
            // Monitor locks are reentrant.
            lock (this)
            {
                lock (_framesQueue)
                {
                    _framesQueue.Enqueue(frame);
                }

                if (frame is VideoFrame)
                {
                    LogService.LogInfo("MediaStreamSourceHandler::HandleNewFrame: New video frame - Buffer size - " + _framesQueue.Count);
                }
                else if (frame is AudioFrame)
                {
                    LogService.LogInfo("MediaStreamSourceHandler::HandleNewFrame: New audio frame - Buffer size - " + _framesQueue.Count);
                }

                // While Opening, each arriving frame retries initialization; a video or audio
                // frame switches the state to Active, so initialization effectively happens once.
                // In Closed nothing happens until the host calls OpenMediaAsync.
                switch (_state)
                {
                    case MediaStreamSourceState.Opening:
                        InitializeMediaStreamSource();
                        break;

                    case MediaStreamSourceState.Active:
                        if (_bIsWaitingForSample && CanPlay)
                        {
                            SendSample();
                        }
                        break;
                }
            }
        }

        public IEnumerable<Frame> GetPendingFrames()
        {
            // Returns the queue object itself rather than a snapshot, so callers see later changes
            // to it.
            return _framesQueue;
        }

        public int GetPendingFramesCount()
        {
            return _framesQueue.Count;
        }

        /// <summary>
        /// Discarded frames are never delivered and never raise FrameHandled.
        /// </summary>
        public void ClearAllPendingFrames()
        {
            lock (_framesQueue)
            {
                _framesQueue.Clear();
            }
        }

        #region MediaStreamSource Overrides

        protected override void CloseMedia()
        {
            lock (this)
            {
                // With the reference cleared, JpegDisplayProc's loop condition fails and the
                // thread exits after its current pass.
                _jpegDisplayThread = null;
            }
        }

        /// <summary>
        /// This method is called in response to Silverlight's request for some specialized diagnostic data, as defined by MediaStreamSourceDiagnosticKind enumeration.
        /// </summary>
        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
        }

        /// <summary>
        /// Provides the next sample (if any) to play on the specified stream, identified by its MediaStreamType. As a consequence, samples are returned via this function as demanded by the host.
        /// </summary>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            bool bCanSendSampleNow = false;

            lock (this)
            {
                lock (_framesQueue)
                {
                    bCanSendSampleNow = _framesQueue.Count > 0 && CanPlay;
                }

                // With nothing to send, progress 0 signals buffering and the request is
                // remembered. It is answered by the next arriving frame or by CanPlay becoming
                // true.
                if (!bCanSendSampleNow)
                {
                    LogService.LogInfo("MediaStreamSourceHandler::GetSampleAsync - buffering - " + mediaStreamType);
                    ReportGetSampleProgress(0.0);
                    _bIsWaitingForSample = true;
                }
                else
                {
                    LogService.LogInfo("MediaStreamSourceHandler::GetSampleAsync - Sending Sample - "+ mediaStreamType);
                    SendSample();
                }
            }
        }

        /// <summary>
        /// Initializes this instance of the MediaStreamSourceHandler. Allows the media stream source to register all media streams that it handles and defines the media source's metadata.
        /// </summary>
        protected override void OpenMediaAsync()
        {
            lock (this)
            {
                // The state is set before the queue is checked. If the queue is still empty, the
                // first frame to arrive performs the initialization in HandleNewFrame.
                _state = MediaStreamSourceState.Opening;

                lock (_framesQueue)
                {
                    if (_framesQueue.Count > 0)
                    {
                        InitializeMediaStreamSource();
                    }
                }
            }
        }

        /// <summary>
        ///  Seek to the specified media time. Upon completion of the seek this MediaStreamSouce is responsible for initiating a new sequence of Gets that will represent content at the seek time over all of its media streams. 
        /// </summary>
        protected override void SeekAsync(Int64 seekToTime)
        {
            // Completes at once at the requested time without touching the queue or the timestamp;
            // the source advertises CanSeek as false anyway.
            ReportSeekCompleted(seekToTime);
        }

        /// <summary>
        /// Selects the MediaStreamDescription(or the specific MediaStreamDescription with the specified MediaStreamType enumeration) that the caller desires as the current MediaStreamDescription for that stream
        /// </summary>
        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
            ReportSwitchMediaStreamCompleted(mediaStreamDescription);
        }

        #endregion

        #region Private Methods

        private void InitializeMediaStreamSource()
        {
            Frame frame = null;
            LogService.LogInfo("MediaStreamSourceHandler::InitializeMediaStreamSource()");

            lock (_framesQueue)
            {
                // Peek leaves the frame queued, so it later goes out as the first sample. Both
                // callers guarantee a non-empty queue here, since Peek throws
                // InvalidOperationException when the queue is empty.
                frame = _framesQueue.Peek();
            }

            if (frame is VideoFrame)
            {
                InitializeVideoMedia(frame as VideoFrame);
            }
            else if (frame is AudioFrame)
            {
                InitializeAudioMedia(frame as AudioFrame);
            }
        }

        private void InitializeVideoMedia(VideoFrame videoFrame)
        {
            var availableStreams = new List<MediaStreamDescription>();
            var sourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();
            var streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            LogService.LogInfo("MediaStreamSourceHandler::InitializeVideoMedia()");

            switch (videoFrame.VideoFormat)
            {
                case VideoFormat.H264:
                    streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "H264";
                    break;
               
                // JPEG frames never go through the pipeline as samples; the background thread
                // shows them as bitmaps instead. It is a background thread, so it does not keep
                // the process alive.
                case VideoFormat.JPEG:
                    _jpegDisplayThread = new Thread(JpegDisplayProc);

                    _jpegDisplayThread.IsBackground = true;
                    _jpegDisplayThread.Start();
                    _state = MediaStreamSourceState.Active;
                    break;
            }

            streamAttributes[MediaStreamAttributeKeys.Width] = videoFrame.Width.ToString();
            streamAttributes[MediaStreamAttributeKeys.Height] = videoFrame.Height.ToString();

            _mediaStreamDescription = new MediaStreamDescription(MediaStreamType.Video, streamAttributes);
            availableStreams.Add(_mediaStreamDescription);
            

            // A non-seekable source with zero duration describes a live stream.
            sourceAttributes[MediaSourceAttributesKeys.CanSeek] = false.ToString();
            sourceAttributes[MediaSourceAttributesKeys.Duration] = TimeSpan.FromMilliseconds(0).Ticks.ToString();

            _state = MediaStreamSourceState.Active;
            ReportOpenMediaCompleted(sourceAttributes, availableStreams);
        }

        private void InitializeAudioMedia(AudioFrame audioFrame)
        {
            var availableStreams = new List<MediaStreamDescription>();
            var sourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();
            var streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            
            LogService.LogInfo("MediaStreamSourceHandler::InitializeAudioMedia()");

            // The format is fixed to mono 16-bit PCM (FormatTag 1); only the sample rate comes
            // from the first frame.
            _waveFormatEx = new WaveFormatEx {SamplesPerSec = audioFrame.SampleRate, FormatTag = 1, Channels = 1, BitsPerSample = 16};
            // Example: 1 channel × 16 bits / 8 gives a BlockAlign of 2 bytes. At 8000 Hz,
            // AvgBytesPerSec is then 8000 × 2 = 16000.
            _waveFormatEx.BlockAlign = (short) (_waveFormatEx.Channels*_waveFormatEx.BitsPerSample/8);
            _waveFormatEx.AvgBytesPerSec = _waveFormatEx.SamplesPerSec*_waveFormatEx.BlockAlign;
            _waveFormatEx.Size = 0;
            _waveFormatEx.ext = null;

            // The pipeline receives the audio format as a hex string of the WAVEFORMATEX structure
            // through CodecPrivateData.
            streamAttributes[MediaStreamAttributeKeys.CodecPrivateData] = _waveFormatEx.ToHexString();

            _mediaStreamDescription = new MediaStreamDescription(MediaStreamType.Audio, streamAttributes);
            availableStreams.Add(_mediaStreamDescription);

            sourceAttributes[MediaSourceAttributesKeys.CanSeek] = false.ToString();
            sourceAttributes[MediaSourceAttributesKeys.Duration] = TimeSpan.FromMilliseconds(0).Ticks.ToString();

            _state = MediaStreamSourceState.Active;
            ReportOpenMediaCompleted(sourceAttributes, availableStreams);
        }

        private void SendSample()
        {
            Frame frame = null;
            LogService.LogInfo("MediaStreamSourceHandler::SendSample()");

            // The frame is dequeued and sent while the queue lock is still held. An empty queue
            // returns quietly, without reporting any sample.
            lock (_framesQueue)
            {
                if (_framesQueue.Count <= 0)
                {
                    return;
                }

                frame = _framesQueue.Dequeue();

                if (frame is VideoFrame)
                {
                    SendVideoSample(frame as VideoFrame);
                }
                else if (frame is AudioFrame)
                {
                    SendAudioSample(frame as AudioFrame);
                }
            }

            
        }

        private void SendVideoSample(VideoFrame videoFrame)
        {
            LogService.LogInfo("MediaStreamSourceHandler::SendVideoSample()");

            switch (videoFrame.VideoFormat)
            {
                case VideoFormat.H264:
                    SendH264Sample(videoFrame);
                    break;

                case VideoFormat.JPEG:
                    SendJpegSample(videoFrame);
                    break;
            }
        }

        private void SendH264Sample(VideoFrame videoFrame)
        {
            Dictionary<MediaSampleAttributeKeys, string> dicSampleParams = new Dictionary<MediaSampleAttributeKeys, string>();

            // Progress 1.0 ends the buffering state that GetSampleAsync started by reporting 0.
            if (_bIsWaitingForSample)
            {
                ReportGetSampleProgress(1.0);
            }

            _bIsWaitingForSample = false;

            // ReSharper disable once UseUsingStatement
            using (MemoryStream stmVideo = new MemoryStream(videoFrame.FrameBytes))
            {
               // Example: a first frame with a diff of 40 ms adds 400000 ticks, so it is stamped
               // 400000, not 0.
               _currentTimeStamp += TimeSpan.FromMilliseconds(videoFrame.DiffFromLastTimestamp).Ticks;

                dicSampleParams[MediaSampleAttributeKeys.FrameWidth] = videoFrame.Width.ToString();
                dicSampleParams[MediaSampleAttributeKeys.FrameHeight] = videoFrame.Height.ToString();

                // The stream is disposed as soon as ReportGetSampleCompleted returns.
                ReportGetSampleCompleted(new MediaStreamSample(_mediaStreamDescription, stmVideo, 0, stmVideo.Length, _currentTimeStamp, dicSampleParams));
            }
            if (FrameHandled != null)
            {
                FrameHandled(videoFrame);
            }
        }

        private void SendJpegSample(VideoFrame videoFrame)
        {
            if (videoFrame == null)
            {
                return;
            }

            // BitmapImage is a dependency object, so it has to be created on the UI thread.
            // Decoding errors are swallowed. FrameHandled still fires in the finally block, so
            // observers see every frame even when decoding fails.
            Execute.Instance.PostToUiThread(delegate(object param0)
        {
                        
            // ReSharper disable once UseUsingStatement
            using (MemoryStream ms = new MemoryStream(videoFrame.FrameBytes))
            {
                try
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.SetSource(ms);

                    if (ImageSourceAvailable != null)
                    {
                        ImageSourceAvailable(bitmapImage);
                    }
                }
                catch
                {
                }
                finally
                {
                    if (FrameHandled != null)
                    {
                        FrameHandled(videoFrame);
                    }
                }
            }
            }, null);
        }

        /// <summary>
        /// Runs until the media is closed or a newer display thread replaces it. It polls every 5 ms while playback is
        /// off or the queue is empty, then sleeps for the frame's gap before showing it.
        /// </summary>
        private void JpegDisplayProc()
        {
            // Both waits below poll every 5 ms instead of blocking, so the thread notices CanPlay
            // changes and new frames within a few milliseconds.
            while (_jpegDisplayThread == Thread.CurrentThread)
            {
                if (CanPlay == false)
                {
                    Thread.Sleep(5);
                    continue;
                }

                bool canSendSample = false;

                lock (_framesQueue)
                {
                    canSendSample = _framesQueue.Count > 0;
                }

                if (!canSendSample)
                {
                    Thread.Sleep(5);
                    continue;
                }

                Frame frame;

                // The queue was checked in a separate lock above; other callers may have emptied it
                // since, so it is checked again here.
                lock (_framesQueue)
                {
                    frame = _framesQueue.Count > 0 ? _framesQueue.Dequeue() : null;
                }

                if (frame == null)
                {
                    continue;
                }
                

                // The gap is truncated to whole milliseconds, and zero or negative gaps show the
                // frame immediately. Example: 33.9 ms sleeps 33 ms.
                double delayMillis = frame.DiffFromLastTimestamp;

                int delayMillisInt = (int)delayMillis;

                if (delayMillisInt > 0)
                {
                    Thread.Sleep(delayMillisInt);
                }

                // This path posts the frame to the UI thread and never reports a sample. It
                // therefore changes neither _bIsWaitingForSample nor _currentTimeStamp.
                SendJpegSample(frame as VideoFrame);

            }
        }

        private void SendAudioSample(AudioFrame audioFrame)
        {
            LogService.LogInfo("MediaStreamSourceHandler::SendAudioSample()");
            if (_bIsWaitingForSample)
            {
                ReportGetSampleProgress(1.0);
            }

            _bIsWaitingForSample = false;

            // ReSharper disable once UseUsingStatement
            using (MemoryStream stmAudio = new MemoryStream(audioFrame.FrameBytes))
            {
                // The sample is stamped with the running time before that time advances. Example:
                // frames with 20 ms diffs are stamped 0, 200000, 400000 ticks.
                ReportGetSampleCompleted(new MediaStreamSample(_mediaStreamDescription, stmAudio, 0, stmAudio.Length, _currentTimeStamp, _emptySampleDictionary));
                _currentTimeStamp += TimeSpan.FromMilliseconds(audioFrame.DiffFromLastTimestamp).Ticks;
            }

            if (FrameHandled != null)
            {
                FrameHandled(audioFrame);
            }
        }

        #endregion

        #region Internal Classes

        /// <summary>
        /// play states
        /// </summary>
        protected enum MediaStreamSourceState : int
        {
            /// <summary>
            /// Closed is the default value, so a new instance starts Closed until OpenMediaAsync
            /// runs.
            /// </summary>
            Closed = 0,
            Opening,
            Active
        }

        #endregion
    }
}
