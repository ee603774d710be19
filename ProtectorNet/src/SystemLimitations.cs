/*
 * Holds fixed limits: grace and timeout constants, a per-device-type table of minimum and maximum
 * firmware versions, client upload size caps, and capacity limits for each device family.
 * FirmwareLimitations answers lookups from a private dictionary built once when that nested class
 * is first used. Types missing from the table fall back to FirmwareVersion.UnknownMin or
 * UnknownMax. All other members are compile-time constants, so callers in other assemblies keep
 * the value they were built with until they are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet
{
    public static class SystemLimitations
    {
        public const int LicenseGracePeriod = 15;
        public const int DEFAULT_STATUS_TIMEOUT_TIME_IN_MINUTES = 2;
        /// <summary>
        /// A const enum value, so the partner type is fixed at compile time for every build.
        /// </summary>
        public const OEMPartner PartnerType = OEMPartner.Valnebex;
        /// <summary>
        /// Acceptable firmware version limits for controller software in 
        /// EPC (odm/tdm/ioHub/etc) and PC software. Each device type is expected to return its firmware
        /// version, this dictionary of values is used to limit the range of allowable versions
        /// for each of those devices to prevent incompatibilites.
        /// </summary>
        public static class FirmwareLimitations
        {
            /// <summary>
            /// Minimum firmware version limitations, by device type. If you attempt to download or zeroise a
            /// device that has a lower FW version than those given in this list, it will be rejected.
            /// </summary>
            public static FirmwareVersion MinFirmwareVersionFor(FirmwareVersion.FirmwareDeviceType deviceType)
            {
                // A device type found in the table returns Item1, the lower bound of its pair;
                // TDM, for instance, returns the minimum built for TDM below.
                if (firmwareVersion.Keys.Contains(deviceType))
                {
                    return firmwareVersion[deviceType].Item1;
                }

                // Device types with no entry get whatever FirmwareVersion.UnknownMin produces for
                // that type.
                return FirmwareVersion.UnknownMin(deviceType);
            }

            /// <summary>
            /// Maximum firmware version limitations, by device type. If you attempt to download or zeroise
            /// a device that has a greater FW version than those given here, it will be rejected.
            /// </summary>
            public static FirmwareVersion MaxFirmwareVersionFor(FirmwareVersion.FirmwareDeviceType deviceType)
            {
                // Same lookup as the minimum, but returning Item2, the upper bound of the pair.
                if (firmwareVersion.Keys.Contains(deviceType))
                {
                    return firmwareVersion[deviceType].Item2;
                }

                // Unlisted device types fall back to FirmwareVersion.UnknownMax.
                return FirmwareVersion.UnknownMax(deviceType);
            }

            /// <summary>
            /// Maps each device type to a (minimum, maximum) pair. Item1 comes from GetVersion with
            /// a build date, a number and Release mode, and Item2 from GetAsMaxVersion with a
            /// number and Release mode. As a static field it is initialised before either lookup
            /// runs, even though it is declared after them. Each of the seven device types appears
            /// once; a repeated key in this initializer would throw when the class is first used,
            /// and every lookup would then fail with TypeInitializationException.
            /// </summary>
            private static Dictionary<FirmwareVersion.FirmwareDeviceType, Tuple<FirmwareVersion, FirmwareVersion>> firmwareVersion =
                new Dictionary<FirmwareVersion.FirmwareDeviceType, Tuple<FirmwareVersion, FirmwareVersion>>
                    {
                        { 
                            FirmwareVersion.FirmwareDeviceType.IOHub,
                            new Tuple<FirmwareVersion, FirmwareVersion>(
                                FirmwareVersion.GetVersion(
                                    new DateTime(2014, 5, 2),
                                    3,
                                    FirmwareVersion.FirmwareDeviceType.ODM,
                                    FirmwareVersion.FirmwareMode.Release),
                                FirmwareVersion.GetAsMaxVersion(7, FirmwareVersion.FirmwareDeviceType.ODM, FirmwareVersion.FirmwareMode.Release))
                        },
                        { 
                            FirmwareVersion.FirmwareDeviceType.IO8,
                            new Tuple<FirmwareVersion, FirmwareVersion>(
                                FirmwareVersion.GetVersion(
                                    new DateTime(2014, 5, 2),
                                    3,
                                    FirmwareVersion.FirmwareDeviceType.ODM,
                                    FirmwareVersion.FirmwareMode.Release),
                                FirmwareVersion.GetAsMaxVersion(7, FirmwareVersion.FirmwareDeviceType.ODM, FirmwareVersion.FirmwareMode.Release))
                        },
                        { 
                            FirmwareVersion.FirmwareDeviceType.Aperio,
                            new Tuple<FirmwareVersion, FirmwareVersion>(
                                FirmwareVersion.GetVersion(
                                    new DateTime(2014, 5, 2),
                                    3,
                                    FirmwareVersion.FirmwareDeviceType.ODM,
                                    FirmwareVersion.FirmwareMode.Release),
                                FirmwareVersion.GetAsMaxVersion(7, FirmwareVersion.FirmwareDeviceType.ODM, FirmwareVersion.FirmwareMode.Release))
                        },
                        { 
                            FirmwareVersion.FirmwareDeviceType.ELEVATOR64,
                            new Tuple<FirmwareVersion, FirmwareVersion>(
                                FirmwareVersion.GetVersion(
                                    new DateTime(2017, 3, 21),
                                    0,//first version
                                    FirmwareVersion.FirmwareDeviceType.ELEVATOR64,
                                    FirmwareVersion.FirmwareMode.Release),
                                FirmwareVersion.GetAsMaxVersion(0, FirmwareVersion.FirmwareDeviceType.ELEVATOR64, FirmwareVersion.FirmwareMode.Release))
                        },
                        { 
                            FirmwareVersion.FirmwareDeviceType.ODM,
                            new Tuple<FirmwareVersion, FirmwareVersion>(
                                FirmwareVersion.GetVersion(
                                    new DateTime(2017, 3, 21),
                                    5,
                                    FirmwareVersion.FirmwareDeviceType.ODM,
                                    FirmwareVersion.FirmwareMode.Release),
                                FirmwareVersion.GetAsMaxVersion(7, FirmwareVersion.FirmwareDeviceType.ODM, FirmwareVersion.FirmwareMode.Release))
                        },
                        { 
                            FirmwareVersion.FirmwareDeviceType.TDM,
                            new Tuple<FirmwareVersion, FirmwareVersion>(
                                FirmwareVersion.GetVersion(
                                    new DateTime(2017, 3, 21),
                                    5,
                                    FirmwareVersion.FirmwareDeviceType.TDM,
                                    FirmwareVersion.FirmwareMode.Release),
                                FirmwareVersion.GetAsMaxVersion(7, FirmwareVersion.FirmwareDeviceType.TDM, FirmwareVersion.FirmwareMode.Release))
                        },
                        { 
                            FirmwareVersion.FirmwareDeviceType.IO64,
                            new Tuple<FirmwareVersion, FirmwareVersion>(
                                FirmwareVersion.GetVersion(
                                    new DateTime(2017, 3, 21),
                                    0,//first version
                                    FirmwareVersion.FirmwareDeviceType.IO64,
                                    FirmwareVersion.FirmwareMode.Release),
                                FirmwareVersion.GetAsMaxVersion(0, FirmwareVersion.FirmwareDeviceType.ELEVATOR64, FirmwareVersion.FirmwareMode.Release))
                        }
                    };
        }

        /// <summary>
        /// Various limitations for the client (this machine)
        /// </summary>
        public static class ClientSideLimitations
        {
            /// <summary>
            /// Max allowable size of a map, in megabytes
            /// </summary>
            public const int MaxMapSizeInMb = 5;

            /// <summary>
            /// Max allowable size of a user profile image, in megabytes
            /// </summary>
            public const int MaxUserProfileSizeInMb = 5;
        }

        /// <summary>
        /// Limitations for various PE devices
        /// </summary>
        public static class DeviceLimitations
        {
            /// <summary>
            /// Shared limits typed uint, apart from MaxSiteCodes, which is int. C# compares an int
            /// count with a uint limit as long, so a negative count still compares as smaller.
            /// </summary>
            public const uint MaxUserHolidayGroups   = 50;
            public const uint MaxDoorHolidayGroups   = 8;
            /// <summary>
            /// Separate from ODMV1Limitations.MaxDoors, though both are 8; changing one does not
            /// change the other.
            /// </summary>
            public const uint MaxDoorsInaDoorPanel   = 8;
            /// <summary>
            /// Shares the value 50 with MaxUserHolidayGroups, IO8Limitations.MaxHolidays and
            /// ElevatorV1Limitations.MaxDaysPerFloorHolidayGroup, but each is its own constant.
            /// </summary>
            public const uint MaxHolidays            = 50;
            public const int MaxSiteCodes            = 98;

            /// <summary>
            /// Limitations for the ODM V1
            /// </summary>
            public static class ODMV1Limitations
            {
                public const uint MaxAreas                           = 254;
                public const uint MaxDoors                           = 8;
                public const uint MaxReaders                         = 2;
                public const uint MaxReadersWithMotion               = 1;
                public const uint MaxUsers                           = 100000;
                public const uint MaxUserTimeZones                   = 255;
                public const uint MaxUserTimeZoneTimeSpans           = 8;
                /// <summary>
                /// Each user boundary count is one more than twice its span count: 2 × 8 + 1 = 17,
                /// and for holidays 2 × 4 + 1 = 9. The same figures recur for users in
                /// ElevatorV1Limitations.
                /// </summary>
                public const uint MaxUserTimeZoneTimeSpanBoundries   = 17;
                public const uint MaxUserHolidayTimeZoneTimeSpans    = 4;
                public const uint MaxUserHolidayTimeZoneTimeSpanBoundries = 9;
                public const uint MaxDoorTimeZones                   = 8;
                public const uint MaxDoorTimeZoneTimeSpans           = 40; //5 Door TZ Modes * 8 days a week
                /// <summary>
                /// Door boundary counts are one less than twice the spans instead: 2 × 40 − 1 = 79
                /// and 2 × 4 − 1 = 7.
                /// </summary>
                public const uint MaxDoorTimeZoneTimeSpanBoundries   = 79;
                public const uint MaxDoorHolidayTimeZoneTimeSpans    = 4;
                public const uint MaxDoorHolidayTimeZoneTimeSpanBoundries = 7;
                public const uint MaxOneTimeRunTimeZonesPerDoor      = 32;
                public const uint MaxInputsPerDoor                   = 16;  
                public const uint MaxRelaysPerDoor                   = 16;
            }

            /// <summary>
            /// Limitations for the V1 Elevator
            /// </summary>
            public static class ElevatorV1Limitations
            {
                /// <summary>
                /// MaxFloors, MaxFloorTimeZones and MaxOneTimeRunTimeZones are all 64, yet each is
                /// a separate constant.
                /// </summary>
                public const uint MaxElevators                       = 4;
                public const uint MaxFloors                          = 64;
                public const uint MaxReaders                         = 2;
                public const uint MaxFloorTimeZones                  = 64;
                public const uint MaxFloorTimeZoneTimeSpans          = 8;
                /// <summary>
                /// Floor boundaries follow the door pattern, 2 × 8 − 1 = 15 and 2 × 4 − 1 = 7,
                /// while the user entries below follow the 2n + 1 pattern.
                /// </summary>
                public const uint MaxFloorTimeZoneTimeSpanBoundries  = 15;
                public const uint MaxFloorHolidayTimeZoneTimeSpans   = 4;
                public const uint MaxFloorHolidayTimeZoneTimeSpanBoundries = 7;
                public const uint MaxFloorHolidayGroups              = 8;
                public const uint MaxDaysPerFloorHolidayGroup        = 50;
                public const uint MaxOneTimeRunTimeZones             = 64;
                public const uint MaxExpanders                       = 8;
                public const uint MaxUsers                           = 100000;
                public const uint MaxUserTimeZones                   = 255;
                public const uint MaxUserTimeZoneTimeSpans           = 8;
                public const uint MaxUserTimeZoneTimeSpanBoundries   = 17;
                public const uint MaxUserHolidayTimeZoneTimeSpans    = 4;
                public const uint MaxUserHolidayTimeZoneTimeSpanBoundries = 9;
            }

            /// <summary>
            /// Output time zones allow more spans (11) and more zones (64) than inputs (5 spans, 16
            /// zones).
            /// </summary>
            public static class IO8Limitations
            {
                public const uint MaxRelays                          = 8;
                public const uint MaxInputs                          = 8;
                public const uint MaxExpanders                       = 8;
                public const uint MaxInputHolidayTimeZoneTimeSpans   = 5;
                public const uint MaxOutputHolidayTimeZoneTimeSpans  = 5;
                public const uint MaxOutputTimeZoneTimeSpans         = 11;
                public const uint MaxInputTimeZoneTimeSpans          = 5;
                public const uint MaxHolidayGroups                   = 8;
                public const uint MaxHolidays                        = 50;
                public const uint MaxInputTimeZones                  = 16;
                public const uint MaxOutputTimeZones                 = 64;
            }
        }
    }
}
