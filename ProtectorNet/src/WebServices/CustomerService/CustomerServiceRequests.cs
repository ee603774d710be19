/*
 * Plain request and response types for the customer service handlers, with no logic beyond
 * response constructors that store their arguments.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.StatusManager;

namespace ProtectorNet.WebServices.CustomerService
{
    // Requests and responses of CustomerService handlers that no file held; the code shows no
    // route for them.

    public class GetConfiguration
    {
    }

    public class GetConfigurationResponse
    {
        public Customer Customer { get; set; }
        public LicenseInfo License { get; set; }

        /// <summary>
        /// Stores both references as given, with no null check, so a null customer or license
        /// reaches the caller as null.
        /// </summary>
        public GetConfigurationResponse(Customer customer, LicenseInfo license)
        {
            Customer = customer;
            License = license;
        }
    }

    public class GetLatestSoftwareVersion
    {
    }

    public class GetLatestSoftwareVersionResponse
    {
        public Version CurrentVersion { get; set; }
        public Version AvailableVersion { get; set; }
        public bool NewerAvailable { get; set; }
    }

    /// <summary>
    /// The software versions document read by GetLatestSoftwareVersion.
    /// </summary>
    public class VersionInfo
    {
        public ProductVersion valnebexAC { get; set; }

        public class ProductVersion
        {
            /// <summary>
            /// Kept as text, while GetLatestSoftwareVersionResponse holds Version values, so a
            /// conversion lies between the two.
            /// </summary>
            public string releaseVersion { get; set; }
        }
    }

    public class ClearChangeTrackerRequest
    {
        /// <summary>
        /// Null clears every partition the caller may update.
        /// </summary>
        public int? PartitionId { get; set; }
    }

    public class ClearChangeTrackerResponse
    {
    }

    public class GetOverview
    {
        public List<int> PartitionIds { get; set; }
        /// <summary>
        /// Nullable, so a request may leave the permission unset.
        /// </summary>
        public Permissions? Permission { get; set; }
        public StatusDeviceType Mode { get; set; }
        public bool OnlyManaged { get; set; }
        public bool OnlyIO { get; set; }
    }

    public class GetOverviewResponse<T>
    {
        /// <summary>
        /// The handler that builds the response fixes the type, so one response class serves every
        /// overview shape.
        /// </summary>
        public T Status { get; set; }
    }

    public class GetInitialSettings
    {
    }

    public class GetInitialSettingsResponse
    {
        /// <summary>
        /// The address and dealer contact fields are plain strings with no format checks here.
        /// </summary>
        public string ServerAddress { get; set; }
        public string DealerName { get; set; }
        public string DealerEmail { get; set; }
        public string DealerPhone { get; set; }
        public string DealerSite { get; set; }
    }

    public class GetServerHostName
    {
    }

    public class GetServerHostNameResponse
    {
        public string Hostname { get; set; }
    }
}
