/*
 * A flat notification record whose readable public properties are exactly the names that template
 * placeholders in ExpressionEvaluator can refer to.
 */
using System;

namespace ProtectorNet.NotificationTransmitter
{
    public class ExternalNotification
    {
        /// <summary>
        /// The two DateTime properties are the only ones a placeholder can format with "::", as in
        /// {UtcDate::u}.
        /// </summary>
        public DateTime Date { get; set; }
        public DateTime UtcDate { get; set; }
        public Notifications.NotificationType Type { get; set; }
        public Notifications.NotificationCategory Category { get; set; }
        public string Message { get; set; }
        public string DoorName { get; set; }
        public string ReaderName { get; set; }
        public string FloorName { get; set; }
        public string UserName { get; set; }
        public string CardNumber { get; set; }
        public string ElevatorName { get; set; }
        public string SiteName { get; set; }
        public string PartitionName { get; set; }
        /// <summary>
        /// The int identifiers are primitive and render with plain ToString.
        /// </summary>
        public int DoorId { get; set; }
        public int UserId { get; set; }
        public int ReaderId { get; set; }
        public int FloorId { get; set; }
        public int CardId { get; set; }
        public int ElevatorId { get; set; }
        public int SiteId { get; set; }
        public int PartitionId { get; set; }
    }
}
