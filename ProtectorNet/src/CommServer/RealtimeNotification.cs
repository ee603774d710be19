/*
 * Copies the fields of an INotification into a flat object for the realtime clients, taking every
 * value at construction.
 */
using System;
using ProtectorNet.Notifications;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// The part of a notification that is pushed to the realtime clients.
    /// </summary>
    public class RealtimeNotification : IRealtimeNotification
    {
        public string ActorName { get; set; }
        public DateTime Date { get; set; }
        public string SourceType { get; set; }
        public NotificationType NotificationType { get; set; }
        public NotificationLevel Level { get; set; }
        public string Message { get; set; }
        public string Data1 { get; set; }
        public string Data2 { get; set; }
        public string Data3 { get; set; }
        public string Data4 { get; set; }
        public string Data5 { get; set; }

        public RealtimeNotification(INotification notification)
        {
            // SourceName becomes ActorName and NotificationIdentifier becomes NotificationType;
            // the other fields keep their names.
            this.ActorName = notification.SourceName;
            this.Date = notification.LocalTime.DateTime;
            this.SourceType = notification.SourceType;
            this.NotificationType = notification.NotificationIdentifier;
            this.Level = notification.Level;
            this.Message = notification.Message;
            this.Data1 = notification.Data1;
            this.Data2 = notification.Data2;
            this.Data3 = notification.Data3;
            this.Data4 = notification.Data4;
            this.Data5 = notification.Data5;
        }
    }
}
