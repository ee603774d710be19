/*
 * Annotates the UserDescriptionField entity's name, type code, format string, monitoring flag and
 * mandatory flag through a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(UserDescriptionFieldMetadata))]
    public partial class UserDescriptionField
    {
    }

    public partial class UserDescriptionFieldMetadata
    {
        [Display(Name = "UserDescriptionField_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("UserDescriptionField_Name_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string Name { get; set; }
        /// <summary>
        /// Type is an integer code, and these attributes do not list its values.
        /// </summary>
        [Display(Name = "UserDescriptionField_Type_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("UserDescriptionField_Type_Description")]
        public int Type { get; set; }
        /// <summary>
        /// FormatString is capped at 128 characters and edited as plain text; its contents are not
        /// checked as a format here.
        /// </summary>
        [Display(Name = "UserDescriptionField_FormatString_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("UserDescriptionField_FormatString_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string FormatString { get; set; }
        [Display(Name = "UserDescriptionField_AppearsInMonitoring_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("UserDescriptionField_AppearsInMonitoring_Description")]
        public bool AppearsInMonitoring { get; set; }
        /// <summary>
        /// Mandatory has only a label and a description and adds no Required attribute to anything,
        /// so in this class it is plain data, not a validation rule.
        /// </summary>
        [Display(Name = "UserDescriptionField_Mandatory_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("UserDescriptionField_Mandatory_Description")]
        public bool Mandatory { get; set; }
    }
}
