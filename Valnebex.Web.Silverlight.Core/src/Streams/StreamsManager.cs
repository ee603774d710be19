using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows.Media;

using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Streams.Audio;
using Valnebex.Web.Silverlight.Core.Streams.Video;
using Valnebex.Web.Silverlight.Core.Data;

namespace Valnebex.Web.Silverlight.Core.Streams
{
    /// <summary>
    /// The central stream manager will be a singleton who is responsible for
    /// maintaining a list of all activated streams.
    /// </summary>
    public class StreamsManager
    {
        #region Event Handlers
        public event StreamActivatedEventhandler StreamActivated;
        public delegate void StreamActivatedEventhandler(object device, bool bSuccess);
        public event StreamActivatedEventhandler StreamActivatedFromActivator;

        public event StreamDeactivatedEventhandler StreamDeactivated;
        public delegate void StreamDeactivatedEventhandler(object device, bool bSuccess);

        #endregion

        #region Constructors and Destructors
        StreamsManager()
        {
            _streamsList = new List<Stream>();

            // Create the iso file
            _isoFile = IsolatedStorageFile.GetUserStoreForApplication();
        }
        #endregion

        #region Singleton
        public static StreamsManager Instance
        {
            get
            {
                // lock the type of the StreamsManager and prevent
                // other threads from initializing this object
                lock (typeof(StreamsManager))
                {
                    // Has an instance already been created?
                    if (s_instance == null)
                    {
                        s_instance = new StreamsManager();
                    }
                    return s_instance;
                }
            }
        }

        public static void Destroy()
        {
            // lock the type of the StreamsManager and prevent
            // other threads from initializing this object
            lock (typeof(StreamsManager))
            {
                s_instance = null;
            }
        }

        private static StreamsManager s_instance = null;
        #endregion

        #region Properties
        /// <summary>
        /// Retrieves the IsolatedStorageFile object that the app had initialized when it
        /// was started.
        /// </summary>
        public IsolatedStorageFile IsoFile
        {
            get { return _isoFile; }
        }
        #endregion

