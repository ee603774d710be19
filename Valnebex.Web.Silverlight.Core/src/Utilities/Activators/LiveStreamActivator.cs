/*
 * Opens a live camera in the video matrix named "_videoMatrix". Activate either builds the device
 * straight from the Device string, when ShouldSkipLiveTree is set, or resolves it through
 * StreamActivator's cached or fetched live tree. Both paths end in StartDevice, which reports
 * success at once. The optional PTZ preset move waits for StreamsManager's
 * StreamActivatedFromActivator event, which StreamActivated handles once.
 */
using System.Windows;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.Controls;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.PTZ;
using Valnebex.Web.Silverlight.Core.Services.PtzCameraManagement;
using Valnebex.Web.Silverlight.Core.Streams;

namespace Valnebex.Web.Silverlight.Core.Utilities.Activators
{
    public class LiveStreamActivator : StreamActivator
    {
        public bool MoveToPreset { get; set; }
        private bool _shouldSkipLiveTree = false;
        public bool ShouldSkipLiveTree
        {
            get
            {
                return _shouldSkipLiveTree;
            }
            set
            {
                _shouldSkipLiveTree = value;
            }
        }

        public uint PresetNumber { get; set; }
        public LiveDevice ActivatedLiveDevice { get; set; }
        public override void Activate()
        {
            LiveDevice device;
            if (ShouldSkipLiveTree)
            {
                if(string.IsNullOrEmpty(this.Device))
                {
                    RaiseActivated(false); return;
                }
                // A "$Ptz$" device gets the "$Camera$" form for its Uri but stays a LivePtzCamera,
                // so StreamActivated can still move it to a preset. A string with neither marker
                // fails.
                if(this.Device.Contains("$Ptz$"))
                {
                    this.Device =this.Device.Replace("$Ptz$","$Camera$");
                    device = new LivePtzCamera() { Uri = this.Device };
                }else
                    if(this.Device.Contains("$Camera$"))
                    {
                        device = new LiveSimpleCamera() { Uri = this.Device };
                    }
                else
                    {
                        RaiseActivated(false);
                        return;
                    }

                StartDevice(device);
                return;
            }

            device = FindLiveDevice();
            if (device==null)
            {
                RequestFindLiveDevice();
            }
            else
            {
                StartDevice(device);
            }
           
        }

        protected override void OnReplyFindLiveDevice(LiveDevice liveDevice)
        {
            if (liveDevice != null)
            {
                StartDevice(liveDevice);
            }
            else
            {
                RaiseActivated(false);
            }
        }

        private void StartDevice(LiveDevice liveDevice)
        {
            var videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            // An item the matrix already shows counts as success and is not added twice, and no
            // preset move is requested for it.
            if (videoMatrix.IsItemActive(liveDevice))
            {
                RaiseActivated(true);
                return;
            }

            this.ActivatedLiveDevice = liveDevice;
            // Subscribed before AddItem so the activation raised for this item is not missed.
            StreamsManager.Instance.StreamActivatedFromActivator += StreamActivated;
            // A negative Rect picks the AddItem overload without a position; otherwise Rect is
            // passed as the target.
            if (Rect < 0)
            {
                videoMatrix.AddItem(liveDevice);
            }
            else
            {
                videoMatrix.AddItem(liveDevice, Rect);
            }
            RaiseActivated(true);
        }

        private void StreamActivated(object device, bool bSuccess)
        {
            // The stored device replaces whatever the event sent, so the preset goes to this
            // activator's device. The handler detaches itself, so it runs once.
            if (this.ActivatedLiveDevice != null)
                device = ActivatedLiveDevice;
            var ptzCamera = device as LivePtzCamera;
            StreamsManager.Instance.StreamActivatedFromActivator -= StreamActivated;
            if (MoveToPreset && ptzCamera != null)
                PtzCameraManagementService.Instance.RequestPerformPtzAction(ptzCamera.ContextId, PtzCommandEnum.MoveToPreset, PresetNumber, 0);
        }
    }
}
