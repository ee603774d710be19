using System;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Common;

namespace ProtectorNet.Licensing
{
    /// <summary>
    /// The various features with a selection group represented as a bit mask flag.
    /// </summary>
    public enum FeatureSelection
    {
        /// <summary>
        /// If you don't have any feature selection you will 
        /// not receive any defaults.
        /// </summary>
        [PackageOptions(0, 40, true, false, false, 0, 0, false, false)]
        NoFeatures = 0,

        /// <summary>
        /// Package values are single bits (1, 2, 4, 8, 256), so a selection is a bitmask combining
        /// one package with add-ons.
        /// </summary>
        [PackageOptions(0, 40, true, false, true, 40, 1, false, false)]
        Essentials = 1,

        [PackageOptions(2, 80, true, true, true, 80, 5, true, true)]
        Small = 2,

        [PackageOptions(4, 120, true, true, true, 120, 20, true, true)]
        Mid = 4,

        [PackageOptions(Int32.MaxValue, Int32.MaxValue, true, true, true, Int32.MaxValue, Int32.MaxValue, true, true)]
        Enterprise = 8,

        /// <summary>
        /// Add-ons carry no PackageOptions and are ORed onto a package; for example Small |
        /// MultiCardFormat = 18.
        /// </summary>
        MultiCardFormat = 16,
        /// <summary>
        /// Partition add-ons are separate bits, so they can be stacked: 32 | 64 = 96.
        /// </summary>
        Additional5Partitions = 32,
        Additional10Partitions = 64,
        Additional20Partitions = 128,

        /// <summary>
        /// Large takes bit 256 because the lower bits are already used by add-ons.
        /// </summary>
        [PackageOptions(4, 240, true, true, true, 240, 40, true, true)]
        Large = 256
    }
}
