using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Licensing
{
    /// <summary>
    /// Stores the attributes associated with the license info.  Details
    /// on expiry dates, and capabilities supported by the current license.
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// Status of license (if expired or valid or not parseable)
        /// </summary>
        public LicenseStatus Status { get; private set; }

        /// <summary>
        /// What was the product option featured in the license key
        /// </summary>
        public FeatureSelection Product { get; private set; }

        /// <summary>
        /// Any feature selections that were provided in the license key
        /// </summary>
        public IEnumerable<FeatureSelection> Features { get; private set; }

        /// <summary>
        /// By what date will the license expire on
        /// </summary>
        public DateTime ExpiryDate { get; private set; }
        
        /// <summary>
        /// Account that this license is registered against
        /// </summary>
        public long? AccountNumber { get; set; }

        /// <summary>
        /// How many doors are allowed by this license key
        /// checks against this before creating new doors
        /// </summary>
        public int NumberOfDoorsSupported { get; private set; }

        /// <summary>
        /// If Elevator Support is enabled, this flag will be in effect
        /// </summary>
        public bool SupportsElevator { get; private set; }

        /// <summary>
        /// If IO modules are supported
        /// </summary>
        public bool SupportsIO { get; private set; }

        /// <summary>
        /// Does the license support doors?
        /// </summary>
        public bool SupportsDoors { get; private set; }

        /// <summary>
        /// How many cameras does the license support?
        /// </summary>
        public int NumberOfCamerasSupported { get; set; }

        /// <summary>
        /// How many partitions does the license support?
        /// </summary>
        public int NumberOfPartitions { get; set; }

        /// <summary>
        /// Does the license support LDAP?
        /// </summary>
        public bool SupportsLDAP { get; private set; }

        /// <summary>
        /// Supports use of the disable auto configure doors flag
        /// </summary>
        public bool SupportsUnmanagedDoors { get; private set; }

        private LicenseInfo()
        {
        }

        /// <summary>
        /// Builds the licence from the product's PackageOptionsAttribute; a product with no enum
        /// member or no attribute gets no doors, cameras, elevator, IO, LDAP or unmanaged doors.
        /// </summary>
        public static LicenseInfo Create(long? accountNumber, LicenseStatus status, FeatureSelection product, IEnumerable<FeatureSelection> features, DateTime expiryDate)
        {
            var found = new LicenseInfo { AccountNumber = accountNumber, Status = status, Product = product, Features = features, ExpiryDate = expiryDate };

            // Looks up the enum field by name so its attributes can be read; an undefined numeric
            // value has no member and lands here as null.
            var m = typeof(FeatureSelection).GetMember(product.ToString()).FirstOrDefault();
            if (m == null)
            {
                // NumberOfPartitions is left at its default of zero in this branch.
                found.NumberOfDoorsSupported = 0;
                found.SupportsElevator = false;
                found.SupportsIO = false;
                found.SupportsDoors = false;
                found.NumberOfCamerasSupported = 0;
                found.SupportsLDAP = false;
                found.SupportsUnmanagedDoors = false;
                return found;
            }

            // a PackageOptionsAttribute describes a particular product
            var productOptions = m.GetCustomAttributes(typeof(PackageOptionsAttribute), false).Cast<PackageOptionsAttribute>().FirstOrDefault();
            if (productOptions == null)
            {
                found.NumberOfDoorsSupported = 0;
                found.SupportsElevator = false;
                found.SupportsIO = false;
                found.SupportsDoors = false;
                found.NumberOfCamerasSupported = 0;
                found.SupportsLDAP = false;
                found.SupportsUnmanagedDoors = false;
            }
            else
            {
                found.NumberOfDoorsSupported = productOptions.TotalControllers;
                found.SupportsIO = productOptions.SupportsIO;
                found.SupportsElevator = productOptions.SupportsElevator;
                found.SupportsDoors = productOptions.SupportsDoors;
                found.NumberOfCamerasSupported = productOptions.CamerasSupported;
                found.SupportsLDAP = productOptions.SupportsLDAP;
                // Partitions are the only capability affected by the feature list; everything else
                // comes from the product alone.
                found.NumberOfPartitions = CalculatePartitionCount(product, productOptions, features);
                found.SupportsUnmanagedDoors = productOptions.SupportsUnmanagedDoors;
            }

            return found;
        }

        private static int CalculatePartitionCount(FeatureSelection product, PackageOptionsAttribute package, IEnumerable<FeatureSelection> features)
        {
            // Enterprise means unlimited partitions, so add-ons are ignored and no addition can
            // overflow.
            if (product == FeatureSelection.Enterprise)
            {
                return Int32.MaxValue;
            }

            // Add-ons stack: a package with 2 partitions plus the 5 and 10 features gives 17.
            var partitions = package.NumberOfPartitions;

            if (features.Contains(FeatureSelection.Additional5Partitions))
                partitions += 5;

            if (features.Contains(FeatureSelection.Additional10Partitions))
                partitions += 10;

            if (features.Contains(FeatureSelection.Additional20Partitions))
                partitions += 20;

            return partitions;
        }

        /// <summary>
        /// Same capability lookup as Create, but the status is ExpiredGracePeriod and the expiry
        /// date is the end of the grace period, so features keep working until then.
        /// </summary>
        public static LicenseInfo ExpiredWithGrace(FeatureSelection product, List<FeatureSelection> features, long? accountNumber, DateTime endingGraceDate)
        {
            var expired = new LicenseInfo { AccountNumber = accountNumber, ExpiryDate = endingGraceDate, 
                    Features = features, Product = product, 
                    Status = LicenseStatus.ExpiredGracePeriod };
            
            var m = typeof(FeatureSelection).GetMember(product.ToString()).FirstOrDefault();
            if (m == null)
            {
                // Unlike Create, LDAP is never set here and stays false even when the package
                // supports it.
                expired.NumberOfDoorsSupported = 0;
                expired.SupportsElevator = false;
                expired.SupportsIO = false;
                expired.SupportsDoors = false;
                expired.NumberOfCamerasSupported = 0;
                expired.SupportsUnmanagedDoors = false;
                return expired;
            }

            // a PackageOptionsAttribute describes a particular product
            var productOptions = m.GetCustomAttributes(typeof(PackageOptionsAttribute), false).Cast<PackageOptionsAttribute>().FirstOrDefault();
            if (productOptions == null)
            {
                expired.NumberOfDoorsSupported = 0;
                expired.SupportsElevator = false;
                expired.SupportsIO = false;
                expired.SupportsDoors = false;
                expired.NumberOfCamerasSupported = 0;
                expired.SupportsUnmanagedDoors = false;
            }
            else
            {
                expired.NumberOfDoorsSupported = productOptions.TotalControllers;
                expired.SupportsIO = productOptions.SupportsIO;
                expired.SupportsElevator = productOptions.SupportsElevator;
                expired.SupportsDoors = productOptions.SupportsDoors;
                expired.NumberOfCamerasSupported = productOptions.CamerasSupported;
                expired.NumberOfPartitions = CalculatePartitionCount(product, productOptions, features);
                expired.SupportsUnmanagedDoors = productOptions.SupportsUnmanagedDoors;
            }
            return expired;
        }

       /// <summary>
       /// A fully expired licence has no product and therefore every capability false or zero; the
       /// expiry defaults to the current UTC time.
       /// </summary>
       public static LicenseInfo Expired(List<FeatureSelection> features, long? accountNumber, DateTime? expiresOn=null)
        {
            return new LicenseInfo
                       {
                           AccountNumber = accountNumber,
                           ExpiryDate = expiresOn.HasValue? expiresOn.Value : DateTime.UtcNow,
                           Features = features,
                           Product = FeatureSelection.NoFeatures,
                           Status = LicenseStatus.Expired
                       };
        }

    }

    /// <summary>
    /// Carries no data; only its presence on an enum field matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    class FeatureOptionsAttribute : Attribute
    {
    }

    /// <summary>
    /// Attached to members of the <see cref="FeatureSelection"/> enum.  
    /// This attribute stores the # of controllers supported by the license in the 
    /// member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    class PackageOptionsAttribute : Attribute
    {
        public int FeatureGroups { get; private set; }
        /// <summary>
        /// Total number of doors + readers allowed controlled by the Protector System!
        /// </summary>
        public int TotalControllers { get; set; }
        /// <summary>
        /// Whether doors are supported
        /// </summary>
        public bool SupportsDoors { get; set; }
        /// <summary>
        /// Whether elevator is supported
        /// </summary>
        public bool SupportsElevator { get; set; }
        /// <summary>
        /// Whether ElevatorIO is supported
        /// </summary>
        public bool SupportsIO { get; set; }
        /// <summary>
        /// How many cameras are supported
        /// </summary>
        public int CamerasSupported { get; set; }
        /// <summary>
        /// How many partitions does this license support. This
        /// partition number will be augmented by any special
        /// partition features that are included
        /// </summary>
        public int NumberOfPartitions { get; set; }
        public bool SupportsLDAP { get; set; }

        /// <summary>
        /// Does this license support unmanaged doors. Unmanaged doors
        /// are those that are configured externally using a third party
        /// if service is turned on they would not interfere with the
        /// auto assignment of doors
        /// </summary>
        public bool SupportsUnmanagedDoors { get; set; }

        /// <summary>
        /// The first argument is stored as FeatureGroups, not read by LicenseInfo.
        /// </summary>
        public PackageOptionsAttribute(int numberOfAllowedFeatures, int totalControllers, bool supportsDoors, bool supportsElevator, bool supportsIO, int camerasSupported, int numberOfPartitions, bool supportsLDAP ,bool supportsUnmanagedDoors)
        {
            FeatureGroups = numberOfAllowedFeatures;
            TotalControllers = totalControllers;
            SupportsDoors = supportsDoors;
            SupportsElevator = supportsElevator;
            SupportsIO = supportsIO;
            CamerasSupported = camerasSupported;
            NumberOfPartitions = numberOfPartitions;
            SupportsLDAP = supportsLDAP;
            SupportsUnmanagedDoors = supportsUnmanagedDoors;
        }
    }

}
