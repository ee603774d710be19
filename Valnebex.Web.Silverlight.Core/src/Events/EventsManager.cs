/*
 * Keeps one long-lived HTTP connection to the server's media endpoint and turns its line-based
 * multipart text into calls on registered frame and alarm handlers. Initialize sends the request
 * asynchronously. The reply callback then starts a worker thread that reads boundary and
 * ContentType lines and hands each part to ReadFrame or ReadAlarm. Those two parse fixed sequences
 * of key=value lines and notify handlers while holding each list's lock. The worker asks for a new
 * connection once the stream position passes a browser-dependent threshold or read errors pile up,
 * and an AutoResetEvent makes each new worker wait until the previous one has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.Alarms;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Streams;
using System.Windows.Browser;
using Stream = System.IO.Stream;

namespace Valnebex.Web.Silverlight.Core.Events
{
    /// <summary>
    /// Used through the lazily created Instance, and torn down by Destroy. Callers may register
    /// handlers at any time, because both lists are locked while they change and while they are
    /// dispatched to.
    /// </summary>
    public class EventsManager
    {
        #region Constant Members

        //Notification Types
        private const string ALARM = "ALARM";
        /// <summary>
        /// Every value here except ALARM is routed by EventsProc to ReadFrame, so each one carries
        /// the full frame header block even when it only signals an event. ContentType values are
        /// compared by exact, case-sensitive match.
        /// </summary>
        private const string READ_FRAME = "READ_FRAME";
        private const string PCM = "PCM";
        private const string NO_PLAYBACK_RECORD = "NO_PLAYBACK_RECORD";
        private const string UNSUPPORTED = "UNSUPPORTED";
        private const string RESOLUTION_UNSUPPORTED = "RESOLUTION_UNSUPPORTED";
        private const string MSG_UNAUTHORIZED_ACTION = "MSG_UNAUTHORIZED_ACTION";
        private const string STREAM_END_OF_FILE = "STREAM_END_OF_FILE";
        private const string END_OF_PLAYBACK_CHUNK = "EOC";
        private const string END_OF_STREAM = "EOS";

        //Media Types
        private const string MOTION_JPEG = "MJPEG";
        /// <summary>
        /// Together with MOTION_JPEG above, these are the only ContentType values that
        /// ContentTypeToVideoFormat maps to a known VideoFormat.
        /// </summary>
        private const string H264 = "H264";
        private const string MPEG = "MPEG";

        #endregion

        #region Private Enum

        /// <summary>
        /// Initialize only proceeds from Deactivated. A request moves the state to Activating, a
        /// successful reply to Activated, and a failed request, failed reply or the current worker
        /// thread finishing back to Deactivated.
        /// </summary>
        private enum State { Deactivated, Deactivating, Activating, Activated };

        #endregion

        #region Private Constants

        /// <summary>
        /// Chunk size that ConsumeMoreBytes asks for each time ReadLineFromStream() runs out of
        /// buffered bytes; a longer line simply takes several reads.
        /// </summary>
        private const int DATA_PER_LINE = 1024;
        /// <summary>
        /// Compared with a strict greater-than, so the sixth counted error triggers a restart in
        /// EventsProc and an exception in ReadLineFromStream().
        /// </summary>
        private const int MAX_ERRORS_TO_BREAK = 5;

        #endregion

        #region Members

        /// <summary>
        /// Stream position, in bytes, at which the worker requests a fresh connection; fixed at
        /// construction from the browser name.
        /// </summary>
        private readonly int _positionToRestartSession;
        /// <summary>
        /// Read and written only inside lock(this).
        /// </summary>
        private State _state;
        /// <summary>
        /// Bytes read ahead by ConsumeMoreBytes and not yet returned as a line by
        /// ReadLineFromStream(); touched only by those two methods.
        /// </summary>
        private List<byte> _currentBuffer = new List<byte>();
        /// <summary>
        /// Counts empty lines, failed payload reads and zero-length reads. It is reset only when a
        /// worker starts and when ConsumeMoreBytes gets data, so successful lines in EventsProc do
        /// not clear it.
        /// </summary>
        private int _nReadErrors = 0;
        /// <summary>
        /// Created by each worker over its response stream. ReadFrame, ReadAlarm and
        /// ReadBlockFromStream(int) read through it, so they run on the worker thread.
        /// </summary>
        private StreamReader _streamReader = null;
        private Thread _eventsThread = null;
        /// <summary>
        /// Starts signalled. Each worker takes the signal before reading and sets it again on exit,
        /// so a worker started during a restart cannot begin until the previous one has ended;
        /// Terminate also waits on it.
        /// </summary>
        AutoResetEvent _eventsThreadEvent = new AutoResetEvent(true);
        private HttpWebResponse _httpWebResponse = null;
        /// <summary>
        /// Non-null only between sending the media request and its reply, which lets Terminate
        /// abort a request still in flight.
        /// </summary>
        private HttpWebRequest _currentHttpRequest = null;
        /// <summary>
        /// Guarded by locking the EventsManager type in Instance and Destroy.
        /// </summary>
        private static EventsManager s_instance = null;

        private List<IFrameHandler> _frameHandlers = null;
        private List<IEventHandler> _eventHandlers = null;

        /// <summary>
        /// Loop flag for the worker and the byte-level readers. Terminate and the reply handler
        /// clear it during shutdown or restart, and it is set just before a new worker starts.
        /// </summary>
        private bool _bRunning = false;
        /// <summary>
        /// True from a successful restart request until its reply arrives. While it is set,
        /// EventsProc does not ask again and instead gives up once errors exceed the limit.
        /// </summary>
        private bool _bRestarting = false;
        /// <summary>
        /// The current worker's response stream; ConsumeMoreBytes reads it directly and Terminate
        /// closes it.
        /// </summary>
        private Stream _responseStream = null;

        #endregion "Members"

        #region Construction

        /// <summary>
        /// Private, so Instance is the only way to obtain the manager.
        /// </summary>
        private EventsManager()
        {
            _frameHandlers = new List<IFrameHandler>();
            _eventHandlers = new List<IEventHandler>();

            var browserName = HtmlPage.BrowserInformation.Name;

            // The threshold depends only on whether the browser name contains "Internet Explorer";
            // every other browser gets the larger value.
            if (browserName.Contains("Internet Explorer"))
                _positionToRestartSession = 66060288;
            else
                _positionToRestartSession = 1072693248;
        }

        #endregion

        #region Properites

        /// <summary>
        /// Creates the single instance on first use; the type lock makes concurrent first calls
        /// share one object.
        /// </summary>
        public static EventsManager Instance
        {
            get
            {
                lock (typeof(EventsManager))
                {
                    if (s_instance == null)
                    {
                        s_instance = new EventsManager();
                    }
                    return s_instance;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Terminates and drops the instance under the same type lock, so the next Instance call
        /// builds a new manager with empty handler lists and Deactivated state.
        /// </summary>
        public static void Destroy()
        {
            lock (typeof(EventsManager))
            {
                if (s_instance != null)
                {
                    s_instance.Terminate();
                    s_instance = null;
                }
            }
        }

        /// <summary>
        /// Takes the instance lock so it sees state written by the reply callback and by worker
        /// threads.
        /// </summary>
        public bool IsActivated()
        {
            lock (this)
            {
                return (_state == State.Activated);
            }
        }

        /// <summary>
        /// Returns false and leaves the list unchanged when the handler is already present.
        /// Contains decides that, so equality is whatever the handler type defines.
        /// </summary>
        public bool Register(IFrameHandler frameHandler)
        {
            lock (_frameHandlers)
            {
                if (_frameHandlers.Contains(frameHandler))
                    return false;

                LogService.LogErrorInfo("EventsManager:Register: New one is - " + frameHandler);
                _frameHandlers.Add(frameHandler);
                return true;
            }
        }

        /// <summary>
        /// Same duplicate rule as the frame overload, without the log line.
        /// </summary>
        public bool Register(IEventHandler eventHandler)
        {
            lock (_eventHandlers)
            {
                if (_eventHandlers.Contains(eventHandler))
                    return false;

                _eventHandlers.Add(eventHandler);

                return true;
            }
        }

        /// <summary>
        /// Returns false when the handler was not registered. ReadFrame holds the same lock while
        /// dispatching, so removal waits for any dispatch in progress.
        /// </summary>
        public bool Unregister(IFrameHandler frameHandler)
        {
            lock (_frameHandlers)
            {
                if (!_frameHandlers.Contains(frameHandler))
                    return false;

                _frameHandlers.Remove(frameHandler);

                return true;
            }

        }

        /// <summary>
        /// Waits for any alarm dispatch in progress, since ReadAlarm holds this lock while calling
        /// handlers.
        /// </summary>
        public bool Unregister(IEventHandler eventHandler)
        {
            lock (_eventHandlers)
            {
                if (!_eventHandlers.Contains(eventHandler))
                    return false;

                _eventHandlers.Remove(eventHandler);

                return true;
            }
        }

        /// <summary>
        /// Succeeds only from Deactivated, moving to Activating. It returns whether the request
        /// could be sent, not whether the connection succeeded. A send failure resets the state
        /// inside GetStreamOfData, so a later Initialize can try again. An empty id makes the
        /// request fall back to the current master view model's session id.
        /// </summary>
        public bool Initialize(string valnebex_id)
        {
            lock (this)
            {
                if (_state != State.Deactivated)
                {
                    LogService.LogError("EventsManager: Status is not deactivated - " + _state);
                    return false;
                }

                _state = State.Activating;

                return GetStreamOfData(valnebex_id);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Worker body, started by OnReplyGetStreamOfData with the HTTP response as its argument.
        /// Each pass expects a line containing "--myboundry", then "ContentType=&lt;type&gt;", and
        /// hands the rest of the part to ReadFrame or ReadAlarm. For example, the lines
        /// "--myboundry" and "ContentType=H264" send the part to ReadFrame with "H264". Lines that
        /// do not fit are skipped after a 1 ms pause, which lets the reader realign on the next
        /// boundary.
        /// </summary>
        private void EventsProc(object obj)
        {
            int nStartTick = Environment.TickCount;

            string sLine = string.Empty;
            string sContentType = string.Empty;

            LogService.LogErrorInfo("EventsManager::EventsProc: Thread started");

            HttpWebResponse httpResponse = obj as HttpWebResponse;

            // The using block disposes the response stream when the loop ends. The field is shared
            // so that ConsumeMoreBytes and Terminate can reach the same stream.
            using ((_responseStream = httpResponse.GetResponseStream()))
            {
                _streamReader = new StreamReader(_responseStream);

                // Blocks until the previous worker, if any, has set the event on exit; the first
                // worker passes at once because the event starts signalled.
                _eventsThreadEvent.WaitOne();

                LogService.LogErrorInfo("EventsProc: Stream opened");

                _nReadErrors = 0;

                while (_bRunning)
                {
                    // Restart is triggered either by the size threshold (where the stream tells its position) or by more than
                    // MAX_ERRORS_TO_BREAK consecutive errors. It is requested once, and reading
                    // continues on the old stream until the reply starts a new worker.
                    if ((_responseStream.CanSeek && _responseStream.Position >= _positionToRestartSession) || _nReadErrors > MAX_ERRORS_TO_BREAK)
                    {
                        if (!_bRestarting)
                        {
                            LogService.LogErrorInfo(string.Format("EventsManager::EventsProc: Restarting the session after {0} bytes received and {1} errors", _responseStream.CanSeek ? _responseStream.Position : -1, _nReadErrors));
                            RestartSession();
                        }
                        else if (_nReadErrors > MAX_ERRORS_TO_BREAK)
                        {
                            // Leaving the loop sets the event, which lets the pending reply start
                            // its new worker.
                            break; //Since we already tried to restart
                        }
                    }

                    try
                    {
                        // An exception here is logged and treated as a null line, so it counts as
                        // a read error below.
                        sLine = _streamReader.ReadLine();
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError("EventsManager::EventsProc: ReadLine() threw " + ex.Message);
                        sLine = null;
                    }

                    LogService.LogInfo("Data --> " + sLine);

                    // Null means end of stream or a caught exception. Empty and null lines both
                    // count toward the error limit, while other stray lines below do not.
                    if (string.IsNullOrEmpty(sLine))
                    {
                        LogService.LogError(string.Format("EventsManager::EventsProc: Receieved '{0}' instead of '--myboundry'", sLine));
                        Thread.Sleep(1);
                        _nReadErrors++;
                        continue;
                    }

                    // Uses Contains rather than equality, so boundary text with extra characters
                    // still matches.
                    if (!sLine.Contains("--myboundry"))
                    {
                        LogService.LogError(string.Format("EventsManager::EventsProc: Receieved '{0}' instead of '--myboundry'", sLine));
                        Thread.Sleep(1);
                        continue; //Ignore lines that aren't the boundary
                    }

                    try
                    {
                        // On an exception sLine keeps the boundary line, which has no ContentType
                        // and is skipped below.
                        sLine = _streamReader.ReadLine();
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError("EventsManager::EventsProc: ReadLine() threw " + ex.Message);
                    }

                    LogService.LogInfo("Data --> " + sLine);

                    // A line containing "EOF" requests a new connection and ends this worker at
                    // once, unlike the threshold path, which keeps reading the old stream; the
                    // exit then lets the reply proceed.
                    if (!string.IsNullOrEmpty(sLine) && sLine.Contains("EOF"))
                    {
                        LogService.LogError(string.Format("EventsManager::EventsProc: Recieved EOF.Restarting the session!!!"));
                        RestartSession();
                        break;
                    }

                    if (string.IsNullOrEmpty(sLine) || !sLine.Contains("ContentType="))
                    {
                        LogService.LogError(string.Format("EventsManager::EventsProc: Receieved '{0}' instead of ContentType", sLine));
                        //retry: we maybe read in the middle of a frame
                        Thread.Sleep(1);
                        continue;
                    }

                    // Replace strips every occurrence of the key, so any leading text stays in the
                    // value and falls to the default case. For example "ContentType=PCM" becomes
                    // "PCM", but "xContentType=PCM" becomes "xPCM".
                    sContentType = sLine.Replace("ContentType=", "");

                    switch (sContentType)
                    {
                        case MOTION_JPEG:
                        case H264:
                        case MPEG:
                        case END_OF_STREAM:
                        case END_OF_PLAYBACK_CHUNK:
                        case STREAM_END_OF_FILE:
                        case NO_PLAYBACK_RECORD:
                        case RESOLUTION_UNSUPPORTED:
                        case UNSUPPORTED:
                        case MSG_UNAUTHORIZED_ACTION:
                        case PCM:
                        case READ_FRAME:
                            {
                                ReadFrame(sContentType);
                                break;
                            }
                        case ALARM:
                            {
                                ReadAlarm();
                                break;
                            }
                        default:
                            {
                                LogService.LogError("EventsManager::EventsProc: Unknown video content type - " + sContentType);
                                break;
                            }
                    } // End switch
                }
            }

            // Reached whether the loop stopped on the flag or broke out.
            _eventsThreadEvent.Set();

            LogService.LogErrorInfo("EventsManager::EventsProc: Thread ended");

            // Only the thread recorded as current may reset the state, so an old worker finishing
            // after a restart leaves the new session Activated.
            lock (this)
            {
                if (_eventsThread == Thread.CurrentThread)
                    _state = State.Deactivated;
            }
        }

        /// <summary>
        /// Parses the fixed frame header that follows ContentType: Context, TimeStamp, Width,
        /// Height, SampleRate and Length lines in that order, then a blank line and Length
        /// characters of Base64 payload. Any missing key or unparsable number abandons the part
        /// after a 1 ms pause, leaving the rest for EventsProc to skip until the next boundary.
        /// Every field is read even for event types that use none of them.
        /// </summary>
        private void ReadFrame(string sContentType)
        {
            UInt64 ulTimestamp = 0;
            byte[] bufFrame = null;
            int nContext, nWidth, nHeight, nSampleRate, nLength;

            string sLine = string.Empty;

            // Read context
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadFrame: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            // The key may appear anywhere in the line, but any other text left after Replace makes
            // TryParse fail. Example: "Context=7" yields 7.
            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("Context="))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Receieved '{0}' instead of StreamContext", sLine));
                Thread.Sleep(1);
                return;
            }

            String tmpStr = sLine.Replace("Context=", "");

            if (!Int32.TryParse(tmpStr, out nContext))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Failed to parse stream context - {0}", tmpStr));
                Thread.Sleep(1);
                return;
            }

            // Read timestamp
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadFrame: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("TimeStamp="))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Receieved '{0}' instead of TimeStamp", sLine));
                Thread.Sleep(1);
                return;
            }

            // A negative value fails UInt64.TryParse and drops the part; a valid one is passed
            // unchanged to audio and video handlers.
            tmpStr = sLine.Replace("TimeStamp=", "");

            if (!UInt64.TryParse(tmpStr, out ulTimestamp))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Failed to parse timestamp - {0}", tmpStr));
                Thread.Sleep(1);
                return;
            }

            // Read width
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadFrame: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("Width="))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Receieved '{0}' instead of Width", sLine));
                Thread.Sleep(1);
                return;
            }

            tmpStr = sLine.Replace("Width=", "");

            if (!Int32.TryParse(tmpStr, out nWidth))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Failed to parse width - {0}", tmpStr));
                Thread.Sleep(1);
                return;
            }

            // Read height
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadFrame: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("Height="))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Receieved '{0}' instead of Height", sLine));
                Thread.Sleep(1);
                return;
            }

            tmpStr = sLine.Replace("Height=", "");

            if (!Int32.TryParse(tmpStr, out nHeight))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Failed to parse height - {0}", tmpStr));
                Thread.Sleep(1);
                return;
            }

            // Read samples rate if PCM
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadFrame: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            // SampleRate is required for every content type, though only PCM forwards it.
            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("SampleRate="))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Receieved '{0}' instead of SampleRate", sLine));
                Thread.Sleep(1);
                return;
            }

            tmpStr = sLine.Replace("SampleRate=", "");

            if (!Int32.TryParse(tmpStr, out nSampleRate))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Failed to parse sample rate - {0}", tmpStr));
                Thread.Sleep(1);
                return;
            }


            // Read length
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadFrame: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("Length="))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Receieved '{0}' instead of Length", sLine));
                Thread.Sleep(1);
                return;
            }

            tmpStr = sLine.Replace("Length=", "");

            if (!Int32.TryParse(tmpStr, out nLength))
            {
                LogService.LogError(string.Format("EventsManager::ReadFrame: Failed to parse length - {0}", tmpStr));
                Thread.Sleep(1);
                return;
            }

            // Read blank line

            try
            {
                // The line after Length is consumed without checking its content.
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadFrame: ReadLine() threw " + ex.Message);
            }

            // Length counts Base64 characters, not decoded bytes: Length=8 reads eight characters,
            // which decode to at most six bytes. With zero or a negative length no payload is read
            // and handlers get a null buffer.
            if (nLength > 0)
            {
                try
                {
                    bufFrame = ReadBlockFromStream(nLength);
                }
                catch (Exception ex)
                {
                    LogService.LogError("EventsManager::ReadFrame: ReadBlockFromStream threw - " + ex.Message);

                    // A failed payload read counts toward the restart limit in EventsProc, and the
                    // part is dropped without notifying anyone.
                    _nReadErrors++;
                    return;

                }
            }

            int nStartTick = Environment.TickCount;

            // Done, notify
            lock (_frameHandlers)
            {
                // Each handler is called once for every context id it returns that equals Context,
                // so a duplicated id means a duplicated call. Ids are cast to long before
                // comparing, so Context=7 matches an id of 7.
                if (_frameHandlers.Count > 0)
                {
                    foreach (IFrameHandler frameHandler in _frameHandlers)
                    {
                        foreach (UInt64 ulContextId in frameHandler.GetContextIds())
                        {
                            long lCtxId = (long)ulContextId;
                            if (lCtxId == nContext)
                            {
                                // Event types ignore the payload, and PCM passes SampleRate. Every
                                // other type, READ_FRAME included, goes to HandleNewVideoFrame
                                // with the format from ContentTypeToVideoFormat.
                                switch (sContentType)
                                {
                                    case END_OF_PLAYBACK_CHUNK:
                                        {
                                            frameHandler.OnEventEndOfPlaybackChunk(((UInt64)nContext));
                                            break;
                                        }
                                    case END_OF_STREAM:
                                        {
                                            frameHandler.OnEventEndOfStream(((UInt64)nContext));
                                            break;
                                        }
                                    case STREAM_END_OF_FILE:
                                        {
                                            frameHandler.OnEventEndOfFile(((UInt64)nContext));
                                            break;
                                        }
                                    case NO_PLAYBACK_RECORD:
                                        {
                                            frameHandler.OnEventNoPlaybackRecord(((UInt64)nContext));
                                            break;
                                        }
                                    case RESOLUTION_UNSUPPORTED:
                                        {
                                            frameHandler.OnEventUnsupportedResolution(((UInt64)nContext));
                                            break;
                                        }
                                    case UNSUPPORTED:
                                        {
                                            frameHandler.OnEventUnsupportedFormat(((UInt64)nContext));
                                            break;
                                        }
                                    case MSG_UNAUTHORIZED_ACTION:
                                        {
                                            frameHandler.OnEventUnauthorizedAction(((UInt64)nContext));
                                            break;
                                        }
                                    case PCM:
                                        {
                                            frameHandler.HandleNewAudioFrame(bufFrame, nSampleRate, ulTimestamp);
                                            break;
                                        }
                                    default:
                                        {
                                            frameHandler.HandleNewVideoFrame(bufFrame, ContentTypeToVideoFormat(sContentType), ulTimestamp, nWidth, nHeight);
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }

            // Dispatch runs on the worker thread under the handler-list lock, so slow handlers
            // delay reading. Anything over 250 ms is logged.
            int nTookTicks = Environment.TickCount - nStartTick;
            if (nTookTicks > 250)
            {
                LogService.LogErrorInfo("Took too much time to handle - " + (Environment.TickCount - nStartTick));
            }
        }

        /// <summary>
        /// READ_FRAME and any other unmatched type map to VideoFormat.Unknown.
        /// </summary>
        private VideoFormat ContentTypeToVideoFormat(string sContentType)
        {
            switch (sContentType)
            {
                case MOTION_JPEG:
                    {
                        return VideoFormat.JPEG;
                    }

                case H264:
                    {
                        return VideoFormat.H264;
                    }

                case MPEG:
                    {
                        return VideoFormat.MPEG;
                    }
            }

            return VideoFormat.Unknown;
        }

        /// <summary>
        /// Parses AlarmType, AlarmValue, TimeZone, GmtTime, LocalTime, SiteName, DeviceName,
        /// SiteUri and DeviceUri lines in that order, then a blank line, and passes one Alarm to
        /// every registered event handler. Unlike frames there is no context filter. Any missing
        /// key or bad number drops the alarm after a 1 ms pause, so handlers never receive a partly
        /// filled one.
        /// </summary>
        private void ReadAlarm()
        {
            Alarm alarm = new Alarm();
            UInt64 unAlarmType = 0;
            UInt64 unAlarmValue = 0;
            Int64 ullTimeZone = 0;
            Int64 ullLocalTime = 0;
            Int64 ullGmtTime = 0;
            string sLine = string.Empty;

            // Read type
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadAlarm: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("AlarmType="))
            {
                LogService.LogError(string.Format("EventsManager::ReadAlarm: Receieved '{0}' instead of AlramType", sLine));
                Thread.Sleep(1);
                return;
            }

            string tmpStr = sLine.Replace("AlarmType=", "");

            if (!UInt64.TryParse(tmpStr, out unAlarmType))
            {
                LogService.LogError("EventsManager::ReadAlarm: Failed to parse alarm type");
                Thread.Sleep(1);
                return;
            }
            // Only the low 32 bits are kept before the enum cast: AlarmType=4294967297 becomes 1.
            unchecked
            {
                alarm.AlarmType = (AlarmType)((uint)unAlarmType);
            }

            // Read alarm value
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadAlarm: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("AlarmValue="))
            {
                LogService.LogError(string.Format("EventsManager::ReadAlarm: Receieved '{0}' instead of AlarmValue", sLine));
                Thread.Sleep(1);
                return;
            }

            tmpStr = sLine.Replace("AlarmValue=", "");

            if (!UInt64.TryParse(tmpStr, out unAlarmValue))
            {
                LogService.LogError("EventsManager::ReadAlarm: Failed to parse alarm type");
                Thread.Sleep(1);
                return;
            }
            alarm.AlarmValue = unAlarmValue;


            // Read Time zone
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadAlarm: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("TimeZone="))
            {
                LogService.LogError(string.Format("EventsManager::ReadAlarm: Receieved '{0}' instead of TimeZone", sLine));
                Thread.Sleep(1);
                return;
            }

            tmpStr = sLine.Replace("TimeZone=", "");

            if (!Int64.TryParse(tmpStr, out ullTimeZone))
            {
                LogService.LogError("EventsManager::ReadAlarm: Failed to parse alarm type");
                Thread.Sleep(1);
                return;
            }

            // TimeZone is stored as parsed; nothing here adjusts the times by it.
            alarm.TimeZoneId = ullTimeZone;

            // Read Gmt time
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadAlarm: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("GmtTime="))
            {
                LogService.LogError(string.Format("EventsManager::ReadAlarm: Receieved '{0}' instead of GmtTime", sLine));
                Thread.Sleep(1);
                return;
            }

            tmpStr = sLine.Replace("GmtTime=", "");

            if (!Int64.TryParse(tmpStr, out ullGmtTime))
            {
                LogService.LogError("EventsManager::ReadAlarm: Failed to parse alarm type");
                Thread.Sleep(1);
                return;
            }

            // The value is taken as milliseconds and scaled to the 100-nanosecond ticks that
            // FromFileTimeUtc expects. GmtTime=1000 becomes 10,000,000 ticks, one second after the
            // file-time epoch. The UTC instant is then converted to this machine's local time.
            ullGmtTime = ullGmtTime * 10000;
            alarm.LocalTime = DateTime.FromFileTimeUtc(ullGmtTime).ToLocalTime();

            // Read remote time
            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadAlarm: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("LocalTime="))
            {
                LogService.LogError(string.Format("EventsManager::ReadAlarm: Receieved '{0}' instead of LocalTime", sLine));
                Thread.Sleep(1);
                return;
            }

            tmpStr = sLine.Replace("LocalTime=", "");

            if (!Int64.TryParse(tmpStr, out ullLocalTime))
            {
                LogService.LogError("EventsManager::ReadAlarm: Failed to parse alarm type");
                Thread.Sleep(1);
                return;
            }

            // Same millisecond scaling, but the result is kept in UTC. The GmtTime line fills
            // Alarm.LocalTime and the LocalTime line fills Alarm.RemoteTime.
            ullLocalTime = ullLocalTime * 10000;

            alarm.RemoteTime = DateTime.FromFileTimeUtc(ullLocalTime);

            // Read site name

            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadAlarm: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("SiteName="))
            {
                LogService.LogError(string.Format("EventsManager::ReadAlarm: Receieved '{0}' instead of LocalTime", sLine));
                Thread.Sleep(1);
                return;
            }

            // String fields keep whatever remains once the key is removed, including an empty
            // value.
            alarm.SiteName = sLine.Replace("SiteName=", "");

            // Read device Name

            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadAlarm: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("DeviceName="))
            {
                LogService.LogError(string.Format("EventsManager::ReadAlarm: Receieved '{0}' instead of DeviceName", sLine));
                Thread.Sleep(1);
                return;
            }

            alarm.DeviceName = sLine.Replace("DeviceName=", "");

            // Read site Uri

            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadAlarm: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("SiteUri="))
            {
                LogService.LogError(string.Format("EventsManager::ReadAlarm: Receieved '{0}' instead of SiteUri", sLine));
                Thread.Sleep(1);
                return;
            }

            alarm.SiteUri = sLine.Replace("SiteUri=", "");

            // Read Device Uri

            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadAlarm: ReadLine() threw " + ex.Message);
            }

            LogService.LogInfo("Data --> " + sLine);

            if (string.IsNullOrEmpty(sLine) || !sLine.Contains("DeviceUri="))
            {
                LogService.LogError(string.Format("EventsManager::ReadAlarm: Receieved '{0}' instead of DeviceUri", sLine));
                Thread.Sleep(1);
                return;
            }

            alarm.DeviceUri = sLine.Replace("DeviceUri=", "");

            // Read blank line

            try
            {
                sLine = _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                LogService.LogError("EventsManager::ReadAlarm: ReadLine() threw " + ex.Message);
            }

            // Handlers run on the worker thread while the list is locked, so Register or
            // Unregister for event handlers waits until they return.
            lock (_eventHandlers)
            {
                foreach (IEventHandler eventHandler in _eventHandlers)
                {
                    eventHandler.HandleNewAlarm(alarm);
                }
            }
        }

        /// <summary>
        /// Reads one byte at a time until '\n', dropping every '\r', and returns the bytes without
        /// the terminator; the bytes "ab\r\n" return "ab". A zero or -1 read waits 1 ms and tries
        /// again. If _bRunning turns false first, whatever was collected is returned.
        /// </summary>
        private byte[] ReadLineFromStream(Stream stream)
        {
            int nBytesRead;
            byte[] readBytes = new byte[1];
            List<byte> bytes = new List<byte>();


            while (_bRunning)
            {
                nBytesRead = stream.Read(readBytes, 0, 1);

                if (nBytesRead == 0 || nBytesRead == -1)
                {
                    LogService.LogInfo(string.Format("FramesGrabber::ReadLineFromStream: No data... Wait..."));
                    Thread.Sleep(1);
                }
                else
                {
                    if (readBytes[0] == '\r')
                        continue;

                    if (readBytes[0] == '\n')
                    {
                        break;
                    }
                    else
                    {
                        bytes.Add(readBytes[0]);
                    }
                }
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Returns the next line from _currentBuffer, topping it up with ConsumeMoreBytes until a
        /// '\n' appears. It throws once the error count exceeds the limit, which repeated
        /// zero-length reads bring about.
        /// </summary>
        private byte[] ReadLineFromStream()
        {
            byte[] bufLine = null;

            int nLineEnd = -1;
            int nCurrLineLength = 0;

            //
            // Use _currentBuffer list
            //
            while (nLineEnd == -1)
            {
                if (_currentBuffer.Count == 0)
                {
                    ConsumeMoreBytes(DATA_PER_LINE);
                }

                if (_nReadErrors > MAX_ERRORS_TO_BREAK)
                {
                    throw new Exception("Reached MAX_ERRORS_TO_BREAK");
                }

                nCurrLineLength = 0;
                // nCurrLineLength counts the bytes before '\n' that are not '\r'.
                for (int nPos = 0; nPos < _currentBuffer.Count; nPos++)
                {
                    //
                    // Remove the last '\r' since (printf("%s\r\n") writes 
                    // both '\r' and '\n')
                    //

                    if (_currentBuffer[nPos] == '\r')
                        continue;

                    if (_currentBuffer[nPos] == '\n')
                    {
                        nLineEnd = nPos;
                        break;
                    }

                    nCurrLineLength++;
                }

                if (nLineEnd == -1)
                {
                    // No newline yet, so another chunk is appended and the scan starts over from
                    // the front.
                    ConsumeMoreBytes(DATA_PER_LINE);
                }
            }

            //Copy the line
            bufLine = new byte[nCurrLineLength];
            for (int pos = 0; pos < nCurrLineLength; pos++)
            {
                bufLine[pos] = _currentBuffer[pos];
            }

            // Removes the line plus two terminator bytes. Example: the buffer "ab\r\ncd" gives
            // nLineEnd 3 and length 2, so "ab" is copied, four bytes are removed and "cd" remains.
            _currentBuffer.RemoveRange(0, nCurrLineLength + 2);

            return bufLine;
        }

        /// <summary>
        /// Fills a buffer of exactly nBytesToRead bytes straight from the given stream, retrying
        /// after 1 ms on empty reads. If _bRunning becomes false first, the unread tail stays zero.
        /// </summary>
        private byte[] ReadBlockFromStream(Stream stream, int nBytesToRead)
        {
            int nBytesLeft;
            int nBytesRead;
            byte[] readBytes = new byte[nBytesToRead];

            nBytesLeft = nBytesToRead;

            int nRelativePostion = 0;
            while (nBytesLeft > 0 && _bRunning)
            {
                nBytesRead = stream.Read(readBytes, nRelativePostion, nBytesLeft);

                if (nBytesRead == 0 || nBytesRead == -1)
                {
                    LogService.LogInfo(string.Format("FramesGrabber::ReadLineFromStream: No data... Wait..."));
                    Thread.Sleep(1);
                }

                nBytesLeft -= nBytesRead;
                nRelativePostion += nBytesRead;
            }

            return readBytes;
        }

        /// <summary>
        /// Reads exactly nBytesToRead characters through _streamReader, looping because ReadBlock
        /// may return fewer, then decodes them as Base64. A zero-character read means end of stream
        /// and throws. Invalid Base64 makes the decoder throw FormatException. ReadFrame catches
        /// both and counts them as read errors.
        /// </summary>
        private byte[] ReadBlockFromStream(int nBytesToRead)
        {
            char[] readBytes = new char[nBytesToRead];
            int nBytesRead;
            int nRelativePostion = 0;
            int nBytesRemaining = nBytesToRead;
            while (nBytesRemaining > 0)
            {
                nBytesRead = _streamReader.ReadBlock(readBytes, nRelativePostion, nBytesRemaining);
                if (nBytesRead == 0)
                {
                    LogService.LogError("EventsManager::ReadBlockFromStream: Got 0 as ReadBlock result - end of stream. bytesRemaining - " + nBytesRemaining);
                    throw new Exception("EventsManager::ReadBlockFromStream: Got 0 as ReadBlock result");
                }

                nRelativePostion += nBytesRead;
                nBytesRemaining -= nBytesRead;
            }

            return Convert.FromBase64CharArray(readBytes, 0, readBytes.Length);
        }

        /// <summary>
        /// Appends up to nBytesNeeded bytes from _responseStream to _currentBuffer. A zero-byte
        /// read counts an error and adds nothing, while any successful read clears the error count.
        /// A short read is trimmed, so 300 bytes returned for a 1024-byte request adds exactly 300.
        /// </summary>
        private void ConsumeMoreBytes(int nBytesNeeded)
        {
            int nBytesRead = 0;
            byte[] bytes = null;
            byte[] readBytes = new byte[nBytesNeeded];
            nBytesRead = _responseStream.Read(readBytes, 0, nBytesNeeded);
            if (nBytesRead == 0)
            {
                LogService.LogError("EventsManager::ConsumeMoreBytes: Got 0 as read result - end of stream. Position of the stream - " + _responseStream.Position);
                _nReadErrors++;
                Thread.Sleep(1);
                return;
            }
            else
            {
                _nReadErrors = 0;
                if (nBytesRead != nBytesNeeded)
                {
                    bytes = new byte[nBytesRead];
                    Array.Copy(readBytes, 0, bytes, 0, nBytesRead);
                }
                else
                {
                    bytes = readBytes;
                }

                _currentBuffer.AddRange(bytes);
            }
        }

        /// <summary>
        /// _bRestarting is set only when the request was sent, so a failed attempt lets EventsProc
        /// try again on its next pass. The empty id makes GetStreamOfData use the master view
        /// model's session id.
        /// </summary>
        private bool RestartSession()
        {
            lock (this)
            {
                if (GetStreamOfData(""))
                {
                    _bRestarting = true;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds the media URL, sends the request asynchronously and returns at once;
        /// OnReplyGetStreamOfData handles the result. Any exception while creating or sending
        /// resets the state to Deactivated and returns false.
        /// </summary>
        private bool GetStreamOfData(string valnebex_id)
        {
            lock (this)
            {
                try
                {
                    LogService.LogInfo("EventsManager::GetStreamOfData: Calling stream of data");
                    string url = SourceHost.BasicUrl + "media";

                    // Add session valnebexId;
                    if (!string.IsNullOrEmpty(valnebex_id))
                    {
                        // The id is appended unescaped. If it is empty and there is no master view
                        // model, the request goes out with no valnebex_id.
                        url = url + "?valnebex_id=" + valnebex_id;
                    }
                    else
                    {
                        MasterViewModel mvm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                        if (mvm != null)
                            url = url + "?valnebex_id=" + mvm.SessionValnebexId;
                    }
                    _currentHttpRequest = (HttpWebRequest)WebRequest.Create(url);
                    // With read buffering off, the response stream can be read while the server is
                    // still sending, which the long-running media stream relies on.
                    _currentHttpRequest.AllowReadStreamBuffering = false;
                    _currentHttpRequest.BeginGetResponse(new AsyncCallback(OnReplyGetStreamOfData), _currentHttpRequest);
                    return true;
                }
                catch
                {
                    _currentHttpRequest = null;
                    _state = State.Deactivated;

                    return false;
                }
            }
        }

        /// <summary>
        /// Stores the response and marks the session Activated, or resets to Deactivated if the
        /// request failed. During a restart it stops the old worker and blocks until that worker
        /// sets the event on exit. It then sets the event again so the new worker's WaitOne passes.
        /// A new worker starts after each successful reply.
        /// </summary>
        private void OnReplyGetStreamOfData(IAsyncResult result)
        {
            lock (this)
            {
                LogService.LogInfo("Eventsmanager::OnReplyGetStreamOfData: Got reply");

                HttpWebRequest request = (HttpWebRequest)result.AsyncState;
                _currentHttpRequest = null;

                try
                {
                    _httpWebResponse = (HttpWebResponse)request.EndGetResponse(result);
                }
                catch (Exception e)
                {
                    LogService.LogError("Eventsmanager::OnReplyGetStreamOfData: EndGetResponse threw - " + e.Message);

                    _state = State.Deactivated;

                    return;
                }

                _state = State.Activated;

                // If we are restarting we have to wait until the previous thread is dead
                if (_bRestarting)
                {
                    LogService.LogInfo("Eventsmanager::OnReplyGetStreamOfData: Waiting for the previous thread to end");

                    _bRunning = false;

                    // This wait holds the instance lock, so IsActivated, Initialize and
                    // RestartSession block until the old worker has ended.
                    _eventsThreadEvent.WaitOne();

                    LogService.LogInfo("Eventsmanager::OnReplyGetStreamOfData: Previous thread ended");

                    _eventsThreadEvent.Set();

                    _bRestarting = false;
                    // Cleared so the old worker, which takes the lock after signalling, does not
                    // match the current thread and leaves the state alone.
                    _eventsThread = null;
                }
            }

            LogService.LogInfo("Eventsmanager::OnReplyGetStreamOfData: Starting new thread");

            // Started outside the lock. The response becomes the thread's argument, and the new
            // worker opens its own reader over it.
            _bRunning = true;
            _eventsThread = new Thread(new ParameterizedThreadStart(EventsProc));
            _eventsThread.Start(_httpWebResponse);
        }

        /// <summary>
        /// Stops the worker, aborts any pending request and closes the response stream, swallowing
        /// errors from those calls. It then waits up to three seconds for the worker to signal its
        /// exit, and returns after the timeout even if the worker is still running.
        /// </summary>
        private void Terminate()
        {
            //Wait up to 3000 milliseconds for the worker thread to quit
            _bRunning = false;

            if (_currentHttpRequest != null)
            {
                try
                {
                    _currentHttpRequest.Abort();
                }
                catch
                {
                }
                finally
                {
                    _currentHttpRequest = null;
                }
            }

            if (_responseStream != null)
            {
                try
                {
                    _responseStream.Close();
                }
                catch
                {
                }
                finally
                {
                    _responseStream = null;
                }
            }

            if (_eventsThread != null)
            {
                _eventsThreadEvent.WaitOne(3000);
            }

        }
        #endregion
    }
}
