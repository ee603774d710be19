/*
 * Drives a live camera stream through a server-side start and stop cycle and mirrors its status
 * onto the device's camera object. Activation takes two steps: Activate asks SettingsService for
 * the camera's masking settings, and only when that completes does
 * OnRequestGetMaskingSettingsCompleted POST the start request, whose reply flows through
 * OnReplyStartLiveCamera into HandleActivationReply. Deactivate sends a DELETE whose reply is
 * handled by OnReplyStopLiveCamera. CurrentState moves Deactivated, Activating, Activated,
 * Deactivating and back to Deactivated, and a request made in the wrong state is remembered in a
 * delay flag and replayed when the pending reply arrives. Each state change in this class happens
 * under lock(this), and the end-of-stream and unsupported-video events post a deactivation to the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Events;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;
using Valnebex.Web.Silverlight.Core.Services.Settings;
using Valnebex.Web.Silverlight.Core.Utilities.HTTP;

namespace Valnebex.Web.Silverlight.Core.Streams.Video
{
    /// <summary>
    /// Represents a live video stream.
    /// </summary>
    public class LiveVideoStream : Stream
    {
        #region Member variables.

        /// <summary>
        /// Set when Activate is called while the stream is not Deactivated. OnReplyStopLiveCamera
        /// checks it after reaching Deactivated and calls Activate again, and Activate clears it
        /// once it can proceed.
        /// </summary>
        private bool _bDelayActivate = false;
        /// <summary>
        /// Set when Deactivate is called while the stream is not Activated. After a successful
        /// start, HandleActivationReply checks it and stops the stream instead of raising the
        /// activated event. It is cleared on a failed start or when Deactivate proceeds.
        /// </summary>
        private bool _bDelayDeactivate = false;
        /// <summary>
        /// Cleared by the unsupported format and unsupported resolution events. While it is false,
        /// OnReplyStopLiveCamera does not report a failed stop, because a more specific error was
        /// already shown. Activate sets it back to true.
        /// </summary>
        private bool _bIsVideoFormatSupported = true;
        /// <summary>
        /// Set by the end-of-stream event and has the same effect on stop-failure reporting as the
        /// format flag. Activate resets it.
        /// </summary>
        private bool _bIsVideoDown = false;
        #endregion

        #region Constructors.

        /// <summary>
        /// Creates a new live video stream object.
        /// </summary>
        public LiveVideoStream() : base(StreamType.LiveVideo)
        {
        }
        #endregion

        #region Public methods.

        /// <summary>
        /// Activates the live video stream.
        /// </summary>
        /// <returns>the true on success. Otherwise, false.</returns>
        public override bool Activate()
        {
            // The lock is re-entrant on the same thread. This matters because
            // OnReplyStopLiveCamera calls Activate while it already holds the lock.
            lock (this)
            {
                // Any state other than Deactivated defers the request, and returning true reports
                // it as accepted although nothing was sent. For example, Activate during
                // Deactivating only sets the flag, and the stop reply later restarts the stream.
                if (CurrentState != State.Deactivated)
                {
                    _bDelayActivate = true;
                    LogService.LogWarning("LiveVideoStream::Activate: Current state is not Deactivated.wait...");
                    return true;
                }

                // A fresh cycle starts here: the deferral and both error flags are cleared so that
                // a previous run's failure does not silence stop errors in this one.
                _bDelayActivate = false;
                _bIsVideoFormatSupported = true;
                _bIsVideoDown = false;

                LiveDevice liveDevice = Device as LiveDevice;

                // Returns false without touching state, so the stream stays Deactivated.
                if (liveDevice == null)
                {
                    return false;
                }

                // Clears the camera's displayed values before any frames arrive. These six calls
                // are the same as in Reset.
                SetVideoFormat(VideoFormat.Unknown);
                UpdateFps(String.Empty);
                UpdateIsConnected(true);
                UpdateConnectingMessage(String.Empty);
                SetImageSource(null);
                SetImageSize(new Size());

                // The state stays Deactivated until the masking request completes, and the start
                // request itself is sent from OnRequestGetMaskingSettingsCompleted. The handler is
                // added on each activation and removed there once the completion's device matches.
                SettingsService.RequestMaskingCompleted += new EventHandler<RequestCameraMaskingAsyncEventArgs>(OnRequestGetMaskingSettingsCompleted);
                SettingsService.RequestCameraMaskingSettings(liveDevice.Uri, liveDevice);
                // true here only means the masking request was issued.
                return true;
            }
        }
        /// <summary>
        /// Deactivates the live video stream.
        /// </summary>
        /// <returns>the true on success. Otherwise, false.</returns>
        public override bool Deactivate()
        {
            lock (this)
            {
                // Any state other than Activated defers the request. During Activating, the flag
                // makes HandleActivationReply stop the stream as soon as it has started.
                if (CurrentState != State.Activated)
                {
                    _bDelayDeactivate = true;
                    LogService.LogWarning("LiveVideoStream::Deactivate: Current state is not Activated.wait...");
                    return true;
                }

                _bDelayDeactivate = false;

                LiveDevice liveDevice = Device as LiveDevice;

                if (liveDevice == null)
                {
                    // Returns false and leaves state untouched. When the call came from
                    // OnSwitchToDeactivate, a failed deactivated event is raised there.
                    return false;
                }

                // Mirrors the Register call that HandleActivationReply makes when the start
                // succeeds.
                EventsManager.Instance.Unregister(this);

                // The stop URL addresses the stream by context id alone. For example, a base URL
                // ending in '/' and ContextId 7 gives "<base>stream/7".
                String url = String.Format("{0}stream/{1}", SourceHost.BasicUrl, liveDevice.ContextId);
                
                try
                {
                    // Sent as DELETE with no headers, and OnReplyStopLiveCamera handles the reply.
                    HttpUtil.RequestGetWebResponse( url, HttpUtil.DELETE, (Dictionary<string, string>)null,
                        OnReplyStopLiveCamera, null );
                    // The state becomes Deactivating only if the send call returned without
                    // throwing. Otherwise the catch puts it back to Deactivated.
                    CurrentState = State.Deactivating;

                    MasterViewModel vm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                    if ( vm != null )
                    {
                        // Adds a pending operation for this stream, which OnReplyStopLiveCamera
                        // removes.
                        vm.AddOperation( this, LocalizationManager.Instance.LoadString( "StoppingCamera", liveDevice.Name, liveDevice.SiteName ) );
                    }
                    // Alert the Streams manager.
                    StreamsManager.Instance.OnLiveVideoDeactivated( this, true );

                    // true means the stop was requested. The final Deactivated state is set by
                    // OnReplyStopLiveCamera.
                    return true;
                }
                catch
                {
                    LogService.LogError("LiveVideoStream::Deactivate: Request failed");
                    // A failed send leaves the stream Deactivated with no server round trip, and
                    // the method returns false.
                    CurrentState = State.Deactivated;

                    return false;
                }
            }
        }
        /// <summary>
        /// Changes live video stream parameters.
        /// </summary>
        /// <param name="videoParams">the parameters to change.</param>
        /// <returns>the true on success. Otherwise, false.</returns>
        public override bool ChangeParams(VideoActivateParams videoParams)
        {
            lock (this)
            {

                // Parameter changes are rejected, not deferred, unless the stream is fully
                // Activated.
                if (CurrentState != State.Activated)
                {
                    LogService.LogError("LiveVideoStream::ChangeParams: We are not activated");
                    return false;
                }

                LiveDevice liveDevice = Device as LiveDevice;

                if (liveDevice == null)
                {
                    LogService.LogError("LiveVideoStream::ChangeParams: liveDevice is null");
                    return false;
                }

                
                LiveVideoActivateParams lvparams = videoParams as LiveVideoActivateParams;

                // Storing the parameters means a later activation also starts with these values,
                // since OnRequestGetMaskingSettingsCompleted reads ActivateParams.
                ActivateParams = videoParams; 

                String url = String.Format("{0}stream/{1}", SourceHost.BasicUrl, liveDevice.ContextId);
                String queryParams = String.Format("quality={0}&mode={1}", lvparams.Quality, lvparams.Mode);
                
                try
                {
                    // A PUT to the same stream URL that Deactivate uses. OnReplyChangeCameraParams
                    // only clears the pending operation and does not inspect the reply.
                    HttpUtil.RequestGetWebResponse(url, HttpUtil.PUT, queryParams,
                        null, OnReplyChangeCameraParams, null);

                    MasterViewModel vm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                    if (vm != null)
                    {
                        // The operation is added with empty text and removed by
                        // OnReplyChangeCameraParams.
                        vm.AddOperation(this, String.Empty);
                    }
                    return true;
                }
                catch
                {
                    LogService.LogError("LiveVideoStream::ChangeParams: Request failed");
                    // ActivateParams keeps the new values even though the request failed.
                    return false;
                }
            }
        }
        /// <summary>
        /// Sets the image source for the corresponding video item
        /// </summary>
        /// <param name="source">the image source to set.</param>
        public override void SetImageSource(ImageSource source)
        {
            (Device as LiveCamera).ImageSource = source; 
        }
        /// <summary>
        /// Sets the video format for the corresponding video item.
        /// </summary>
        /// <param name="format">the video format to set.</param>
        public override void SetVideoFormat(VideoFormat format)
        {
            (Device as LiveCamera).VideoFormat = format;
        }
        /// <summary>
        /// Updates the image FPS.
        /// </summary>
        /// <param name="sFpsDescription">the FPS string representation.</param>
        public override void UpdateFps(String sFpsDescription)
        {
            (Device as LiveCamera).Fps = sFpsDescription;
        }
        /// <summary>
        /// Updates the connecting message if exists (used for initial video display).
        /// </summary>
        /// <param name="sConnectingMessage">the connecting message.</param>
        public override void UpdateConnectingMessage(String sConnectingMessage)
        {
            (Device as LiveCamera).ConnectingMessage = sConnectingMessage;
        }
        /// <summary>
        /// Updates the connectivity status. Red dot or green dot at the top-left.
        /// </summary>
        /// <param name="bIsConnected">true if connection established. </param>
        public override void UpdateIsConnected(bool bIsConnected)
        {
            (Device as LiveCamera).IsConnected = bIsConnected;
        }
        /// <summary>
        /// Sets the image size.
        /// </summary>
        /// <param name="size">the image size.</param>
        public override void SetImageSize(Size size)
        {
            // Activate and Reset pass an empty Size, so both dimensions become 0 to clear the
            // picture size.
            LiveCamera liveCamera = ( Device as LiveCamera );
            liveCamera.PictureWidth = size.Width;
            liveCamera.PictureHeight = size.Height; 
        }
        /// <summary>
        /// Returns the device name related to this video stream.
        /// </summary>
        /// <returns>the device name.</returns>
        public override string GetDeviceName()
        {
            // The name is read through the LiveDevice view of Device.
            return (Device as LiveDevice).Name; 
        }
        /// <summary>
        /// Returns the context id's of this video stream.
        /// </summary>
        /// <returns>the context id's enumeration.</returns>
        public override IEnumerable<ulong> GetContextIds()
        {
            // A live stream has one context id, returned as a one-element array.
            return new ulong[] { (Device as LiveDevice).ContextId};
        }
        /// <summary>
        /// Sets the time of the latest frame.
        /// </summary>
        /// <param name="frameTime">the frame time.</param>
        public override void SetNewFrameTime(DateTime frameTime)
        {
            (Device as LiveCamera).LastFrameTime = frameTime;
        }
        /// <summary>
        /// Called when video event of EOF occurred.
        /// </summary>
        /// <param name="nContextId">the context id originated the event.</param>
        public override void OnVideoEventEndOfFile(ulong nContextId)
        {
        }
        /// <summary>
        /// Called when video event of EOS occurred.
        /// </summary>
        /// <param name="nContextId">the context id originated the event.</param>
        public override void OnVideoEventEndOfStream(ulong nContextId)
        {
            LiveDevice liveDevice = Device as LiveDevice; 
            // The device and view model are read before the lock is taken.
            MasterViewModel vm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            lock (this)
            {
                // The event is acted on only while Activated, and reports during start-up or
                // shutdown are ignored.
                if (CurrentState == State.Activated)
                {
                    // Video is down !
                    _bIsVideoDown = true;
                    if ( vm != null && liveDevice != null)
                    {
                        // The message is built from the device name and site name.
                        vm.AddError( LocalizationManager.Instance.LoadString( "LiveCameraDown", liveDevice.Name, liveDevice.SiteName ) );
                    }
                    // Deactivation is posted to the UI thread instead of being called here.
                    // OnSwitchToDeactivate runs it later and reports a failed deactivation when
                    // Deactivate returns false.
                    Execute.Instance.PostToUiThread( OnSwitchToDeactivate, null );
                }
            }
        }
        /// <summary>
        /// Called when video event of no more available recordings (playback) occurred.
        /// </summary>
        /// <param name="nContextId">the context id originated the event.</param>
        public override void OnVideoEventNoPlaybackRecord(ulong nContextId)
        {
        }
        /// <summary>
        /// Called when video event of unsupported resolution occurred.
        /// </summary>
        /// <param name="nContextId">the context id originated the event.</param>
        public override void OnVideoEventUnsupportedResolution(ulong nContextId)
        {
            LiveDevice liveDevice = Device as LiveDevice; 
            MasterViewModel vm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            lock (this)
            {
                // As with end of stream, the event is handled only in the Activated state.
                if (CurrentState == State.Activated)
                {
                    // Video is down for unsupported resolution!
                    _bIsVideoFormatSupported = false;
                    if ( vm != null && liveDevice != null)
                    {
                        // Clearing the format flag above keeps OnReplyStopLiveCamera from adding a
                        // second, generic error after this one.
                        vm.AddError( LocalizationManager.Instance.LoadString( "LiveVideoResolutionUnsupported", liveDevice.Name, liveDevice.SiteName ) );
                    }
                    // Takes the same deferred UI-thread deactivation path as the end-of-stream
                    // event.
                    Execute.Instance.PostToUiThread( OnSwitchToDeactivate, null );
                }
            }
        }
        /// <summary>
        /// Called when video event of unsupported format occurred.
        /// </summary>
        /// <param name="nContextId">the context id originated the event.</param>
        public override void OnVideoEventUnsupportedFormat(ulong nContextId)
        {
            LiveDevice liveDevice = Device as LiveDevice; 
            MasterViewModel vm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            lock (this)
            {
                // Handled only while Activated, like the other fault events.
                if (CurrentState == State.Activated)
                {
                    // Video is down for unsupported format!
                    _bIsVideoFormatSupported = false;
                    if ( vm != null && liveDevice != null)
                    {
                        // This error replaces the generic stop-failure message, because the format
                        // flag is now false.
                        vm.AddError( LocalizationManager.Instance.LoadString( "LiveVideoFormatUnsupported", liveDevice.Name, liveDevice.SiteName ) );
                    }
                    // Takes the same deferred UI-thread deactivation path as the other fault
                    // events.
                    Execute.Instance.PostToUiThread( OnSwitchToDeactivate, null );
                }
            }
        }
        /// <summary>
        /// Called when video event of End of playback chunk occurred.
        /// </summary>
        /// <param name="nContextId">the context id originated the event.</param>
        public override void OnVideoEndOfPlaybackChunk(ulong nContextId)
        {
        }
        #endregion

        #region Event handlers.

        /// <summary>
        /// Called when switching to deactivation.
        /// </summary>
        /// <param name="obj">ignored.</param>
        private void OnSwitchToDeactivate( object obj )
        {
            // Deactivate returns true both when it sends the stop and when it defers. Only its
            // false cases, a device that is not a LiveDevice or a failed send, raise the
            // deactivated event with false.
            if (!Deactivate())
            {
                RaiseDeactivatedEvent(false);
            }
        }
        /// <summary>
        /// Called when activation response is retrieved from server.
        /// </summary>
        /// <param name="webResponse">the activation response.</param>
        /// <param name="state">ignored.</param>
        private void OnReplyStartLiveCamera( WebResponse webResponse, object state )
        {
            LiveCamera liveCamera = Device as LiveCamera;

            lock (this)
            {
                // Parses the reply body as StartLiveCameraResponseData.
                StartLiveCameraResponseData startLiveCameraResponse = ResponseHelper.GetResponseFromWebResponse( webResponse, typeof( StartLiveCameraResponseData ) ) as StartLiveCameraResponseData;

                // A missing reply, or one without a header, becomes a synthetic CommandFailed
                // response so the code below can treat every outcome the same way.
                if ( startLiveCameraResponse == null || startLiveCameraResponse.Header == null )
                {
                    startLiveCameraResponse = new StartLiveCameraResponseData() { Header = new Header() { Result = ( int )ResultCodes.Types.CommandFailed } };
                }

                MasterViewModel vm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                if ( vm != null )
                {
                    // Removes the StartingCamera operation added when the start request was sent.
                    vm.RemoveOperation( this );
                }

                if ( vm != null && startLiveCameraResponse.Header.Result != ( int )ResultCodes.Types.OK )
                {
                    // The error text includes the numeric result code, for example CommandFailed
                    // when the reply was missing.
                    vm.AddError( LocalizationManager.Instance.LoadString( "StartCameraFailed", liveCamera.Name, liveCamera.SiteName, startLiveCameraResponse.Header.Result ) );
                }
                // Called while the lock is still held, so a deferred Deactivate re-enters the lock
                // on the same thread.
                HandleActivationReply(startLiveCameraResponse.Header.Result);
            }
        }
        /// <summary>
        /// Handles activation reply.
        /// </summary>
        /// <param name="nResult">the activation result code.</param>
        private void HandleActivationReply(int nResult)
        {
            if (nResult == (int)ResultCodes.Types.OK)
            {
                // The stream registers for video events only after the server confirms the start.
                EventsManager.Instance.Register(this);
                CurrentState = State.Activated;

                // A deferred deactivation runs now that the state is Activated, so Deactivate
                // passes its state check and sends the stop, and the activated event is not
                // raised.
                if (_bDelayDeactivate)
                {
                    LogService.LogInfo("LiveVideoStream::HandleActivationReply: Calling Deactivate");
                    if (!Deactivate())
                    {
                        RaiseDeactivatedEvent(false);
                    }
                }
                else
                {
                    RaiseActivatedEvent(true);
                }
            }
            else
            {
                LogService.LogInfo("LiveVideoStream::HandleActivationReply: Done");
                // A failed start also cancels any deferred deactivation, since there is nothing
                // left to stop.
                _bDelayDeactivate = false;
                CurrentState = State.Deactivated;
                // Clears the displayed values before reporting the failed activation.
                Reset();
                RaiseActivatedEvent(false);
            }
        }
        /// <summary>
        /// Called when deactivation response is retrieved from server.
        /// </summary>
        /// <param name="webResponse">the deactivation response.</param>
        /// <param name="state">ignored.</param>
        private void OnReplyStopLiveCamera( WebResponse webResponse, object state )
        {
            LiveCamera liveCamera = Device as LiveCamera;

            LogService.LogInfo("LiveVideoStream::StopCameraResponse: Got here");
            lock (this)
            {
                LogService.LogInfo("LiveVideoStream::StopCameraResponse: Reset");
                // The displayed values are cleared before the reply is inspected, whatever the
                // outcome.
                Reset();
                Response response = ResponseHelper.GetResponseFromWebResponse( webResponse );

                MasterViewModel vm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                if (vm != null)
                {
                    LogService.LogInfo("LiveVideoStream::StopCameraResponse: decrementing - " + liveCamera.Name);
                    vm.RemoveOperation(this);
                    // A stop failure is reported only if no fault event already explained the
                    // shutdown. After a "LiveCameraDown" error, a failed stop adds nothing
                    // further.
                    if (_bIsVideoFormatSupported == true && _bIsVideoDown == false && !ResponseHelper.IsResponseOk(response))
                    {
                        // Falls back to CommandFailed when the reply or its header is missing.
                        int nResult = (response != null && response.Header != null) ? response.Header.Result : (int)ResultCodes.Types.CommandFailed;
                        vm.AddError(LocalizationManager.Instance.LoadString("StopCameraFailed", liveCamera.Name, liveCamera.SiteName, nResult));
                    }
                }
                // The stream becomes Deactivated whether or not the server confirmed the stop.
                CurrentState = State.Deactivated;

                // A deferred activation runs now that the state is Deactivated, so Activate passes
                // its check and starts a new masking request. If Activate returns false, a failed
                // activation event is raised.
                if (_bDelayActivate)
                {
                    LogService.LogInfo("LiveVideoStream::StopCameraResponse: Calling Activte");
                    if (!Activate())
                    {
                        RaiseActivatedEvent(false);
                    }
                }
            }
        }

        /// <summary>
        /// Continues an activation once the masking settings arrive. The handler runs for each
        /// completion the service raises while it is subscribed, which is why the device is checked
        /// first.
        /// </summary>
        private void OnRequestGetMaskingSettingsCompleted(object sender, RequestCameraMaskingAsyncEventArgs e)
        {
            lock (this)
            {

                // Completions for other devices are ignored, and the subscription stays in place
                // for this stream's own reply.
                if (e.Device == Device)
                {
                    // Removing a newly built delegate works because delegates compare equal by
                    // target and method.
                    SettingsService.RequestMaskingCompleted -= new EventHandler<RequestCameraMaskingAsyncEventArgs>(OnRequestGetMaskingSettingsCompleted);
                    LiveCamera liveCamera = e.Device as LiveCamera;
                    // Masking is applied only for a successful, non-null result. Otherwise the
                    // start goes ahead with the camera's existing masking.
                    if (e.Exception == null && e.Masking != null)
                    {
                        liveCamera.Masking = e.Masking;
                    }

                    LiveVideoActivateParams lvparams = ActivateParams as LiveVideoActivateParams;

                    // The start URL names both the camera Uri and the context id, whereas the stop
                    // and change URLs use only the context id.
                    String url = String.Format("{0}camera/{1}/stream/{2}", SourceHost.BasicUrl, liveCamera.Uri, liveCamera.ContextId);
                    // For example, Quality 2, Mode 1, FPS 15 and Force true give
                    // "quality=2&mode=1&fps=15&force=True", because bool formats as True or False.
                    String bodyMessage = String.Format("quality={0}&mode={1}&fps={2}&force={3}", lvparams.Quality, lvparams.Mode, lvparams.FPS, lvparams.Force);

                    try
                    {
                        // Sent as a POST body, and OnReplyStartLiveCamera handles the reply.
                        HttpUtil.RequestGetWebResponse(url, HttpUtil.POST, bodyMessage,
                            null, OnReplyStartLiveCamera, null);
                        // The state becomes Activating only if the send did not throw.
                        CurrentState = State.Activating;

                        MasterViewModel vm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                        if (vm != null)
                        {
                            vm.AddOperation(this, LocalizationManager.Instance.LoadString("StartingCamera", liveCamera.Name, liveCamera.SiteName));
                        }
                    }
                    catch
                    {
                        LogService.LogError("LiveVideoStream::Activate: Request failed");
                        // A failed send returns the stream to Deactivated, and no activated event
                        // is raised on this path.
                        CurrentState = State.Deactivated;
                    }
                }
            }
        }

        /// <summary>
        /// Reply to ChangeParams. Its content is not examined.
        /// </summary>
        private void OnReplyChangeCameraParams(WebResponse webResponse, object state)
        {
            lock (this)
            {
                MasterViewModel vm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                if (vm != null)
                {
                    // Removes the empty-text operation that ChangeParams added.
                    vm.RemoveOperation(this);
                }
            }
        }
        #endregion
        #region Utility

        /// <summary>
        /// Resets stream data.
        /// </summary>
        private void Reset()
        {
            // Restores the six display values Activate clears. It runs after every stop reply and
            // after a failed start.
            SetVideoFormat(VideoFormat.Unknown);
            UpdateFps(String.Empty);
            UpdateIsConnected(true);
            UpdateConnectingMessage(String.Empty);
            SetImageSource(null);
            SetImageSize(new Size());
        }
        #endregion
    }
}
