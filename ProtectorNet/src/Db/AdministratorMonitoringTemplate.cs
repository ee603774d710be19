/*
 * Stores an administrator's monitoring templates. Each template has a name, belongs to one
 * administrator and holds entries that pair a notification type with image and video display
 * settings.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// A named set of notification types an administrator watches, with how each is shown.
    /// </summary>
    [DataContract]
    public class AdministratorMonitoringTemplate
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [Column("TemplateName")]
        public string Name { get; set; }

        [DataMember]
        [ForeignKey("Administrator")]
        public int AdministratorId { get; set; }

        public virtual Administrator Administrator { get; set; }

        [DataMember]
        public virtual ICollection<AdministratorMonitoringTemplateEntry> Entries { get; set; }

        /// <summary>
        /// Entries starts empty, so a new template can be filled before saving.
        /// </summary>
        public AdministratorMonitoringTemplate()
        {
            Entries = new List<AdministratorMonitoringTemplateEntry>();
        }
    }

    [DataContract]
    public class AdministratorMonitoringTemplateEntry
    {
        /// <summary>
        /// NotificationType and the template id form the composite key, so a template holds at most
        /// one entry per notification type. The type is stored as an int.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DataMember]
        public int NotificationType { get; set; }

        [DataMember]
        public MonitoringImageSetting ShowImage { get; set; }

        [DataMember]
        public MonitoringVideoSetting ShowVideo { get; set; }

        [Key]
        [Column(Order = 1)]
        [DataMember]
        [ForeignKey("AdministratorMonitoringTemplate")]
        public int AdministratorMonitoringTemplateId { get; set; }

        public virtual AdministratorMonitoringTemplate AdministratorMonitoringTemplate { get; set; }
    }
}