        #region Interface for Live
        /// <summary>
        /// Activates a live video stream from the specified camera.
        /// If there is another live video stream activated from the same camera then
        /// This method just returns without doing anything.
        /// </summary>
        /// <param name="liveCamera">
        /// The camera from which to activate the stream.
        /// </param>
        /// <returns>
        /// <c>true</c> if the live stream was started successfully, <c>false</c> otherwise.
        /// </returns>
        public bool ActivateLiveVideo(LiveCamera liveCamera, ulong nQuality, ulong nForceFlags)
        {
            // Create a video stream
            LiveVideoStream liveVideoStream = null;
            // An existing stream of any type for this device is reused only if it is a live video
            // stream; any other type yields null here and a second entry for the same device is
            // added.
            liveVideoStream = FindStreamForDevice(liveCamera) as LiveVideoStream;
            if (liveVideoStream == null)
            {
                liveVideoStream = new LiveVideoStream
                {
                    Device = liveCamera
                };
                liveVideoStream.Activated += OnLiveVideoActivated;
                liveVideoStream.Deactivated += OnLiveVideoDeactivated;
                lock (_streamsList)
                {
                    _streamsList.Add(liveVideoStream);
                }
            }

            // A stream that is already running is left untouched and reported as false, so callers
            // cannot tell this case from a failed start.
            if (liveVideoStream.CurrentState == Stream.State.Activated)
            {
                return false;
            }

            // Params are replaced on every call, so a stream that exists but is not yet activated
            // restarts with the quality and force flags passed now, at a fixed 25 fps in mode 'R'.
            liveVideoStream.ActivateParams = new LiveVideoActivateParams
            {
                Quality = nQuality,
                Mode = 'R',
                FPS = 25,
                Force = nForceFlags
            };

            // A failed start removes the stream from the list, so the next call builds a fresh
            // stream and subscribes the handlers again.
            if (!liveVideoStream.Activate())
            {
                lock (_streamsList)
                {
                    _streamsList.Remove(liveVideoStream);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds a live ccamera stream that was previously activated and issues a param
        /// change request.
        /// </summary>
        /// <param name="liveCamera">
        /// The camera for which to change stream params.
        /// </param>
        /// <param name="nQuality">
        /// The requested new quality.
        /// </param>
        /// <returns>
        /// <c>true</c> was stream params request was sent, <c>false</c> otherwise.
        /// </returns>
        public bool ChangeParamsForLiveCamera(LiveCamera liveCamera, ulong nQuality)
        {
            // Find the live stream
            Stream liveStream = null;
            // Only a live video stream can match; a playback or audio stream for the same device
            // is treated as not found.
            liveStream = FindStreamForDevice(liveCamera) as LiveVideoStream;
            if (liveStream == null)
            {
                return false;
            }

            // This assumes a live video stream always carries LiveVideoActivateParams, which holds
            // after ActivateLiveVideo has set them.
            LiveVideoActivateParams param = liveStream.ActivateParams as LiveVideoActivateParams;
            // Asking for the quality already in use sends nothing and returns false.
            if (param.Quality == nQuality)
            {
                return false;
            }

            // The stored params object is changed in place before the request, so it holds the new
            // quality even if ChangeParams fails.
            param.Quality = nQuality;
            return liveStream.ChangeParams(param);
        }
        #endregion

        #region General Interface
        /// <summary>
        /// Retrieves the input stream associated with the given device
        /// </summary>
        /// <param name="device">
        /// The device for which to retrieve the stream.
        /// </param>
        /// <returns>
        /// The stream associated with this device or <c>null</c> if no stream was associated
        /// with this device.
        /// </returns>
        public MediaStreamSource GetStreamSource(object device)
        {
            return FindStreamForDevice(device);
        }

        /// <summary>
        /// Retrieves the input video stream associated with the given device
        /// </summary>
        /// <param name="device">
        /// The device for which to retrieve the stream.
        /// </param>
        /// <returns>
        /// The stream associated with this device or <c>null</c> if no stream was associated
        /// with this device.
        /// </returns>
        public MediaStreamSource GetVideoStreamSource(object device)
        {
            Stream stream = FindStreamForDevice(device);
            // A playback group carries separate video and audio sources; every other stream type
            // serves as its own source.
            if (stream is PlaybackGroupStream)
                return ((PlaybackGroupStream)stream).GetVideoMediaStreamSource();
            return stream;
        }

        /// <summary>
        /// Retrieves the input audio stream associated with the given device
        /// </summary>
        /// <param name="device">
        /// The device for which to retrieve the stream.
        /// </param>
        /// <returns>
        /// The stream associated with this device or <c>null</c> if no stream was associated
        /// with this device.
        /// </returns>
        public MediaStreamSource GetAudioStreamSource(object device)
        {
            Stream stream = FindStreamForDevice(device);
            // Same split as for video: a group returns its audio source, any other stream returns
            // itself.
            if (stream is PlaybackGroupStream)
                return ((PlaybackGroupStream)stream).GetAudioMediaStreamSource();
            return stream;
        }
        #endregion

        #region Interface for Playback
        /// <summary>
        /// The the playback stream for the camera
        /// </summary>
        /// <param name="playbackCamera"></param>
        /// <returns>True is activation was successfuly, false otherwise</returns>
        public bool ActivatePlaybackCamera(PlaybackCamera playbackCamera)
        {
            // Create a playback stream
            PlaybackStream playbackStream = null;
            // Unlike live video, there is no check for an already activated stream, so an existing
            // playback stream is activated again with the current init time.
            playbackStream = FindStreamForDevice(playbackCamera) as PlaybackStream;
            if (playbackStream == null)
            {
                playbackStream = new PlaybackStream
                {
                    Device = playbackCamera
                };
                playbackStream.Activated += OnPlaybackVideoActivated;
                playbackStream.Deactivated += OnPlaybackVideoDeactivated;
                lock (_streamsList)
                {
                    _streamsList.Add(playbackStream);
                }
            }

            // Get the initial time or set it to zero to get the first frame
            playbackStream.ActivateParams = new PlaybackVideoActivateParams
            {
                AssistantUri = playbackCamera.AssistantName,
                InitTime = playbackCamera.InitTime
            };

            if (!playbackStream.Activate())
            {
                lock (_streamsList)
                {
                    _streamsList.Remove(playbackStream);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Activates playback out of the specified playback group if this is
        /// the case.
        /// </summary>
        /// <param name="playbackGroup">
        /// The playback group for which to activate playback.
        /// </param>
        /// <returns>
        /// <c>true</c> if the playback was activated, <c>false</c> otherwise.
        /// </returns>
        public bool ActivatePlaybackGroup(PlaybackGroup playbackGroup)
        {
            // Create a playback stream
            PlaybackGroupStream playbackGroupStream = null;
            // Reactivating an existing group stream also restarts it from the group's current init
            // time.
            playbackGroupStream = FindStreamForDevice(playbackGroup) as PlaybackGroupStream;
            if (playbackGroupStream == null)
            {
                playbackGroupStream = new PlaybackGroupStream
                {
                    Device = playbackGroup
                };
                playbackGroupStream.Activated += OnPlaybackVideoActivated;
                playbackGroupStream.Deactivated += OnPlaybackVideoDeactivated;
                lock (_streamsList)
                {
                    _streamsList.Add(playbackGroupStream);
                }
            }

            // Set the initial time or set it to zero to get the first frame
            playbackGroupStream.ActivateParams = new PlaybackVideoActivateParams
            {
                AssistantUri = playbackGroup.Camera.AssistantName,
                InitTime = playbackGroup.InitTime
            };

            if (!playbackGroupStream.Activate())
            {
                lock (_streamsList)
                {
                    _streamsList.Remove(playbackGroupStream);
                }
                return false;
            }
            return true;
        }
        #endregion

        #region General Video Stream Interface
        public bool ResetVideoDisplay(object device)
        {
            lock (_streamsList)
            {
                // Only the first stream found for the device is reset; list order is insertion
                // order.
                foreach (Stream stream in _streamsList)
                {
                    if (stream.Device == device)
                    {
                        return stream.ResetDisplay();
                    }
                }
            }
            return false;
        }
        #endregion

        #region Interface for Live Audio
        /// <summary>
        /// Activates a live audio stream from the specified microhpone device. If there is
        /// already a stream activated for this microphone then this method just returns
        /// after doing nothing.
        /// </summary>
        /// <param name="liveMicrophone">
        /// The microphone device from which audio will be transmitted.
        /// </param>
        /// <returns>
        /// <c>true</c> if the live stream was started successfully, <c>false</c> otherwise.
        /// </returns>
        public bool ActivateLiveAudio(LiveMicrophone liveMicrophone)
        {
            // Create an audio stream
            LiveAudioStream liveAudioStream = null;
            // This loop does the same work as FindStreamForDevice; a stream of another type for
            // the microphone yields null here and a new audio stream is added.
            lock (_streamsList)
            {
                for (int nStreamIndex = 0; nStreamIndex < _streamsList.Count; nStreamIndex++)
                {
                    if (_streamsList[nStreamIndex].Device == liveMicrophone)
                    {
                        liveAudioStream = _streamsList[nStreamIndex] as LiveAudioStream;
                        break;
                    }
                }
            }

            if (liveAudioStream == null)
            {
                liveAudioStream = new LiveAudioStream
                {
                    Device = liveMicrophone
                };
                liveAudioStream.Activated += OnLiveAudioActivated;
                liveAudioStream.Deactivated += OnLiveAudioDeactivated;
                lock (_streamsList)
                {
                    _streamsList.Add(liveAudioStream);
                }
            }

            // Already running audio is left as is and reported as false.
            if (liveAudioStream.CurrentState == Stream.State.Activated)
            {
                return false;
            }
            if (!liveAudioStream.Activate())
            {
                lock (_streamsList)
                {
                    _streamsList.Remove(liveAudioStream);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deactivates a stream for a specified device (can be live or playback device)
        /// </summary>
        /// <param name="device">
        /// The device whose stream to deactivate.
        /// </param>
        /// <returns>
        /// <c>true</c> if the device stream was deactivated successfully, <c>false</c> otherwise.
        /// </returns>
        public bool DeactivateStream(object device)
        {
            Stream currentStream = null;
            lock (_streamsList)
            {
                for (int nStreamIndex = 0; nStreamIndex < _streamsList.Count; nStreamIndex++)
                {
                    if (_streamsList[nStreamIndex].Device == device)
                    {
                        currentStream = _streamsList[nStreamIndex];
                        break;
                    }
                }
            }

            if (currentStream == null)
            {
                return false;
            }

            // A stream that fails to deactivate is dropped from the list anyway; on success it
            // stays until its Deactivated handler removes it.
            if (!currentStream.Deactivate())
            {
                lock (_streamsList)
                {
                    _streamsList.Remove(currentStream);
                }
                return false;
            }
            return true;
        }
        #endregion

        #region Playback Manager Interface

        /// <summary>
        /// Requests a change in playback speed on a given playback device. If the device
        /// has not yet been associated with a playback stream then this method does nothing.
        /// </summary>
        /// <param name="playbackDevice">
        /// A <see cref="PlaybackDevice"/> object.
        /// </param>
        /// <param name="nPlayStep">
        /// An <see cref="System.Int32"/> value that contains the new playback 
        /// speed.
        /// </param>
        /// <param name="nSpeed">
        /// An <see cref="System.UInt32"/> value that contains the new playback
        /// speed.
        /// </param>
        /// <returns>
        /// <c>true</c> if the <see cref="PlaybackDevice"/> object supports playback
        /// speed changes, or <c>false</c> if playback speed changes are not
        /// supported for this <see cref="PlaybackDevice"/> object.
        /// </returns>
        public bool RequestChangePlaybackSpeed(
            Object playbackDevice,
            int nPlayStep,
            uint nSpeed)
        {
            Stream pPlaybackStream = FindStreamForDevice(playbackDevice);
            if (pPlaybackStream == null)
            {
                return false;
            }

            // Streams that do not implement IPlaybackManager, such as live streams, report false
            // instead of throwing.
            return (pPlaybackStream is IPlaybackManager) && ((IPlaybackManager)pPlaybackStream).RequestChangePlaybackSpeed(nPlayStep, nSpeed);
        }

        /// <summary>
        /// Pause the playback stream for the given device
        /// </summary>
        /// <param name="playbackDevice">
        /// A <see cref="PlaybackDevice"/> object.
        /// </param>
        /// <returns>
        /// <c>true</c> if the <see cref="PlaybackDevice"/> object supports playback
        /// pause, or <c>false</c> if playback pause is not supported for this
        /// <see cref="PlaybackDevice"/> object.
        /// </returns>
        public bool RequestPausePlayback(
            Object playbackDevice)
        {
            Stream pPlaybackStream = FindStreamForDevice(playbackDevice);
            if (pPlaybackStream == null)
            {
                return false;
            }

            return (pPlaybackStream is IPlaybackManager) && ((IPlaybackManager)pPlaybackStream).RequestPausePlayback();
        }
        #endregion

        #region Application IsoStorage
        /// <summary>
        /// Increases the Iso file quota to at least 20 megabytes.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the quota size was increased successfully, <c>false</c> otherwise.
        /// </returns>
        /// <remarks>
        /// This method will block execution and pop up a dialog asking
        /// permission from the user to increase the quota.
        /// </remarks>
        public bool IncreaseIsoFileQuota()
        {
            bool bResult;

            if (_isoFile == null)
            {
                return false;
            }

            try
            {
                // IncreaseQuotaTo only succeeds when called from a user-initiated event; the catch
                // turns any failure into false.
                bResult = _isoFile.IncreaseQuotaTo(20000000);
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Listeners are notified before the device state changes and before a failed stream is
        /// removed, so handlers still find the stream in the list.
        /// </summary>
        private void OnLiveVideoActivated(Stream sender, bool bSuccessful)
        {
            // The cast assumes every live video stream's device is a LiveDevice; otherwise setting
            // the state below throws.
            LiveDevice device = sender.Device as LiveDevice;
            if (StreamActivated != null)
            {
                StreamActivated(sender.Device, bSuccessful);
            }
            if (StreamActivatedFromActivator != null)
            {
                StreamActivatedFromActivator(sender.Device, bSuccessful);
            }

            if (bSuccessful)
            {
                device.ConnectionState = ConnectionState.Active;
            }
            else
            {
                // A failed start puts the device back to Connected, not Disconnected, since the
                // device link itself is still up.
                device.ConnectionState = ConnectionState.Connected;
                lock (_streamsList)
                {
                    _streamsList.Remove(sender);
                }
            }
        }

        public void OnLiveVideoDeactivated(Stream sender, bool bSuccessful)
        {
            LiveDevice device = sender.Device as LiveDevice;
            if (StreamDeactivated != null)
            {
                StreamDeactivated(sender.Device, bSuccessful);
            }

            // Deactivation always returns the device to Connected and removes the stream, whether
            // or not it succeeded.
            device.ConnectionState = ConnectionState.Connected;
            lock (_streamsList)
            {
                _streamsList.Remove(sender);
            }
        }

        /// <summary>
        /// Playback devices carry no connection state, so only the list is updated here.
        /// </summary>
        private void OnPlaybackVideoActivated(Stream sender, bool bSuccessful)
        {
            if (StreamActivated != null)
            {
                StreamActivated(sender.Device, bSuccessful);
            }
            if (StreamActivatedFromActivator != null)
            {
                StreamActivatedFromActivator(sender.Device, bSuccessful);
            }

            if (!bSuccessful)
            {
                lock (_streamsList)
                {
                    _streamsList.Remove(sender);
                }
            }
        }

        public void OnPlaybackVideoDeactivated(Stream sender, bool bSuccessful)
        {
            if (StreamDeactivated != null)
            {
                StreamDeactivated(sender.Device, bSuccessful);
            }

            // Removing a stream that was already removed does nothing, so this is harmless after
            // DeactivateStream.
            lock (_streamsList)
            {
                _streamsList.Remove(sender);
            }
        }

        private void OnLiveAudioActivated(Stream sender, bool bSuccessful)
        {
            LiveDevice device = sender.Device as LiveDevice;
            if (StreamActivated != null)
            {
                StreamActivated(sender.Device, bSuccessful);
            }
            if (StreamActivatedFromActivator != null)
            {
                StreamActivatedFromActivator(sender.Device, bSuccessful);
            }

            // Audio uses the same state rules as live video: Active on success, Connected and
            // removed on failure.
            if (bSuccessful)
            {
                device.ConnectionState = ConnectionState.Active;
            }
            else
            {
                device.ConnectionState = ConnectionState.Connected;
                lock (_streamsList)
                {
                    _streamsList.Remove(sender);
                }
            }
        }

        private void OnLiveAudioDeactivated(Stream sender, bool bSuccessful)
        {
            LiveDevice device = sender.Device as LiveDevice;
            if (StreamDeactivated != null)
            {
                StreamDeactivated(sender.Device, bSuccessful);
            }

            device.ConnectionState = ConnectionState.Connected;
            lock (_streamsList)
            {
                _streamsList.Remove(sender);
            }
        }

        /// <summary>
        /// Devices are matched by reference, not by value, so the caller must pass the same device
        /// object used at activation.
        /// </summary>
        private Stream FindStreamForDevice(Object device)
        {
            lock (_streamsList)
            {
                foreach (Stream stream in _streamsList)
                {
                    // When several streams exist for one device, the earliest added wins.
                    if (stream.Device == device)
                    {
                        return stream;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Instance Variables
        private List<Stream> _streamsList;
        private IsolatedStorageFile _isoFile;
        #endregion
    }
}
