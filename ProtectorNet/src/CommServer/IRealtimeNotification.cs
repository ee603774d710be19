/*
 * Describes one real-time notification as a flat record: actor, date, source type, kind, level and
 * message, plus five free-form string data slots.
 */
using System;
using ProtectorNet.Notifications;

namespace ProtectorNet.CommServer
{
    public interface IRealtimeNotification
    {
        string ActorName { get; set; }
        DateTime Date { get; set; }
        string SourceType { get; set; }
        NotificationType NotificationType { get; set; }
        NotificationLevel Level { get; set; }
        string Message { get; set; }
        string Data1 { get; set; }
        string Data2 { get; set; }
        string Data3 { get; set; }
        string Data4 { get; set; }
        string Data5 { get; set; }
    }
}
