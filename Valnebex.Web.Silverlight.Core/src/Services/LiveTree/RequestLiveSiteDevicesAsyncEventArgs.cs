/*
 * Event data pairing a LiveDeviceCollection with the ulong id of the site it belongs to; both are
 * fixed at construction. The parameterless constructor gives an empty collection. The one-argument
 * constructor sets SiteId to 0, so handlers see 0 whenever no site was given.
 */
using System;
using Valnebex.Web.Silverlight.Core.DomainModel.Groups;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;

namespace Valnebex.Web.Silverlight.Core.Services.LiveTree
{
    public class RequestLiveSiteDevicesAsyncEventArgs : EventArgs
    {
        public RequestLiveSiteDevicesAsyncEventArgs()
            : this(new LiveDeviceCollection())
        {
        }

        public RequestLiveSiteDevicesAsyncEventArgs(LiveDeviceCollection devices)
        {
            Devices = devices;
            SiteId = 0;
        }

        /// <summary>
        /// Neither constructor checks devices for null.
        /// </summary>
        public RequestLiveSiteDevicesAsyncEventArgs(LiveDeviceCollection devices, ulong siteId)
        {
            Devices = devices;
            SiteId = siteId;
        }

        public LiveDeviceCollection Devices
        {
            get;
            private set;
        }

        public ulong SiteId
        {
            get;
            private set;
        }
    }
}
