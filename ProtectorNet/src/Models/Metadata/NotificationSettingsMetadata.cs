/*
 * Gives the NotificationSetting entity label keys and descriptions for its type code, category,
 * email flag and alert flag. The buddy class has the plural name NotificationSettingsMetadata and
 * is linked by MetadataType.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(NotificationSettingsMetadata))]
    public partial class NotificationSetting
    {
    }

    public partial class NotificationSettingsMetadata
    {
        /// <summary>
        /// NotificationType is an integer code, and these attributes do not list its allowed
        /// values.
        /// </summary>
        [Display(Name = "NotificationSettings_NotificationType_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("NotificationSettings_NotificationType_Description")]
        public int NotificationType { get; set; }
        /// <summary>
        /// Category is capped at 128 characters.
        /// </summary>
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        [Display(Name = "NotificationSettings_Category_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("NotificationSettings_Category_Description")]
        public string Category { get; set; }
        /// <summary>
        /// ShouldEmail and IsAlert are independent flags with only a label and a description.
        /// </summary>
        [Display(Name = "NotificationSettings_ShouldEmail_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("NotificationSettings_ShouldEmail_Description")]
        public bool ShouldEmail { get; set; }
        [Display(Name = "NotificationSettings_IsAlert_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("NotificationSettings_IsAlert_Description")]
        public bool IsAlert { get; set; }
    }
}
