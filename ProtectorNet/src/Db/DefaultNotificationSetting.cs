/*
 * Stores the default settings for one notification type: whether it raises an alert, sends email
 * or uses the live camera, plus a display name and a category. The enum property and the integer
 * column share one backing field. The integer is what gets stored, keyed and serialized, while the
 * enum gives code a typed view of the same value.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using log4net;
using ProtectorNet.Notifications;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    public class DefaultNotificationSetting
    {
        /// <summary>
        /// Single backing store for both NotificationType and NotificationTypeVal, so setting
        /// either one changes the other.
        /// </summary>
        private int notificationType;

        [IgnoreDataMember]
        [NotMapped]
        public NotificationType NotificationType
        {
            // An integer with no matching enum member casts through unchanged.
            get { return (NotificationType)notificationType; }
            set { notificationType = (int)value; }
        }

        /// <summary>
        /// The integer is the primary key and the database does not generate it, so the caller
        /// supplies it and there is at most one row per notification type.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]
        [Bindable(false)]
        [Column("NotificationType")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public int NotificationTypeVal
        {
            get { return notificationType; }
            set { notificationType = value; }
        }

        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]        
        public bool IsAlert { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]
        public bool ShouldEmail { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [DataMember]
        public bool LiveCamera { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Category { get; set; }

        public DefaultNotificationSetting()
        {
        }
    }
}
