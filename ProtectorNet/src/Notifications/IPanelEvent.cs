/*
 * Exposes a raw panel event: device id and type, event type, two parameters, date and panel id, of
 * which only PanelId is settable.
 */
using System;

namespace ProtectorNet.Notifications
{
    public interface IPanelEvent
    {
        UInt32 DeviceId { get; }
        EventDeviceType DeviceType { get; }
        UInt32 DParam { get; }
        DateTimeOffset EventDate { get; }
        UInt32 EventType { get; }
        UInt32 PanelId { get; set; }
        UInt16 WParam { get; }
    }
}
