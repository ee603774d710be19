/*
 * Numeric codes for PTZ camera commands, stored as ulong. No member carries an XmlEnum attribute,
 * so XmlSerializer writes the member names.
 */
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.PTZ
{
    public enum PtzCommandEnum : ulong
    {
        /// <summary>
        /// Codes are consecutive from 1000 for single-axis, diagonal, zoom, focus, iris and preset
        /// commands.
        /// </summary>
        PanLeft = 1000,
        PanRight = 1001,
        TiltUp = 1002,
        TiltDown = 1003,
        PanLeftTiltUp = 1004,
        PanLeftTiltDown = 1005,
        PanRightTiltUp = 1006,
        PanRightTiltDown = 1007,
        AutoPan = 1008,
        AutoIris = 1009,
        ZoomIn = 1010,
        ZoomOut = 1011,
        FocusNear = 1012,
        FocusFar = 1013,
        IrisOpen = 1014,
        IrisClose = 1015,
        SetPreset = 1016,
        MoveToPreset = 1017,
        /// <summary>
        /// Code 1018 has no member, so StopAll is 1019.
        /// </summary>
        StopAll = 1019,
        /// <summary>
        /// Codes 1020 to 1061 and 1063 to 1064 have no member.
        /// </summary>
        AutoPanSpeed = 1062,
        SetAux = 1065,
        LensSpeed = 1066,
        /// <summary>
        /// The combined moves run from 1067 to 1082 in pairs, zoom in then zoom out, for each pan
        /// or tilt direction.
        /// </summary>
        PanLeftZoomIn = 1067,
        PanLeftZoomOut = 1068,
        PanRightZoomIn = 1069,
        PanRightZoomOut = 1070,
        TiltUpZoomIn = 1071,
        TiltUpZoomOut = 1072,
        TiltDownZoomIn = 1073,
        TiltDownZoomOut = 1074,
        PanLeftTiltUpZoomIn = 1075,
        PanLeftTiltUpZoomOut = 1076,
        PanLeftTiltDownZoomIn = 1077,
        PanLeftTiltDownZoomOut = 1078,
        PanRightTiltUpZoomIn = 1079,
        PanRightTiltUpZoomOut = 1080,
        PanRightTiltDownZoomIn = 1081,
        PanRightTiltDownZoomOut = 1082,
        GetAbsolutePosition = 1083,
        SetAbsolutePosition = 1084,

        /// <summary>
        /// 0xffffffff is 4294967295. This is the largest uint value, and it still fits well inside
        /// the ulong range.
        /// </summary>
        PtzReserved = 0xffffffff,
    }
}
