/*
 * Drives a live microphone stream on a server over HTTP. Activate posts a start request and sets
 * the state to Activating. OnReplyStartMicrophone then moves the stream to Activated or
 * Deactivated and raises the matching event. Deactivate sends a DELETE request and sets
 * Deactivating, and OnReplyStopMicrophone moves the stream to Deactivated. A call made in the
 * wrong state is recorded in a flag and replayed when the pending reply arrives. End-of-stream and
 * unsupported-format events post a deactivation to the UI thread, and every state change happens
 * under a lock on the instance.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows;
using System.Windows.Browser;

using Valnebex.Web.Silverlight.Core.Services.ServiceModel;

namespace Valnebex.Web.Silverlight.Core.Streams.Audio
{
    /// <summary>
    /// The live audio stream.
    /// </summary>
    public class LiveAudioStream : Stream
    {
        #region Private Members

        /// <summary>
        /// Is an activation delayed
        /// </summary>
        bool _bDelayActivate;

        /// <summary>
        /// Is deactivation delayed
        /// </summary>
        bool _bDelayDeactivate;

        /// <summary>
        /// Is the audio down
        /// </summary>
        bool _bIsAudioDown;

        #endregion Private Members

        #region c'tors

        /// <summary>
        /// The constructors to be called by the rest of the project.
        /// </summary>
        public LiveAudioStream()
            : base(Stream.StreamType.LiveAudio)
        {

        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Activate the stream.
        /// </summary>
        /// <returns>Success or failure</returns>
        public override bool Activate()
        {
            // The reply callbacks and event handlers lock the same object, so state checks and
            // changes never interleave. Monitor locks are reentrant, which lets
            // OnReplyStopMicrophone call Activate while it already holds this lock.
            lock (this)
            {
                // In Activating, Activated or Deactivating, nothing is sent and true is returned.
                // The flag is read only in OnReplyStopMicrophone, after it sets Deactivated, so a
                // deferred activation runs only once a stop reply comes in.
                if (CurrentState != Stream.State.Deactivated)
                {
                    _bDelayActivate = true;
                    Valnebex.Web.Silverlight.Core.Services.Logs.LogService.LogWarning("LiveAudioStream::Activate: Current state is not Deactivated.wait...");
                    return true;
                }
                // Clearing the flag stops a later stop reply from starting the stream a second
                // time. Clearing _bIsAudioDown means a failed stop of this new session is reported
                // again.
                _bDelayActivate = false;
                _bIsAudioDown = false;

                // A device that is not a LiveDevice makes the call fail with the state still
                // Deactivated and no request sent.
                Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice oDevice = Device as Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice;
                if (null == oDevice)
                    return false;

                // For example, if BasicUrl ends with a slash, with Uri "m1" and ContextId 7 the
                // appended path is "mic/m1/stream/7".
                string sUrl = string.Format("{0}mic/{1}/stream/{2}",
                    Valnebex.Web.Silverlight.Core.Services.SourceHost.BasicUrl, 
                    oDevice.Uri, 
                    oDevice.ContextId);

                try
                {
                    // The reply is handled by OnReplyStartMicrophone, which takes this same lock.
                    // So when the reply runs on another thread, it cannot observe the state before
                    // Activating is set below.
                    Valnebex.Web.Silverlight.Core.Utilities.HTTP.HttpUtil.RequestGetWebResponse(sUrl,
                        Valnebex.Web.Silverlight.Core.Utilities.HTTP.HttpUtil.POST,
                        null, null,
                        new Valnebex.Web.Silverlight.Core.Utilities.HTTP.HttpUtil.HttpCallback(OnReplyStartMicrophone),
                        null);

                    // While Activating, further Activate and Deactivate calls are deferred through
                    // the flags.
                    CurrentState = Stream.State.Activating;

                    // Add the operation for operation status
                    Valnebex.Web.Silverlight.Core.AppModel.MasterViewModel oMasterViewModel = Valnebex.Web.Silverlight.Core.Data.ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                    if (null != oMasterViewModel)
                    {
                        // The operation is keyed by this instance, and the reply handlers remove
                        // it with RemoveOperation(this).
                        oMasterViewModel.AddOperation(this,
                            Valnebex.Web.Silverlight.Core.Localization.LocalizationManager.Instance.LoadString(
                            "StartingMicrophone", oDevice.Name, oDevice.SiteName));
                    }
                }
                catch
                {
                    // Any exception thrown while issuing the request lands here. No Activated
                    // event is raised; callers such as OnReplyStopMicrophone raise it themselves
                    // when this returns false.
                    Valnebex.Web.Silverlight.Core.Services.Logs.LogService.LogError("LiveAudioStream::Activate: Request failed");
                    CurrentState = Stream.State.Deactivated;
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Deactivate the stream
        /// </summary>
        /// <returns>Success or failure</returns>
        public override bool Deactivate()
        {
            lock (this)
            {
                // The stop request is sent only from Activated; any other state returns true and
                // only sets the flag. OnReplyStartMicrophone reads the flag after a successful
                // start and clears it after a failed one.
                if (CurrentState != Stream.State.Activated)
                {
                    _bDelayDeactivate = true;
                    Valnebex.Web.Silverlight.Core.Services.Logs.LogService.LogWarning("LiveAudioStream::Deactivate: Current state is not Activated.wait...");
                    return true;
                }
                // Clearing the flag keeps a later start reply from stopping the stream again.
                _bDelayDeactivate = false;

                // Returning false here leaves the state unchanged. OnSwitchToDeactivate and
                // OnReplyStartMicrophone then raise a Deactivated event with false.
                Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice oLiveMic = Device as Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice;
                if (null == oLiveMic)
                    return false;

                // This undoes the Register done in OnReplyStartMicrophone, and it runs before the
                // request, so it also happens when the request throws.
                Valnebex.Web.Silverlight.Core.Events.EventsManager.Instance.Unregister(this);

                try
                {
                    // Unlike the start URL, this one has no device Uri: a ContextId of 7 gives the
                    // path "stream/7".
                    string sUrl = string.Format("{0}stream/{1}",
                        Valnebex.Web.Silverlight.Core.Services.SourceHost.BasicUrl,
                        oLiveMic.ContextId);

                    Valnebex.Web.Silverlight.Core.Utilities.HTTP.HttpUtil.RequestGetWebResponse(sUrl,
                        Valnebex.Web.Silverlight.Core.Utilities.HTTP.HttpUtil.DELETE, null,
                        new Valnebex.Web.Silverlight.Core.Utilities.HTTP.HttpUtil.HttpCallback(OnReplyStopMicrophone),
                        null);

                    // While Deactivating, further Activate and Deactivate calls are deferred.
                    CurrentState = Stream.State.Deactivating;

                    // Add the operation for operation status
                    Valnebex.Web.Silverlight.Core.AppModel.MasterViewModel oMasterViewModel = Valnebex.Web.Silverlight.Core.Data.ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                    if (null != oMasterViewModel)
                    {
                        oMasterViewModel.AddOperation(this,
                            Valnebex.Web.Silverlight.Core.Localization.LocalizationManager.Instance.LoadString(
                            "StoppingMicrophone", oLiveMic.Name, oLiveMic.SiteName));
                    }
                }
                catch
                {
                    // The state drops straight to Deactivated without a stop reply, so no
                    // Deactivated event is raised here; the caller raises one on false.
                    Valnebex.Web.Silverlight.Core.Services.Logs.LogService.LogError("LiveAudioStream::Deactivate: Request failed");
                    CurrentState = Stream.State.Deactivated;
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Change params of the camera.
        /// </summary>
        /// <param name="videoParams">Video parameters</param>
        /// <returns>Success or failure</returns>
        public override bool ChangeParams(Valnebex.Web.Silverlight.Core.Streams.Video.VideoActivateParams videoParams)
        {
            // Audio stream is of constant params.
            return false;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="source">none</param>
        public override void SetImageSource(System.Windows.Media.ImageSource source)
        {
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="format">none</param>
        public override void SetVideoFormat(Valnebex.Web.Silverlight.Core.DomainModel.VideoFormat format)
        {
        }


        /// <summary>
        /// No FPS to update
        /// </summary>
        /// <param name="sFpsDescription"></param>
        public override void UpdateFps(string sFpsDescription)
        {}

        /// <summary>
        /// There is no information about connecting for audio
        /// </summary>
        /// <param name="sConnectingMessage"></param>
        public override void UpdateConnectingMessage(string sConnectingMessage)
        {}

        /// <summary>
        /// There is no information about video state
        /// </summary>
        /// <param name="bIsConnected"></param>
        public override void UpdateIsConnected(bool bIsConnected)
        {}

        /// <summary>
        /// There is no information about video size
        /// </summary>
        /// <param name="size"></param>
        public override void SetImageSize(System.Windows.Size size)
        {}

        /// <summary>
        /// Get the name of the device
        /// </summary>
        public override string GetDeviceName()
        {
            // This is a direct cast, unlike the "as" tests elsewhere, so it throws if Device is
            // not a LiveMicrophone.
            return ((Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveMicrophone)Device).Name;
        }

        /// <summary>
        /// Set the new frame time
        /// </summary>
        /// <param name="frameTime"></param>
        public override void SetNewFrameTime(System.DateTime frameTime)
        {
            ((Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveMicrophone)Device).LastFrameTime = frameTime;
        }

        #endregion

        #region Events Handling

        /// <summary>
        /// These handlers receive events after EventsManager.Register in OnReplyStartMicrophone.
        /// Those not relevant to audio are left empty.
        /// </summary>
        public override void OnVideoEventEndOfFile(ulong nContextId)
        {
            // Do nothing
        }

        public override void OnVideoEventEndOfStream(ulong nContextId)
        {
            // The device and view model are read before taking the lock; only the state check and
            // its reaction are locked.
            Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice oDevice = Device as Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice;
            Valnebex.Web.Silverlight.Core.AppModel.MasterViewModel oMasterViewModel = Valnebex.Web.Silverlight.Core.Data.ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            lock (this)
            {
                // Events that arrive while Activating, Deactivating or Deactivated are ignored.
                if (CurrentState == Stream.State.Activated)
                {
                    // The flag suppresses the StopMicrophoneFailed error in OnReplyStopMicrophone
                    // for the stop that follows; Activate resets it. The deactivation itself is
                    // posted to the UI thread through OnSwitchToDeactivate.
                    _bIsAudioDown = true;
                    if ((null != oMasterViewModel) && (null != oDevice))
                    {
                        oMasterViewModel.AddError(
                            Valnebex.Web.Silverlight.Core.Localization.LocalizationManager.Instance.LoadString(
                            "LiveMicrophoneDown", oDevice.Name, oDevice.SiteName));
                    }

                    // We need to change the frame source from the UI thread, so switch to it.
                    System.Windows.Threading.Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(OnSwitchToDeactivate), null);
                }
            }
        }

        public override void OnVideoEventNoPlaybackRecord(ulong nContextId)
        {
            // Do nothing
        }

        public override void OnVideoEventUnsupportedResolution(ulong nContextId)
        {
            // Do nothing
        }

        /// <summary>
        /// Unlike end-of-stream, this does not set _bIsAudioDown, so a failed stop after this event
        /// is still reported as an error.
        /// </summary>
        public override void OnVideoEventUnsupportedFormat(ulong nContextId)
        {
            Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice oDevice = Device as Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice;
            Valnebex.Web.Silverlight.Core.AppModel.MasterViewModel oMasterViewModel = Valnebex.Web.Silverlight.Core.Data.ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            lock (this)
            {
                if (CurrentState == Stream.State.Activated)
                {
                    if ((null != oMasterViewModel) && (null != oDevice))
                    {
                        oMasterViewModel.AddError(
                            Valnebex.Web.Silverlight.Core.Localization.LocalizationManager.Instance.LoadString(
                            "LiveAudioFormatUnsupported", oDevice.Name, oDevice.SiteName));
                    }

                    // We need to change the frame source from the UI thread, so switch to it.
                    System.Windows.Threading.Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(OnSwitchToDeactivate), null);
                }
            }
        }

        public override void OnVideoEndOfPlaybackChunk(ulong nContextId)
        {
            // Do nothing
        }

        /// <summary>
        /// The stream answers to exactly one context id, the microphone's own.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<ulong> GetContextIds()
        {
            return new ulong[] { ((Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveMicrophone)Device).ContextId };
        }

        /// <summary>
        /// This runs on the UI thread. When Deactivate returns false, nothing else would report the
        /// outcome, so a failed Deactivated event is raised here. When it returns true, the stop
        /// reply raises the event later.
        /// </summary>
        private void OnSwitchToDeactivate(object obj)
        {
            if (!Deactivate())
            {
                RaiseDeactivatedEvent(false);
            }
        }

        /// <summary>
        /// On response from start loca audio
        /// </summary>
        /// <param name="webResponse">web response</param>
        /// <param name="state">does nothing</param>
        private void OnReplyStartMicrophone(WebResponse webResponse, object state)
        {
            // The "as" result is not checked here; the failure branch below dereferences it for
            // the error text.
            Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice oDevice = Device as Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice;

            Valnebex.Web.Silverlight.Core.Services.Logs.LogService.LogInfo("LiveAudioStream::StartMicrophoneResponse: Got here");

            // This lock serializes the reply with Activate, Deactivate and the event handlers.
            lock (this)
            {
                Valnebex.Web.Silverlight.Core.Services.Logs.LogService.LogInfo("LiveAudioStream::StopCameraResponse: Reset");
                // The reply is parsed before the view model check. When there is no current view
                // model, the state is still updated and the event is still raised.
                Valnebex.Web.Silverlight.Core.Services.ServiceModel.Response oResponse = Valnebex.Web.Silverlight.Core.Services.ResponseHelper.GetResponseFromWebResponse(webResponse);

                // Get the master view model, we want to remove the operation anyway
                Valnebex.Web.Silverlight.Core.AppModel.MasterViewModel oMasterViewModel = Valnebex.Web.Silverlight.Core.Data.ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                // The operation added in Activate is removed on success and on failure alike.
                if (null != oMasterViewModel)
                {
                    oMasterViewModel.RemoveOperation(this);
                }
                if (!Valnebex.Web.Silverlight.Core.Services.ResponseHelper.IsResponseOk(oResponse))
                {
                    if (null != oMasterViewModel)
                    {
                        oMasterViewModel.AddError(
                            Valnebex.Web.Silverlight.Core.Localization.LocalizationManager.Instance.LoadString(
                            "StartMicrophoneFailed", oDevice.Name, oDevice.SiteName, oResponse.Header.Result));
                    }

                    // The stream never started, so a pending deactivation has nothing to stop and
                    // is dropped. Only the failed Activated event is raised.
                    _bDelayDeactivate = false;
                    CurrentState = Stream.State.Deactivated;
                    RaiseActivatedEvent(false);
                }
                else
                {
                    // Register to video events
                    Valnebex.Web.Silverlight.Core.Events.EventsManager.Instance.Register(this);

                    // The state must be Activated before the deferred Deactivate below, because
                    // Deactivate sends the stop request only from that state.
                    CurrentState = Stream.State.Activated;


                    // A deactivation requested during Activating is replayed here, and no
                    // Activated event is raised for this start. The Deactivate call re-enters the
                    // lock on the same thread.
                    if (_bDelayDeactivate)
                    {
                        Valnebex.Web.Silverlight.Core.Services.Logs.LogService.LogInfo("LiveVideoStream::HandleActivationReply: Calling Deactivate");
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
            }
        }


        /// <summary>
        /// On response from stop loca audio
        /// </summary>
        /// <param name="webResponse">web response</param>
        /// <param name="state">does nothing</param>
        private void OnReplyStopMicrophone(WebResponse webResponse, object state)
        {
            // As in the start reply, the device is looked up before locking, and its result is not
            // checked before use in the error text.
            Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice oDevice = Device as Valnebex.Web.Silverlight.Core.DomainModel.LiveTree.LiveDevice;

            Valnebex.Web.Silverlight.Core.Services.Logs.LogService.LogInfo("LiveAudioStream::StopMicrophoneResponse: Got here");

            // The lock keeps the state change and the replayed Activate atomic with respect to the
            // other handlers.
            lock (this)
            {
                Valnebex.Web.Silverlight.Core.Services.ServiceModel.Response oResponse = Valnebex.Web.Silverlight.Core.Services.ResponseHelper.GetResponseFromWebResponse(webResponse);

                // Get the master view model, we want to remove the operation anyway
                Valnebex.Web.Silverlight.Core.AppModel.MasterViewModel oMasterViewModel = Valnebex.Web.Silverlight.Core.Data.ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                // The error is added only when a view model exists, but the state change below
                // happens in every case.
                if (null != oMasterViewModel)
                {
                    oMasterViewModel.RemoveOperation(this);

                    // When we got mic down there is no order to stop the mic 
                    if ((!_bIsAudioDown) && (!Valnebex.Web.Silverlight.Core.Services.ResponseHelper.IsResponseOk(oResponse)))
                    {
                        oMasterViewModel.AddError(
                            Valnebex.Web.Silverlight.Core.Localization.LocalizationManager.Instance.LoadString(
                            "StopMicrophoneFailed", oDevice.Name, oDevice.SiteName, oResponse.Header.Result));


                    }
                }
                
                // The state becomes Deactivated even when the server reports a failure. This must
                // happen before the deferred Activate, which returns early in any other state.
                CurrentState = Stream.State.Deactivated;

                // An activation requested during Activating, Activated or Deactivating is replayed
                // here. No Deactivated event is raised on this path; the later start reply raises
                // the Activated one.
                if (_bDelayActivate)
                {
                    Valnebex.Web.Silverlight.Core.Services.Logs.LogService.LogInfo("LiveAudioStream::StopMicrophoneResponse: Calling Activte");
                    // A false result means the request failed or the device is not a LiveDevice,
                    // so the failed Activated event is raised here instead of by a start reply.
                    if (!Activate())
                    {
                        RaiseActivatedEvent(false);
                    }
                }
                else
                {
                    // With no pending activation, the cycle ends with a successful Deactivated
                    // event, even if the server reported a stop failure.
                    RaiseDeactivatedEvent(true);
                }
   
            }
        }
        #endregion
    }
}
