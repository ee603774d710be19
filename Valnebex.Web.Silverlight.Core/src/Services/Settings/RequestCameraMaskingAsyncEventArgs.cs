/*
 * Event data for a camera-masking request, carrying the device (typed as object) and the
 * CameraMasking given to the constructor; neither can be changed afterwards. Exception stays
 * publicly settable and is null until assigned.
 */
using System;
using Valnebex.Web.Silverlight.Core.DomainModel;

namespace Valnebex.Web.Silverlight.Core.Services.Settings
{
    public class RequestCameraMaskingAsyncEventArgs : EventArgs
    {
        public RequestCameraMaskingAsyncEventArgs(object device, CameraMasking masking)
        {
            Device = device;
            Masking = masking;
        }

        public Exception Exception
        {
            get;
            set;
        }

        public CameraMasking Masking
        {
            get;
            private set;
        }

        public object Device
        {
            get;
            private set;
        }
    }



}
