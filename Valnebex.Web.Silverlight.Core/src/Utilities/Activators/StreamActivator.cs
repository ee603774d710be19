/*
 * Base for activators that open a camera named by Site and Device, each matched by Name or Uri in
 * LiveRoot's cached live tree. Subclasses call FindLiveDevice first and, on a miss,
 * RequestFindLiveDevice. That fetches the site list and then the site's devices from
 * LiveTreeService as needed. Every handled reply path ends in one OnReplyFindLiveDevice call with
 * the device or null. Each fetch shows a loading operation that its handler removes. Rect holds
 * the target matrix position, negative for none.
 */
using System;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.LiveTree;

namespace Valnebex.Web.Silverlight.Core.Utilities.Activators
{
    public abstract class StreamActivator : Activator
    {
        public string Site { get; set; }
        public string Device { get; set; }
        public LiveRoot LiveRoot { get; set; }
        public int Rect { get; set; }

        /// <summary>
        /// Looks only at data already in LiveRoot and never starts a request; null means the site
        /// or the device is not cached.
        /// </summary>
        protected LiveDevice FindLiveDevice()
        {
            LiveSite liveSite = FindLiveSite();
            if (liveSite == null) return null;
            LiveDevice liveDevice = FindDevice(liveSite);
            if (liveDevice != null) return liveDevice;
            return null;
        }

        /// <summary>
        /// Meant to follow a FindLiveDevice miss. A missing site starts with the site list, while a
        /// cached site with no matching device goes straight to its devices. If both are cached,
        /// nothing is requested and no reply comes.
        /// </summary>
        protected void RequestFindLiveDevice()
        {
            LiveSite liveSite = FindLiveSite();
            if (liveSite == null)
            {
                // Get the list of sites
                GetListOfSites();
            }
            else
            {
                // Get the devices
                LiveDevice liveDevice = FindDevice(liveSite);
                if (liveDevice == null)
                {
                    GetSiteDevices(liveSite);
                }
            }
        }

        /// <summary>
        /// Called once per request chain, with the found device or with null after an error has
        /// been recorded.
        /// </summary>
        protected abstract void OnReplyFindLiveDevice(LiveDevice liveDevice);

        private LiveSite FindLiveSite()
        {
            foreach (LiveSite liveSite in LiveRoot.LiveTreeSites)
            {
                // The first site whose Name or Uri equals Site wins.
                if (liveSite.Name.Equals(Site) || liveSite.Uri.Equals(Site))
                    return liveSite;
            }
            return null;
        }

        private LiveSite FindLiveSite(ulong nSiteId)
        {
            foreach (LiveSite liveSite in LiveRoot.LiveTreeSites)
            {
                if (liveSite.Id == nSiteId)
                    return liveSite;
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
            LiveTreeService.RequestSitesCompleted += new EventHandler<RequestLiveSitesAsyncEventArgs>(LiveTreeService_RequestSitesCompleted);
            LiveTreeService.RequestFailed += new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestSitesFailed);
            AddOperation(LocalizationManager.Instance.LoadString("LoadingSites"));
            LiveTreeService.RequestSitesAsynchronous("");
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
            RemoveOperation();
            // Both handlers are detached before GetSiteDevices attaches its own RequestFailed
            // handler, so a device failure is not also taken as a site-list failure.
            LiveTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestSitesFailed);
            LiveTreeService.RequestSitesCompleted -= new EventHandler<RequestLiveSitesAsyncEventArgs>(LiveTreeService_RequestSitesCompleted);
            
            if (!bSuccess)
            {
                AddError(LocalizationManager.Instance.LoadString("FailedLoadingListOfSites"));
                OnReplyFindLiveDevice(null);
                return;
            }

            LiveRoot.LiveTreeSites.Clear();
            foreach (LiveSite liveSite in sites)
            {
                // Ids are renumbered from 1 in arrival order, so three sites get 1, 2 and 3. The
                // id is sent with the device request and comes back as SiteId to pick the site in
                // HandleOpenedSite.
                liveSite.Id = (ulong)LiveRoot.LiveTreeSites.Count + 1;
                LiveRoot.LiveTreeSites.Add(liveSite);
            }

            LiveSite site = FindLiveSite();
            if (site == null)
            {
                AddError(LocalizationManager.Instance.LoadString("FailedFindSite", Site));
                OnReplyFindLiveDevice(null);
                return;
            }

            GetSiteDevices(site);
        }

        private void GetSiteDevices(LiveSite liveSite)
        {
            LiveTreeService.RequestDevicesCompleted += new EventHandler<RequestLiveSiteDevicesAsyncEventArgs>(LiveTreeService_RequestDevicesCompleted);
            LiveTreeService.RequestFailed += new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestDevicesFailed);
            LiveTreeService.RequestSiteDevicesAsynchronous(liveSite.Uri, liveSite.Id);
            AddOperation(LocalizationManager.Instance.LoadString("LoadingDevices", liveSite.Name));
        }

        private void LiveTreeService_RequestDevicesFailed(object sender, RequestFailedEventArgs e)
        {
            HandleOpenedSite(false, 0, null);
        }

        private void LiveTreeService_RequestDevicesCompleted(object sender, RequestLiveSiteDevicesAsyncEventArgs e)
        {
            HandleOpenedSite(true, e.SiteId, e.Devices);
        }

        private void HandleOpenedSite(bool bSuccess, ulong nSiteId, LiveDeviceCollection devices)
        {
            RemoveOperation();
            LiveTreeService.RequestDevicesCompleted -= new EventHandler<RequestLiveSiteDevicesAsyncEventArgs>(LiveTreeService_RequestDevicesCompleted);
            LiveTreeService.RequestFailed -= new EventHandler<RequestFailedEventArgs>(LiveTreeService_RequestDevicesFailed);

            // The site is looked up by the id echoed in the reply, not by Site; on failure the id
            // is 0 and the lookup is not used.
            LiveSite liveSite = FindLiveSite(nSiteId);
            if (bSuccess)
            {
                if (liveSite != null)
                {
                    liveSite.Devices.Clear();
                    for (int i = 0; i < devices.Count; i++)
                    {
                        LiveDevice liveDevice = devices[i];
                        // Each device is stamped with its site's name, which
                        // PlaybackStreamActivator falls back to as the assistant site.
                        liveDevice.SiteName = liveSite.Name;
                        liveSite.Devices.Add(liveDevice);
                    }
                }
            }
            else
            {
                AddError(LocalizationManager.Instance.LoadString("FailedConnectToSite", Site));
                OnReplyFindLiveDevice(null);
                return;
            }

            // A successful reply whose id matches no cached site is reported as a missing site.
            if (liveSite == null)
            {
                AddError(LocalizationManager.Instance.LoadString("FailedFindSite", Site));
                OnReplyFindLiveDevice(null);
                return;
            }
            LiveDevice findDevice = FindDevice(liveSite);
            if (findDevice == null)
            {
                AddError(LocalizationManager.Instance.LoadString("FailedFindDevice", Device, liveSite.Name));
                OnReplyFindLiveDevice(null);
            }
            else
            {
                OnReplyFindLiveDevice(findDevice);
            }
        }
    }
}
