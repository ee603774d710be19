/*
 * Drives a small video-matrix page from start-up parameters and from public calls. Initialize
 * reads the InitParams dictionary and applies display options to the settings object. It then
 * queues a login activator, followed by up to 16 live or playback stream activators, through
 * ActivatorsManager. The Start methods queue further stream activators against the same live and
 * playback roots. The Stop, pause, speed and PTZ methods locate the element named _videoMatrix in
 * the visual tree, pick an item by URI, by site and name, or by selection, and act on it through
 * StreamsManager or the PTZ service. After a successful login the instance registers with
 * EventsManager, and incoming alarms are held in a bounded, locked queue that GetAlarm drains one
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Valnebex.Web.Silverlight.Core.Presentation;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.Video;
using Valnebex.Web.Silverlight.Core.Utilities.Activators;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;
using Valnebex.Web.Silverlight.Core.Controls;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Streams;
using Valnebex.Web.Silverlight.Core.DomainModel.Alarms;
using Valnebex.Web.Silverlight.Core.Events;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.DomainModel.PTZ;
using Valnebex.Web.Silverlight.Core.Services.PtzCameraManagement;

namespace Valnebex.Web.Silverlight.Core.AppModel
{
    // This is a simple view model with few functions, as we do not need the whole rich view model functionality
    // This is the view model for the Small UI Video Matrix mode
    [DataTemplate("SmallMainViewTemplate")]
    public class SmallMainViewModel : MasterViewModel, Events.IEventHandler
    {
        #region ctors
        /// <summary>
        /// Sets the display defaults before anything reads them. When the matching parameter is
        /// absent, SetParams starts from the OverlayPtzControls and AllowPlaybackOnScreenControl
        /// values set here, and ForceFlags starts at 0, so it changes only if a positive value is
        /// supplied.
        /// </summary>
        public SmallMainViewModel()
        {
            // Set Defaults
            this.VideoSettings.OverlayPtzControls       = true;
            this.VideoSettings.AllowQuickPlaybackOnly   = true;
            this.VideoSettings.AllowMenuBarControl      = false;
            this.VideoSettings.AllowPlaybackOnScreenControl = true;
            this.VideoSettings.ForceFlags = 0;
        }
        #endregion

        #region Get Properties
        public LiveRoot LiveRoot
        {
            get { return _liveRoot; }
        }

        /// <summary>
        /// Not backed by a field of this class: each read returns whatever the static
        /// VideoSettings.Intance returns, so settings written through it are not stored on this
        /// view model.
        /// </summary>
        public VideoSettings VideoSettings
        {
            get { return VideoSettings.Intance; }
        }

        /// <summary>
        /// Start-up parameters read by Initialize and SetParams. It must be assigned before
        /// Initialize, since both index it without a null check.
        /// </summary>
        public IDictionary<string,string> InitParams { get; set; }
        #endregion

        #region Public Methods
        public void Initialize()
        {
            // Indices 0 to 15 are probed for each of the three device key prefixes, and each index
            // adds at most one activator, so at most 16 streams are queued at start-up.
            const int MAX_DEVICES_NUMBER = 16;

            const string SERVER_ADDRESS_KEY = "ServerAddress";
            const string USER_NAME_KEY = "UserName";
            const string PASSWORD_KEY = "Password";

            const string LIVE_DEVICE_KEY = "LiveDevice";
            const string PLAYBACK_DEVICE_KEY = "PlaybackDevice";
            const string PLAYBACK_SOURCE_DEVICE_KEY = "PlaybackSourceDevice";

            string sUserName = string.Empty;
            string sPassword = string.Empty;

            string sParamKey;
            string[] sParams;

            int nLiveStreamsCount = 0;

            // Get all the params
            this.SetParams();

            // Get Server Address
            if (this.InitParams.ContainsKey(SERVER_ADDRESS_KEY))
            {
                string sUri = this.InitParams[SERVER_ADDRESS_KEY];
                if (!string.IsNullOrEmpty(sUri))
                {
                    // Guarantees that BasicUrl ends in '/' when set here, e.g. 'server' becomes
                    // 'server/' while 'server/' is kept as is. An empty value leaves BasicUrl
                    // untouched.
                    if (sUri[sUri.Length - 1] != '/') sUri = sUri + "/";
                    SourceHost.BasicUrl = sUri;
                }
            }
            // Get User Name & password
            if (this.InitParams.ContainsKey(USER_NAME_KEY))
            {
                sUserName = this.InitParams[USER_NAME_KEY];
            }
            if (this.InitParams.ContainsKey(PASSWORD_KEY))
            {
                // The password arrives Base64 encoded and is decoded to bytes, then read as UTF-8
                // text. A value that is not valid Base64 makes Convert.FromBase64String throw a
                // FormatException, which leaves Initialize before any activator is added.
                byte[] passBytes = Convert.FromBase64String(this.InitParams[PASSWORD_KEY]);
                sPassword = System.Text.Encoding.UTF8.GetString(passBytes, 0, passBytes.Length);
            }

            // SetParams has already run, so returning here still leaves the display options
            // applied. No login and no stream activators are queued, so a missing or empty
            // UserName means nothing connects even when stream keys are present.
            if (string.IsNullOrEmpty(sUserName))
            {
                // If no (valid) login params, no point to continue
                return;
            }

            // Initialize the endpoints and add activators
            HttpUtil.WebApiVersion = "";
                       
            // The login activator is queued before any stream activator. Its Activated handler is
            // attached before it is handed to ActivatorsManager, so the handler is in place
            // whenever it fires.
            LoginActivator loginActivator = new LoginActivator() { UserName = sUserName, Password = sPassword};
            
            // Register to the login completed event
            loginActivator.Activated += this.OnLoginCompleted;

            // Add login activator
            ActivatorsManager.Instance.AddActivator(loginActivator);

            // Add activators for live
            for (int nIndex = 0; nIndex < MAX_DEVICES_NUMBER; nIndex++)
            {
                // live Stream Activators
                sParamKey = string.Format("{0}{1}", LIVE_DEVICE_KEY, nIndex);
                // Keys are tried per index in the order LiveDevice, PlaybackDevice,
                // PlaybackSourceDevice, and the continue after each found key means only the first
                // present one is used. If both LiveDevice2 and PlaybackDevice2 exist, only the
                // live entry is read, even when it is malformed.
                if (this.InitParams.ContainsKey(sParamKey))
                {
                    string sLiveDeviceParams = this.InitParams[sParamKey];
                    // The format is site;device with an optional third field holding a preset
                    // number; fields after the third are ignored.
                    sParams = sLiveDeviceParams.Split(new char[] { ';' });
                    
                    if (sParams != null && sParams.Length >= 2)
                    {
                        bool bMoveToPreset = false;
                        uint nPresetNumber = 0;

                        string sSiteNameOrUri = sParams[0];
                        string sDeviceNameOrUri = sParams[1];
                        // A third field that is not a valid unsigned integer, such as 'home' or
                        // '-1', leaves bMoveToPreset false, so the stream starts without a preset
                        // move instead of being skipped.
                        if (sParams.Length > 2 && uint.TryParse(sParams[2], out nPresetNumber))
                        {
                            bMoveToPreset = true;
                        }

                        // Rect -1 is the same value the public Start methods use when no valid
                        // rectangle number is given.
                        ActivatorsManager.Instance.AddActivator(new LiveStreamActivator() { LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, Rect = -1, MoveToPreset = bMoveToPreset, PresetNumber = nPresetNumber });

                        // Only well-formed entries that were queued are counted, and this count
                        // drives the layout choice below.
                        nLiveStreamsCount++;
                    }
                    continue;
                }

                // Playback Stream Activators
                sParamKey = string.Format("{0}{1}", PLAYBACK_DEVICE_KEY, nIndex);
                if (this.InitParams.ContainsKey(sParamKey))
                {
                    string sPlaybackDeviceParams = this.InitParams[sParamKey];
                    sParams = sPlaybackDeviceParams.Split(new char[] { ';' });

                    // Playback entries need exactly three fields, site;device;time. Two or four
                    // fields cause the entry to be skipped and not counted.
                    if (sParams != null && sParams.Length == 3)
                    {
                        string sSiteNameOrUri = sParams[0];
                        string sDeviceNameOrUri = sParams[1];
                        string sTime = sParams[2];

                        // Force to get time even if we have an invalid input
                        DateTime dt;
                        // DateTime.TryParse uses the current culture's rules. An unparsable time
                        // falls back to the current local time, so the stream still starts.
                        if (!DateTime.TryParse(sTime, out dt))
                        {
                            dt = DateTime.Now;
                        }

                        ActivatorsManager.Instance.AddActivator(new PlaybackStreamActivator() {LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, Rect = -1, InitTime = dt, PlaybackRoot = this._playbackRoot });

                        nLiveStreamsCount++;
                    }
                    continue;
                }

                // Playback Stream with different source Activators
                sParamKey = string.Format("{0}{1}", PLAYBACK_SOURCE_DEVICE_KEY, nIndex);
                if (this.InitParams.ContainsKey(sParamKey))
                {
                    string sPlaybackSourceDeviceParams = this.InitParams[sParamKey];
                    sParams = sPlaybackSourceDeviceParams.Split(new char[] { ';' });

                    // Exactly four fields are required here, site;device;time;assistant. The last
                    // field is passed as AssistantSite, with UseDifferentAssistant set.
                    if (sParams != null && sParams.Length == 4)
                    {
                        string sSiteNameOrUri = sParams[0];
                        string sDeviceNameOrUri = sParams[1];
                        string sTime = sParams[2];
                        string sAssistantUri = sParams[3];

                        // Force to get time even if we have an invalid input
                        DateTime dt;
                        if (!DateTime.TryParse(sTime, out dt))
                        {
                            dt = DateTime.Now;
                        }

                        ActivatorsManager.Instance.AddActivator(new PlaybackStreamActivator() {LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, InitTime = dt, UseDifferentAssistant = true, AssistantSite = sAssistantUri, PlaybackRoot = this._playbackRoot});

                        nLiveStreamsCount++;
                    }
                    continue;
                }
            }

            // Adjust video mode
            if (nLiveStreamsCount > this.VideoSettings.VideoSize)
            {
                // Picks the smallest supported layout that fits the count, but only when the count
                // exceeds the current VideoSize, so the layout can only grow here. For example,
                // with VideoSize 4, 5 streams give 6, 7 give 9 and 12 give 16, while 3 streams
                // with VideoSize 9 keep 9.
                if (nLiveStreamsCount > 9)
                {
                    this.VideoSettings.VideoSize = 16;
                }
                else if (nLiveStreamsCount > 6)
                {
                    this.VideoSettings.VideoSize = 9;
                }
                else if (nLiveStreamsCount > 4)
                {
                    this.VideoSettings.VideoSize = 6;
                }
                else if (nLiveStreamsCount > 1)
                {
                    this.VideoSettings.VideoSize = 4;
                }
                else
                {
                    this.VideoSettings.VideoSize = 1;
                }                
            }
        }

        /// <summary>
        /// Queues a live stream by site and device name or URI without a target rectangle. The
        /// overloads below differ only in rectangle, preset and whether the live tree is skipped.
        /// </summary>
        public void StartLiveDevice(string sSiteNameOrUri, string sDeviceNameOrUri)
        {
            ActivatorsManager.Instance.AddActivator(new LiveStreamActivator() { LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, Rect = -1 }); 
        }

        public void StartLiveDeviceAt(int iRect, string sSiteNameOrUri, string sDeviceNameOrUri)
        {
            // Converts the caller's one-based rectangle to zero-based: 1 becomes 0 and 4 becomes
            // 3, while 0 or any negative number becomes -1, as in the untargeted overload.
            ActivatorsManager.Instance.AddActivator(new LiveStreamActivator() { LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, Rect = iRect < 1 ? -1 : iRect - 1 });
        }

        public void StartLiveDeviceWithPreset(string sSiteNameOrUri, string sDeviceNameOrUri, uint nPresetNumber)
        {
            // MoveToPreset is always set here, so preset 0 is still sent as a preset request,
            // unlike Initialize, which sets it only when a number parses.
            ActivatorsManager.Instance.AddActivator(new LiveStreamActivator() { LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, Rect = -1, MoveToPreset = true, PresetNumber = nPresetNumber });
        }

        public void StartLiveDeviceAtWithPreset(int iRect, string sSiteNameOrUri, string sDeviceNameOrUri, uint nPresetNumber)
        {
            ActivatorsManager.Instance.AddActivator(new LiveStreamActivator() { LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, Rect = iRect < 1 ? -1 : iRect - 1, MoveToPreset = true, PresetNumber = nPresetNumber });
        }

        public void StartLiveDeviceUri(string sDeviceUri)
        {
            // Sets ShouldSkipLiveTree and passes only a device URI, leaving Site unset. The Uri
            // variants below follow the same pattern.
            ActivatorsManager.Instance.AddActivator(new LiveStreamActivator() { ShouldSkipLiveTree = true, LiveRoot = this._liveRoot, Device = sDeviceUri, Rect = -1 });
        }

        public void StartLiveDeviceUriAt(int iRect, string sDeviceUri)
        {
            ActivatorsManager.Instance.AddActivator(new LiveStreamActivator() { ShouldSkipLiveTree = true, LiveRoot = this._liveRoot, Device = sDeviceUri, Rect = iRect < 1 ? -1 : iRect - 1});
        }

        public void StartLiveDeviceUriWithPreset(string sDeviceUri, uint nPresetNumber)
        {
            ActivatorsManager.Instance.AddActivator(new LiveStreamActivator() { ShouldSkipLiveTree = true, LiveRoot = this._liveRoot, Device = sDeviceUri, Rect = -1, MoveToPreset = true, PresetNumber = nPresetNumber });
        }

        public void StartLiveDeviceUriAtWithPreset(int iRect, string sDeviceUri, uint nPresetNumber)
        {
            ActivatorsManager.Instance.AddActivator(new LiveStreamActivator() { ShouldSkipLiveTree = true, LiveRoot = this._liveRoot, Device = sDeviceUri, Rect = iRect < 1 ? -1 : iRect - 1, MoveToPreset = true, PresetNumber = nPresetNumber });
        }

        public void StopLiveDeviceUri(string sDeviceUri)
        {
            // Each stop, pause, speed and PTZ method first looks up the element named _videoMatrix
            // from the application's root visual. It does nothing when that element is missing or
            // is not a VideoMatrix.
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            // A throwaway camera carrying only the identifying URI is built as a probe for
            // FindMatchingItem. The $Ptz$ marker is rewritten to $Camera$, so a URI given in
            // either form is searched in its $Camera$ form. A null URI throws on Replace.
            LiveCamera tempCameraDevice = new LiveSimpleCamera
            {
                Uri = sDeviceUri.Replace("$Ptz$", "$Camera$")
            };

            // No match ends the call without error or change.
            object match = videoMatrix.FindMatchingItem(tempCameraDevice);

            if (match == null)
            {
                return;
            }

            videoMatrix.RemoveItem(match);
        }

        public void StopLiveDevice(string sSiteName, string sDeviceName)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            // Matches by site and device name instead of URI; no $Ptz$ rewriting applies in this
            // overload.
            LiveCamera tempCameraDevice = new LiveSimpleCamera()
            {
                SiteName = sSiteName,
                Name = sDeviceName
            };

            object match = videoMatrix.FindMatchingItem(tempCameraDevice);

            if (match == null)
            {
                return;
            }

            videoMatrix.RemoveItem(match);
        }

        public void StartPlaybackCamera(string sSiteNameOrUri, string sDeviceNameOrUri, DateTime initTime)
        {
            // Every playback activator receives both the live root and the playback root held by
            // this instance.
            ActivatorsManager.Instance.AddActivator(new PlaybackStreamActivator() {LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, Rect = -1, InitTime = initTime , PlaybackRoot = this._playbackRoot});
        }

        public void StartPlaybackCameraAt(int iRect, string sSiteNameOrUri, string sDeviceNameOrUri, DateTime initTime)
        {
            ActivatorsManager.Instance.AddActivator(new PlaybackStreamActivator() {LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, Rect = iRect < 1 ? -1 : iRect - 1, InitTime = initTime , PlaybackRoot = this._playbackRoot});
        }

        public void StartPlaybackSourceCamera(string sSiteNameOrUri, string sDeviceNameOrUri, DateTime initTime, string sAssistantNameOrUri)
        {
            // UseDifferentAssistant with AssistantSite makes this the runtime counterpart of the
            // PlaybackSourceDevice start-up entry.
            ActivatorsManager.Instance.AddActivator(new PlaybackStreamActivator() {LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, Rect = -1, InitTime = initTime , UseDifferentAssistant = true, AssistantSite = sAssistantNameOrUri, PlaybackRoot = this._playbackRoot});
        }

        public void StartPlaybackSourceCameraAt(int iRect, string sSiteNameOrUri, string sDeviceNameOrUri, DateTime initTime, string sAssistantNameOrUri)
        {
            ActivatorsManager.Instance.AddActivator(new PlaybackStreamActivator() {LiveRoot = this._liveRoot, Site = sSiteNameOrUri, Device = sDeviceNameOrUri, Rect = iRect < 1 ? -1 : iRect - 1, InitTime = initTime , UseDifferentAssistant = true, AssistantSite = sAssistantNameOrUri, PlaybackRoot = this._playbackRoot});
        }

        public void StopPlaybackCamera(string sCameraUri)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            // The probe is a PlaybackCamera carrying only the URI, unlike the live stops, which
            // build a LiveSimpleCamera.
            PlaybackCamera tempCameraDevice = new PlaybackCamera()
            {
                Uri = sCameraUri
            };

            object match = videoMatrix.FindMatchingItem(tempCameraDevice);

            if (match == null)
            {
                return;
            }

            videoMatrix.RemoveItem(match);
        }

        public void StopPlaybackCamera(string sSiteName, string sCameraName)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            PlaybackCamera tempCameraDevice = new PlaybackCamera()
            {
                SiteName = sSiteName,
                Name = sCameraName
            };

            object match = videoMatrix.FindMatchingItem(tempCameraDevice);

            if (match == null)
            {
                return;
            }

            videoMatrix.RemoveItem(match);
        }

        public void StopSelectedStream()
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            // With no selected item there is nothing to stop, so the call returns without changes.
            if (videoMatrix.SelectedItem == null) return;
            videoMatrix.RemoveItem(videoMatrix.SelectedItem);
        }

        public void StopAllStreams()
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            videoMatrix.RemoveAllItems();
        }

        public void ChangePlaybackSpeed(string sSpeed)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            // Acts on the selected item only if it is a PlaybackDevice; a selected live camera
            // makes the call a no-op.
            PlaybackDevice device = videoMatrix.SelectedItem as PlaybackDevice;

            if (device == null) return;

            this.ChangePlaybackSpeedForDevice(device, sSpeed);
        }

        public void ChangePlaybackSpeed(string sDeviceUri, string sSpeed)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            PlaybackCamera tempCameraDevice = new PlaybackCamera()
            {
                Uri = sDeviceUri
            };

            // The cast to PlaybackDevice also filters the match: a found item of another type is
            // treated as not found.
            PlaybackDevice device = videoMatrix.FindMatchingItem(tempCameraDevice) as PlaybackDevice;

            if (device == null) return;

            this.ChangePlaybackSpeedForDevice(device, sSpeed);
        }

        public void ChangePlaybackSpeed(string sSiteName, string sCameraName, string sSpeed)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            PlaybackCamera tempCameraDevice = new PlaybackCamera()
            {
                SiteName = sSiteName,
                Name = sCameraName
            };

            PlaybackDevice device = videoMatrix.FindMatchingItem(tempCameraDevice) as PlaybackDevice;

            if (device == null) return;

            this.ChangePlaybackSpeedForDevice(device, sSpeed);
        }

        public void PausePlayback()
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            // Same selection rule as the speed change: only a selected PlaybackDevice is paused.
            PlaybackDevice device = videoMatrix.SelectedItem as PlaybackDevice;

            if (device == null) return;

            this.PausePlaybackDevice(device);
        }

        public void PausePlayback(string sDeviceUri)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            PlaybackCamera tempCameraDevice = new PlaybackCamera()
            {
                Uri = sDeviceUri
            };

            PlaybackDevice device = videoMatrix.FindMatchingItem(tempCameraDevice) as PlaybackDevice;

            if (device == null) return;

            this.PausePlaybackDevice(device);
        }

        public void PausePlayback(string sSiteName, string sCameraName)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            PlaybackCamera tempCameraDevice = new PlaybackCamera()
            {
                SiteName = sSiteName,
                Name = sCameraName
            };

            PlaybackDevice device = videoMatrix.FindMatchingItem(tempCameraDevice) as PlaybackDevice;

            if (device == null) return;

            this.PausePlaybackDevice(device);
        }

        public void ChangeMode(int nNewMode)
        {
            bool bChangeMode = false;

            // Accepts only the layouts 1, 4, 6, 9 and 16, the same set SetParams accepts for the
            // Mode key. Any other number, such as 2 or 12, is ignored and VideoSize keeps its
            // value.
            switch (nNewMode)
            {
                case 1:
                case 4:
                case 6:
                case 9:
                case 16:
                    bChangeMode = true;
                    break;
                default:
                    break;
            }

            if (bChangeMode)
            {
                this.VideoSettings.VideoSize = nNewMode;
            }
        }

        public void SetCurrentRectangle(int nRect)
        {
            // Converts one-based to zero-based with no range check, so 0 is sent as -1 and
            // out-of-range values are passed on as they are.
            ActivatorsManager.Instance.AddActivator(new SetCurrentRectangleActivator() { RequestedCurrentRectangle = nRect - 1});
        }

        public string GetValnebexId()
        {
            // Reads the id from the application's current master view model rather than from this
            // instance, and returns an empty string when there is none.
            MasterViewModel masterViewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            if (masterViewModel != null)
                return masterViewModel.SessionValnebexId;
            return "";
        }
        public void PerformPtzCommand(string sCommandName, uint nParam1, uint nParam2)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null) return;

            // PTZ commands apply only when the selected item is a LivePtzCamera; any other
            // selection, or none, ignores the call.
            LivePtzCamera device = videoMatrix.SelectedItem as LivePtzCamera;

            if (device == null) return;

            this.PerformPtzCommand(device, sCommandName, nParam1, nParam2);
        }

        public void PerformPtzCommand(string sDeviceUri, string sCommandName, uint nParam1, uint nParam2)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            LivePtzCamera tempCameraDevice = new LivePtzCamera()
            {
                Uri = sDeviceUri
            };

            // Finds the PTZ camera by URI as given; unlike StopLiveDeviceUri, no $Ptz$ to $Camera$
            // rewriting is done here.
            LivePtzCamera device = videoMatrix.FindMatchingItem(tempCameraDevice) as LivePtzCamera;

            if (device == null) return;

            this.PerformPtzCommand(device, sCommandName, nParam1, nParam2);
        }

        public void PerformPtzCommand(string sSiteName, string sDeviceName, string sCommandName, uint nParam1, uint nParam2)
        {
            VideoMatrix videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix == null)
            {
                return;
            }

            LivePtzCamera tempCameraDevice = new LivePtzCamera()
            {
                SiteName = sSiteName,
                Name = sDeviceName
            };

            LivePtzCamera device = videoMatrix.FindMatchingItem(tempCameraDevice) as LivePtzCamera;

            if (device == null) return;

            this.PerformPtzCommand(device, sCommandName, nParam1, nParam2);
        }

        /// <summary>
        /// Returns the oldest queued alarm as nine strings, or null when the queue is empty. Each
        /// call removes one alarm, so repeated calls drain the queue in arrival order.
        /// </summary>
        public string[] GetAlarm()
        {
            Alarm alarm = null;
            // Get the head
            lock (this._alarmsQueue)
            {
                // The count check and dequeue run under the same lock HandleNewAlarm uses, so they
                // cannot interleave with an enqueue. Formatting happens after the lock is
                // released.
                if (this._alarmsQueue.Count == 0)
                    return null;
                alarm = this._alarmsQueue.Dequeue();
            }
            // Fixed slot layout: 0 type name, 1 value, 2 site name, 3 device name, 4 site URI, 5
            // device URI, 6 local time, 7 remote time, 8 time zone id.
            string[] arrAlarmInfo = new string[9];
            // When the AlarmVaBit flag is set, the type is reduced to that single flag before
            // naming, and any other flags are dropped. This changes the dequeued Alarm object
            // itself.
            if ((alarm.AlarmType & AlarmType.AlarmVaBit) != 0)
                alarm.AlarmType = AlarmType.AlarmVaBit;
            FriendlyNameConverter cvt = new FriendlyNameConverter();
            arrAlarmInfo[0] = cvt.Convert(alarm.AlarmType, typeof(string), null, null) as string;
            arrAlarmInfo[1] = alarm.AlarmValue.ToString();
            arrAlarmInfo[2] = alarm.SiteName;
            arrAlarmInfo[3] = alarm.DeviceName;
            arrAlarmInfo[4] = alarm.SiteUri;
            arrAlarmInfo[5] = alarm.DeviceUri;
            // Both times use a fixed pattern of year-month-day, a literal T, then hours, minutes,
            // seconds and milliseconds, with no offset. The time zone travels separately in slot
            // 8.
            arrAlarmInfo[6] = alarm.LocalTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");
            arrAlarmInfo[7] = alarm.RemoteTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");
            arrAlarmInfo[8] = alarm.TimeZoneId.ToString();

            return arrAlarmInfo;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Maps the exact, case-sensitive strings F-X1, F-X5, F-X50, B-X5, B-X10 and B-X50 to
        /// speeds. Anything else, including 'f-x5' or null, returns false with the out value left
        /// at Forward1, which callers ignore.
        /// </summary>
        private bool StringToPlaybackSpeed(string sPlaybackSpeed, out PlaybackSpeedEnum playbackSpeed)
        {
            playbackSpeed = PlaybackSpeedEnum.Forward1;
            switch (sPlaybackSpeed)
            {
                case "F-X1":
                    playbackSpeed = PlaybackSpeedEnum.Forward1;
                    return true;
                case "F-X5":
                    playbackSpeed = PlaybackSpeedEnum.Forward5;
                    return true;
                case "F-X50":
                    playbackSpeed = PlaybackSpeedEnum.Forward50;
                    return true;
                case "B-X5":
                    playbackSpeed = PlaybackSpeedEnum.Backward5;
                    return true;
                case "B-X10":
                    playbackSpeed = PlaybackSpeedEnum.Backward10;
                    return true;
                case "B-X50":
                    playbackSpeed = PlaybackSpeedEnum.Backward50;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Applies display options from InitParams to VideoSettings. Initialize calls it first, so
        /// these options apply even when the login parameters are missing.
        /// </summary>
        private void SetParams()
        {
            const string MODE_KEY = "Mode";
            const string ON_SCREEN_PTZ_KEY = "OnScreenPtzControl";
            const string ON_SCREEN_PLAYBACK_KEY = "OnScreenPlaybackControl";
            const string FORCE_FLAGS = "ForceFlags";

            int nMode = 0;
            bool bOnScreenPtzControl = false;
            bool bOnScreenPlaybackControl = false;

            ulong forceFlags = 0;
                
            // Get Mode
            if (this.InitParams.ContainsKey(MODE_KEY))
            {
                // A missing or unparsable Mode leaves nMode at 0, which matches no case, so
                // VideoSize is unchanged.
                int.TryParse(this.InitParams[MODE_KEY], out nMode);
            }
            switch (nMode)
            {
                case 1:
                case 4:
                case 6:
                case 9:
                case 16:
                    this.VideoSettings.VideoSize = nMode;
                    break;
                default:
                    break;
            }

            // Get ShowPtzControl
            bOnScreenPtzControl = this.VideoSettings.OverlayPtzControls;
            if (this.InitParams.ContainsKey(ON_SCREEN_PTZ_KEY))
            {
                // bool.TryParse sets its output to false on failure. A present but unparsable
                // value such as 'yes' therefore turns the overlay off instead of keeping the
                // default; only 'true' or 'false', in any letter case, are understood.
                bool.TryParse(this.InitParams[ON_SCREEN_PTZ_KEY], out bOnScreenPtzControl);
            }
            this.VideoSettings.OverlayPtzControls = bOnScreenPtzControl;

            // Get On Screen Playback Control
            bOnScreenPlaybackControl = this.VideoSettings.AllowPlaybackOnScreenControl;
            if (this.InitParams.ContainsKey(ON_SCREEN_PLAYBACK_KEY))
            {
                // Same rule as above: an unparsable value disables the on-screen playback control
                // rather than keeping its default.
                bool.TryParse(this.InitParams[ON_SCREEN_PLAYBACK_KEY], out bOnScreenPlaybackControl);
            }
            this.VideoSettings.AllowPlaybackOnScreenControl = bOnScreenPlaybackControl;

            // Get Force Flags
            forceFlags = this.VideoSettings.ForceFlags;
            if (this.InitParams.ContainsKey(FORCE_FLAGS))
            {
                // An unparsable value yields 0, which leaves the existing ForceFlags untouched.
                // When the key is absent, the existing value is carried into the check below.
                ulong.TryParse(this.InitParams[FORCE_FLAGS], out forceFlags);
            }
            if (forceFlags > 0)
            {
                // Any positive result is stored as 2, not as the value supplied. For example,
                // ForceFlags=7 and ForceFlags=1 both give 2, and an absent key with an existing
                // ForceFlags above zero is also rewritten to 2.
                this.VideoSettings.ForceFlags = 2;
            }
        }

        /// <summary>
        /// An unrecognized speed string leaves the device and the stream untouched. Otherwise the
        /// device is marked unpaused at its new speed, the display is reset, and the speed request
        /// is sent to StreamsManager as a play step and a percentage.
        /// </summary>
        private void ChangePlaybackSpeedForDevice(PlaybackDevice playbackDevice, string sNewSpeed)
        {
            PlaybackSpeedEnum oPlaybackSpeed;

            if (!this.StringToPlaybackSpeed(sNewSpeed, out oPlaybackSpeed))
            {
                return;
            }

            playbackDevice.PlaybackSpeed = oPlaybackSpeed;
            playbackDevice.IsPaused = false;
            StreamsManager.Instance.ResetVideoDisplay(playbackDevice);
            StreamsManager.Instance.RequestChangePlaybackSpeed(playbackDevice, PlaybackSpeedUtil.PlaybackSpeedEnumToPlayStep(oPlaybackSpeed), PlaybackSpeedUtil.PlaybackSpeedEnumToSpeedPercent(oPlaybackSpeed));
        }

        private void PausePlaybackDevice(PlaybackDevice device)
        {
            // Follows the same order as the speed change: the local IsPaused flag is set first,
            // then the display is reset and the pause is requested.
            device.IsPaused = true;
            StreamsManager.Instance.ResetVideoDisplay(device);
            StreamsManager.Instance.RequestPausePlayback(device);
        }

        private void PerformPtzCommand(LivePtzCamera livePtzCamera, string sCommandName, uint nParam1, uint nParam2)
        {
            PtzCommandEnum eCommand;

            try
            {
                // Command names are matched case-insensitively against PtzCommandEnum, and
                // Enum.Parse also accepts numeric strings. A name that does not parse throws, and
                // the catch turns that into a silent no-op.
                eCommand = (PtzCommandEnum)Enum.Parse(typeof(PtzCommandEnum), sCommandName, true);
            }
            catch
            {
                return;
            }

            // The request is addressed by the camera's ContextId; nParam1 and nParam2 are passed
            // through unchanged.
            PtzCameraManagementService.Instance.RequestPerformPtzAction(livePtzCamera.ContextId, eCommand, nParam1, nParam2);
        }
        #endregion

        #region Event Functions
        /// <summary>
        /// Registers for events only after a successful login. A failed login leaves the instance
        /// unregistered, and the alarm queue stays empty.
        /// </summary>
        private void OnLoginCompleted(bool bResult)
        {
            if (bResult)
            {
                // Register to the events manager
                EventsManager.Instance.Register(this);
            }
        }

        /// <summary>
        /// Keeps at most 100 alarms: when the queue is full, the oldest is dropped before the new
        /// one is added. A burst of 150 alarms with no GetAlarm calls leaves the latest 100.
        /// </summary>
        public void HandleNewAlarm(Alarm alarm)
        {
            const int MAX_ALARMS = 100;

            lock (this._alarmsQueue)
            {
                // Just remove the head, there's no space for new events
                if (this._alarmsQueue.Count == MAX_ALARMS)
                    this._alarmsQueue.Dequeue();
                // Add new alarm to tail
                this._alarmsQueue.Enqueue(alarm);
            }
        }
        #endregion

        #region Data Members
        /// <summary>
        /// Shared by HandleNewAlarm and GetAlarm, and also used as their lock object.
        /// </summary>
        private Queue<Alarm> _alarmsQueue = new Queue<Alarm>();
        /// <summary>
        /// Passed to every live and playback activator, so all streams started by this instance
        /// share these same two roots.
        /// </summary>
        private LiveRoot _liveRoot = new LiveRoot { Name = "Root" };
        private PlaybackRoot _playbackRoot = new PlaybackRoot { Name = "Root" };
        #endregion
    }
}
