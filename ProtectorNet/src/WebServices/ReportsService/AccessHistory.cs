/*
 * Holds one row of the access history report: when an event happened in local and UTC time, the
 * site, user and card involved, and the door, reader, elevator, floor or panel touched. It also
 * names any linked input, output or action plan. The only logic is the event description, which
 * falls back to text looked up from the notification type.
 */
using System;
using ProtectorNet.Notifications;
using ProtectorNet.Data.Helpers;

namespace ProtectorNet.WebServices.ReportsService
{
    public class AccessHistory
    {
        public int Id { get; set; }
        public DateTime LocalTime { get; set; }
        public DateTime UtcTime { get; set; }
        public string SiteName { get; set; }
        public string SiteCode { get; set; }
        public string CameraAssociationTime { get; set; }
        public string CameraAssociationDevice { get; set; }
        public string Message { get; set; }
        public int? UserId { get; set; }
        public string UserName { get; set; }
        public string CardNumber { get; set; }
        public int CustomerId { get; set; }
        public int PartitionId { get; set; }
        public int? DoorId { get; set; }
        public string Doorname { get; set; }
        public int? ReaderId { get; set; }
        public string ReaderName { get; set; }
        public int? ElevatorId { get; set; }
        public string Elevatorname { get; set; }
        public int? FloorId { get; set; }
        public string Floorname { get; set; }
        public int? PanelId { get; set; }
        public string PanelName { get; set; }
        public int NotificiationIdentifier { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Null or empty until assigned or first read, and then it holds the cached description.
        /// </summary>
        private string eventDescription;
        /// <summary>
        /// If nothing or an empty string was assigned, the getter casts NotificiationIdentifier to
        /// NotificationType, looks up its description and stores the result. Because the text is
        /// cached, changing NotificiationIdentifier after the first read leaves the description
        /// unchanged. Assigning null or empty forces a fresh lookup on the next read.
        /// </summary>
        public string EventDescription
        {
            get
            {
                if (string.IsNullOrEmpty(eventDescription))
                {
                    // An integer cast to an enum succeeds even when no named member has that
                    // value.
                    eventDescription = DescriptiveEnumHelper.GetDescriptionForEnum<NotificationType>((NotificationType)NotificiationIdentifier);
                }
                return eventDescription;
            }
            set
            {
                eventDescription = value;
            }
        }

        public string InputName { get; set; }
        public string InputId { get; set; }
        public string OutputName { get; set; }
        public string OutputId { get; set; }
        public string ActionPlanName { get; set; }
        public string ActionPlanId { get; set; }
    }
}
