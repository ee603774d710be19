/*
 * Finds a live device from a site and a device name, each matched by display name or by URI, and
 * reports the result once through a callback. The lookup first searches the site list held in this
 * object's LiveRoot. A missing site triggers a request for all sites, and a missing device
 * triggers a request for that site's devices. Each reply refills the local lists before the search
 * is repeated. Handlers are attached to the static LiveTreeService events just before each request
 * and detached when the reply or failure arrives, so a full lookup runs sites, then devices, then
 * the callback.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.LiveTree;


namespace Valnebex.Web.Silverlight.Core.Utilities.Search
{
    public class LiveSearch
    {
        public delegate void LiveSearchCompletedEventHandler(LiveDevice liveDevice);
        /// <summary>
        /// The handler is kept for the whole asynchronous chain and is invoked without a null
        /// check, so replyHandler must not be null. Calling again before a reply arrives replaces
        /// it.
        /// </summary>
        private LiveSearchCompletedEventHandler _handler;

        public string Site { get; set; }
        public string Device { get; set; }

        private LiveRoot _liveRoot;

        public LiveSearch()
        {
            // Each instance has its own LiveRoot, so site and device lists filled by earlier
            // replies stay on this object only.
            _liveRoot = new LiveRoot();
        }

        /// <summary>
        /// The handler is called asynchronously after a service reply, or synchronously when
        /// the device is already cached.
        /// </summary>
        public void RequestFindLiveDevice(LiveSearchCompletedEventHandler replyHandler)
        {
            _handler = replyHandler;

            //1. find the site from cached list
            LiveSite liveSite = FindLiveSite();

            if (liveSite != null)
            {
                //Site exists, find out if the device already exists
                LiveDevice liveDevice = FindDevice(liveSite);
                if (liveDevice == null)
                {
                    //2. get all devices for that site
                    GetSiteDevices(liveSite);
                }
                else
                {
                    // Found in the local lists: the handler runs synchronously, before
                    // RequestFindLiveDevice returns.
                    _handler(liveDevice);
                }
            }
            else
            {
                // Site and device not found.
                // 3. get list of all sites
                GetListOfSites();
            }
        }

        private LiveSite FindLiveSite()
        {
            foreach (LiveSite liveSite in _liveRoot.LiveTreeSites)
            {
                // A site matches on either its name or its URI; the first match in list order
                // wins.
                if (liveSite.Name.Equals(Site) || liveSite.Uri.Equals(Site))
                {
                    return liveSite;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on the local Id assigned in HandleGetListOfSites, which is how a devices reply
        /// is tied back to its site.
        /// </summary>
        private LiveSite FindLiveSite(ulong nSiteId)
        {
            foreach (LiveSite liveSite in _liveRoot.LiveTreeSites)
            {
                if (liveSite.Id == nSiteId)
                {
                    return liveSite;
                }
            }

            return null;
        }

        private LiveDevice FindDevice(LiveSite liveSite)
        {
            foreach (LiveDevice liveDevice in liveSite.Devices)
            {
                if (liveDevice.Name.Equals(Device) || liveDevice.Uri.Equals(Device))
                {
                    return liveDevice;
                }
            }

            return null;
        }

        private void GetListOfSites()
        {
            // Also subscribes to the shared static RequestFailed event, so any failure the service
            // raises while this handler is attached ends the search with null.
            LiveTreeService.RequestSitesCompleted += new EventHandler<RequestLiveSitesAsyncEventArgs>(LiveTreeService_RequestSitesCompleted);
            LiveTreeService.RequestFailed += new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestSitesFailed);
            LiveTreeService.RequestSitesAsynchronous(""); // VMS doesn't like the get arg, and calls with no %2F off an Apache redirect from login
        }

        private void LiveTreeService_RequestSitesFailed(object sender, RequestFailedEventArgs e)
        {
            HandleGetListOfSites(false, null);
        }

        private void LiveTreeService_RequestSitesCompleted(object sender, RequestLiveSitesAsyncEventArgs e)
        {
            HandleGetListOfSites(true, e.Sites);
        }

        private void HandleGetListOfSites(bool bSuccess, LiveSiteCollection sites)
        {
            // Removing with a new delegate works because delegates with the same target and method
            // compare equal. Detaching first stops later service events from re-entering this
            // search.
            LiveTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestSitesFailed);
            LiveTreeService.RequestSitesCompleted -= new EventHandler<RequestLiveSitesAsyncEventArgs>(LiveTreeService_RequestSitesCompleted);

            if (bSuccess == false)
            {
                _handler(null);
                return;
            }

            // Sites are renumbered 1, 2, 3 and so on in arrival order, replacing any Id the reply
            // carried. For example, a three-site reply gets Ids 1 to 3.
            _liveRoot.LiveTreeSites.Clear();

            foreach (LiveSite site in sites)
            {
                site.Id = (UInt64)_liveRoot.LiveTreeSites.Count + 1;
                _liveRoot.LiveTreeSites.Add(site);
            }

            // The site search runs again on the new list. If the site is still not found, the
            // search ends with null and no devices are fetched.
            LiveSite liveSite = FindLiveSite();
            if (liveSite == null)
            {
                _handler(null);
                return;
            }

            GetSiteDevices(liveSite);
        }

        private void GetSiteDevices(LiveSite liveSite)
        {
            LiveTreeService.RequestDevicesCompleted += new EventHandler<RequestLiveSiteDevicesAsyncEventArgs>(LiveTreeService_RequestDevicesCompleted);
            LiveTreeService.RequestFailed += new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestDevicesFailed);
            // The local Id goes out with the request and comes back as e.SiteId.
            LiveTreeService.RequestSiteDevicesAsynchronous(liveSite.Uri, liveSite.Id);
        }

        private void LiveTreeService_RequestDevicesFailed(object sender, RequestFailedEventArgs e)
        {
            HandleOpenedSite(false, 0, null);
        }

        private void LiveTreeService_RequestDevicesCompleted(object sender, RequestLiveSiteDevicesAsyncEventArgs e)
        {
            HandleOpenedSite(true, e.SiteId, e.Devices);
        }

        private void HandleOpenedSite(bool bSuccess, UInt64 nSiteId, LiveDeviceCollection devices)
        {
            // On failure the Id passed is 0, which matches no site because Ids start at 1. The
            // failure branch returns before the lookup result is used anyway.
            LiveTreeService.RequestDevicesCompleted -= new EventHandler<RequestLiveSiteDevicesAsyncEventArgs>(LiveTreeService_RequestDevicesCompleted);
            LiveTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestDevicesFailed);

            LiveSite liveSite = FindLiveSite(nSiteId);
            if (bSuccess)
            {
                if (liveSite != null)
                {
                    // The site's device list is replaced entirely, and each device gets the site's
                    // name before the device search is repeated.
                    liveSite.Devices.Clear();
                    for (int i = 0; i < devices.Count; i++)
                    {
                        LiveDevice device = devices[i];
                        device.SiteName = liveSite.Name;
                        liveSite.Devices.Add(device);
                    }
                }
            }
            else
            {
                _handler(null);
                return;
            }

            // A reply for a site that is no longer in the list, or a device that is still not
            // found, both end with null.
            LiveDevice liveDevice = liveSite != null ? FindDevice(liveSite) : null;
            if (liveDevice == null)
            {
                _handler(null);
                return;
            }

            _handler(liveDevice);
        }
    }
}
