/*
 * Holds one event reported by a panel: when it happened, which device raised it, the device type,
 * the event code and two optional parameters. The constructors set every field except PanelId,
 * which has the only public setter and is assigned after construction.
 */
using System;
using ProtectorNet.Notifications;

namespace ProtectorNet.CommServer
{
    public class PanelEvent : IPanelEvent
    {
        public DateTimeOffset EventDate { get; internal set; }
        public uint DeviceId { get; internal set; }
        /// <summary>
        /// Not set by either constructor, so it stays 0 until a caller assigns it.
        /// </summary>
        public uint PanelId { get; set; }
        public EventDeviceType DeviceType { get; internal set; }
        public uint EventType { get; internal set; }
        public ushort WParam { get; internal set; }
        public uint DParam { get; internal set; }

        /// <summary>
        /// WParam and DParam stay 0 with this overload, which suits events that carry no
        /// parameters.
        /// </summary>
        public PanelEvent(DateTimeOffset eventDate, uint deviceId, EventDeviceType deviceType, uint eventType)
        {
            EventDate = eventDate;
            DeviceId = deviceId;
            EventType = eventType;
            DeviceType = deviceType;
        }

        public PanelEvent(DateTimeOffset eventDate, uint deviceId, EventDeviceType deviceType, uint eventType, ushort wParam, uint dParam)
        {
            EventDate = eventDate;
            DeviceId = deviceId;
            EventType = eventType;
            WParam = wParam;
            DParam = dParam;
            DeviceType = deviceType;
        }
    }
}
