/*
 * Stores one administrator's choices for a single notification type, keyed on the pair of
 * AdministratorId and the numeric type value. NotificationType is only an enum view over
 * NotificationTypeVal, which is the column and the serialized member. SupportsCameras is worked
 * out from Category against a fixed list rather than stored.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Notifications;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db {
    [Alias("NotificationSettings")]
    public class NotificationSetting {
        [DisplayName("Administrator")]
        [ForeignKey("Administrator"), DataMember, Required, Key, Column(Order = 1)]
        public int AdministratorId { get; set; }

        [Bindable(false)]
        public virtual Administrator Administrator { get; set; }

        /// <summary>
        /// Not stored or serialized; reads and writes go through NotificationTypeVal, so the enum
        /// and the integer always agree.
        /// </summary>
        [Required, IgnoreDataMember, NotMapped]
        public NotificationType NotificationType {
            get { return (NotificationType) NotificationTypeVal; }
            // The value is narrowed to a byte before it widens back to int, so only enum values 0
            // to 255 come back unchanged.
            set { NotificationTypeVal = (byte) value; }
        }

        [Required, DataMember, Bindable(false), Column("NotificationType", Order = 2), DatabaseGenerated(DatabaseGeneratedOption.None), Key]
        public int NotificationTypeVal { get; set; }

        [Required, DataMember] public bool IsAlert { get; set; }

        [Required, DataMember] public bool ShouldEmail { get; set; }

        [Required, DataMember] public bool LiveCamera { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Category { get; set; }

        /// <summary>
        /// Needs an exact, case-sensitive match: Category "Door Event" gives true, while "door
        /// event" or null gives false. It is sent to clients but never persisted.
        /// </summary>
        [DataMember, Ignore, NotMapped] public bool SupportsCameras => CameraSupportedCategories.Contains(Category);

        readonly string[] CameraSupportedCategories = {
                                                              "Elevator Event",
                                                              "User Event",
                                                              "User Debug Event",
                                                              "Reader Event",
                                                              "Reader Debug Event",
                                                              "Door Event",
                                                              "Door Debug Event"
                                                          };
    }
}
