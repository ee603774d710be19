/*
 * Defines every alarm category as a 32-bit unsigned code. Each member carries a FriendlyName label
 * and an XmlEnum name, and XmlSerializer reads and writes the XmlEnum name, not the member name.
 * Plain alarm types use small codes from 0 to 12. Video analytics types set bit 31 (AlarmVaBit)
 * and put a sub-code in the low bits, so testing that bit separates them from plain types. The
 * underlying type is uint because 0x80000000 does not fit in int.
 */
using System;
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Alarms
{
    /// <summary>
    /// Categories of all alarms.
    /// Every alarm has to belong to one of these types
    /// </summary>
    public enum AlarmType : uint
    {
        /// <summary>
        /// Zero is the default value of an uninitialised AlarmType field, so such a field reads as
        /// Reserved.
        /// </summary>
        [FriendlyName("Reserved")]
        [XmlEnum("Reserved")]
        AlarmReserved = 0,
        [FriendlyName("External")]
        [XmlEnum("External")]
        AlarmExternal = 1,
        [FriendlyName("Sensor")]
        [XmlEnum("Sensor")]
        AlarmSensor = 2,
        [FriendlyName("Activity Detection")]
        [XmlEnum("ActivityDetection")]
        AlarmActivityDetection = 3,
        [FriendlyName("Video Loss")]
        [XmlEnum("VideoLoss")] 
        AlarmVideoLoss = 4,
        /// <summary>
        /// The XmlEnum text is what goes on the wire. Renaming the member leaves the XML the same,
        /// but editing the string changes it. XmlSerializer fails on XML text that matches no
        /// XmlEnum name.
        /// </summary>
        [XmlEnum("ExtremeIllumination")]
        [FriendlyName("Extreme Illumination")]
        AlarmExtrimeIllumination = 5,
        [FriendlyName("Reconnection")]
        [XmlEnum("VideoReconnection")]
        AlarmVideoReconnection = 6,
        [XmlEnum("DeviceMalfunction")]
        [FriendlyName("Malfunction")]
        AlarmDeviceMalfunction = 10,
        [FriendlyName("Device Tamper")]
        [XmlEnum("DeviceTamper")] 
        AlarmDeviceTamper = 11,
        /// <summary>
        /// Computed as 1 + 0xb = 12, the next code after DeviceTamper (11). Codes 7 to 9 have no
        /// member.
        /// </summary>
        [XmlEnum("ExternalBookmark")]
        [FriendlyName("External Bookmark")]
        AlarmExternalBookmark = AlarmExternal + 0xb,

        /* VA specific alarm types */
        [FriendlyName("Video Analytics Alarm")]        
        [XmlEnum("VideoAnalytics")]
        AlarmVaBit = 0x80000000,

        /// <summary>
        /// 0x11 | 0x80000000 gives 0x80000011. The low bits keep each analytics member distinct
        /// while the high bit marks the family.
        /// </summary>
        [FriendlyName("Camera Tamper")]
        [XmlEnum("CameraTamper")]
        AlarmVaCameraTamper = 0x11 | AlarmVaBit,
        /// <summary>
        /// Image quality codes sit in 0x20 to 0x2F. 0x20 is the general case, and 0x21 to 0x24 are
        /// the specific kinds.
        /// </summary>
        [XmlEnum("BadQuality")]
        [FriendlyName("Bad Quality")]
        AlarmVaBadQuality = 0x20 | AlarmVaBit,
        [FriendlyName("Video too saturated")]
        [XmlEnum("BadQualitySaturated")]
        AlarmVaBadQualitySaturated = 0x21 | AlarmVaBit,
        [XmlEnum("BadQualityDark")]
        [FriendlyName("Video too dark")]
        AlarmVaBadQualityDark = 0x22 | AlarmVaBit,
        [FriendlyName("Video too noisy")]
        [XmlEnum("BadQualityNoisy")]
        AlarmVaBadQualityNoisy = 0x23 | AlarmVaBit,
        [XmlEnum("BadQualityShaking")]
        [FriendlyName("Video too shaky")] 
        AlarmVaBadQualityShaking = 0x24 | AlarmVaBit,
        /// <summary>
        /// Blocking (0x30) and video loss (0x40) each take their own sixteen-code block below
        /// 0x100.
        /// </summary>
        [XmlEnum("CameraBlocked")]
        [FriendlyName("Camera blocked")]
        AlarmVaCameraBlocked = 0x30 | AlarmVaBit,
        [FriendlyName("No video")]
        [XmlEnum("NoVideo")]
        AlarmVaNoVideo = 0x40 | AlarmVaBit,

        /// <summary>
        /// Person analytics occupy 0x100 to 0x109, giving values 0x80000100 to 0x80000109.
        /// </summary>
        [XmlEnum("PersonIntrusion")]
        [FriendlyName("Person moving in an area")]
        AlarmVaPersonIntrusion = 0x100 | AlarmVaBit,
        [XmlEnum("PersonCrowd")]
        [FriendlyName("Crowding")]
        AlarmVaPersonCrowd = 0x101 | AlarmVaBit,
        [FriendlyName("Gang")]
        [XmlEnum("PersonGang")]
        AlarmVaPersonGang = 0x102 | AlarmVaBit,
        [XmlEnum("PersonCrossingLine")]
        [FriendlyName("Person Crossing a Line")]
        AlarmVaPersonCrossingLine = 0x103 | AlarmVaBit,
        [XmlEnum("PersonTailgating")]
        [FriendlyName("Person Tailgating")]
        AlarmVaPersonTailgating = 0x104 | AlarmVaBit,
        [XmlEnum("PersonLoitering")]
        [FriendlyName("Loitering")]
        AlarmVaPersonLoitering = 0x105 | AlarmVaBit,
        [FriendlyName("Grouping")]
        [XmlEnum("PersonGroupping")]
        AlarmVaPersonGroupping = 0x106 | AlarmVaBit,
        [XmlEnum("PersonFalling")]
        [FriendlyName("Falling Person")]
        AlarmVaPersonFalling = 0x107 | AlarmVaBit,
        [FriendlyName("Person Count Exceeded")]
        [XmlEnum("PersonCountExceeded")]
        AlarmVaPersonCountExceeded = 0x108 | AlarmVaBit,
        [XmlEnum("PersonGroupStanding")]
        [FriendlyName("Group Standing")]
        AlarmVaPersonGroupStanding = 0x109 | AlarmVaBit,

        /// <summary>
        /// Vehicle analytics start at 0x200. Direction, turn and parking rules use 0x200 to 0x203.
        /// </summary>
        [FriendlyName("Forbiden Direction")]
        [XmlEnum("VehicleForbiddenDirection")]
        AlarmVaVehicleForbiddenDirection = 0x200 | AlarmVaBit,
        [XmlEnum("VehicleForbiddenTurn")]
        [FriendlyName("Foirbidden Turn")]
        AlarmVaVehicleForbiddenTurn = 0x201 | AlarmVaBit,
        [FriendlyName("Foirbidden U-Turn")]
        [XmlEnum("VehicleForbiddenUturn")]
        AlarmVaVehicleForbiddenUturn = 0x202 | AlarmVaBit,
        [XmlEnum("VehicleForbiddenParking")]
        [FriendlyName("Forbidden Parking")]
        AlarmVaVehicleForbiddenParking = 0x203 | AlarmVaBit,
        /// <summary>
        /// Speed, movement and count rules for vehicles use a second block from 0x220 to 0x226.
        /// </summary>
        [FriendlyName("Speeding")]
        [XmlEnum("VehicleSpeeding")]
        AlarmVaVehicleSpeeding = 0x220 | AlarmVaBit,
        [XmlEnum("VehicleSlowing")]
        [FriendlyName("Slowing")]
        AlarmVaVehicleSlowing = 0x221 | AlarmVaBit,
        [FriendlyName("Vehicle moving in an area")]
        [XmlEnum("VehicleIntrusion")]
        AlarmVaVehicleIntrusion = 0x222 | AlarmVaBit,
        [XmlEnum("VehicleCrossingLine")]
        [FriendlyName("Vehicle Crossing a Line")]
        AlarmVaVehicleCrossingLine = 0x223 | AlarmVaBit,
        [XmlEnum("VehicleStopped")]
        [FriendlyName("Stopped Vehicle")]
        AlarmVaVehicleStopped = 0x224 | AlarmVaBit,
        [XmlEnum("VehicleTailgating")]
        [FriendlyName("Vehicle Tailgating")]
        AlarmVaVehicleTailgating = 0x225 | AlarmVaBit,
        [XmlEnum("VehicleCountExceeded")]
        [FriendlyName("Vehicle Count Exceeded")]
        AlarmVaVehicleCountExceeded = 0x226 | AlarmVaBit,

        /// <summary>
        /// Vessel has a single code at 0x300.
        /// </summary>
        [XmlEnum("Vessel")]
        [FriendlyName("Vessel")]
        AlarmVaVessel = 0x300 | AlarmVaBit,

        /// <summary>
        /// Object analytics use 0x400 to 0x403, the highest low-bit block in the enum.
        /// </summary>
        [FriendlyName("Abandoned Object")]
        [XmlEnum("ObjectAbandoned")]
        AlarmVaObjectAbandoned = 0x400 | AlarmVaBit,
        [XmlEnum("ObjectMissing")]
        [FriendlyName("Missing Object")]
        AlarmVaObjectMissing = 0x401 | AlarmVaBit,
        [FriendlyName("Assets Protection")]
        [XmlEnum("ObjectAssetsProtection")]
        AlarmVaObjectAssetsProtection = 0x402 | AlarmVaBit,
        [XmlEnum("ObjectObstacleDetected")]
        [FriendlyName("Obstacle Detected")]
        AlarmVaObjectObstacleDetected = 0x403 | AlarmVaBit,
    }
}
