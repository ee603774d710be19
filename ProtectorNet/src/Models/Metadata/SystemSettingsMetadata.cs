/*
 * Annotates the SystemSetting entity's name, description, hardware id, account number, license key
 * and status, install date and manual-PIN flag. The buddy class has the plural name
 * SystemSettingsMetadata and is linked through MetadataType.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(SystemSettingsMetadata))]
    public partial class SystemSetting
    {
    }

    public partial class SystemSettingsMetadata
    {
        /// <summary>
        /// Name is capped at 128 characters and edited with the String template.
        /// </summary>
        [Display(Name = "SystemSettings_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SystemSettings_Name_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string Name { get; set; }
        [Display(Name = "SystemSettings_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SystemSettings_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// HardwareId, AccountNumber and LicenseKey share the String template and a 128-character
        /// cap; null passes each check.
        /// </summary>
        [Display(Name = "SystemSettings_HardwareId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SystemSettings_HardwareId_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string HardwareId { get; set; }
        [Display(Name = "SystemSettings_AccountNumber_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SystemSettings_AccountNumber_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string AccountNumber { get; set; }
        /// <summary>
        /// LicenseKey is rendered as plain text rather than with the Password template, so it is
        /// shown as typed.
        /// </summary>
        [Display(Name = "SystemSettings_LicenseKey_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SystemSettings_LicenseKey_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string LicenseKey { get; set; }
        /// <summary>
        /// LicenseStatus is an integer code, and these attributes do not list its values.
        /// </summary>
        [Display(Name = "SystemSettings_LicenseStatus_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SystemSettings_LicenseStatus_Description")]
        public int LicenseStatus { get; set; }
        /// <summary>
        /// A nullable date with no DataType hint, so its editor template follows the entity
        /// property's type.
        /// </summary>
        [Display(Name = "SystemSettings_OriginalInstallDate_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SystemSettings_OriginalInstallDate_Description")]
        public Nullable<System.DateTime> OriginalInstallDate { get; set; }
        /// <summary>
        /// SecureManualPin is a plain flag with only a label and a description.
        /// </summary>
        [Display(Name = "SystemSettings_SecureManualPin_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("SystemSettings_SecureManualPin_Description")]
        public bool SecureManualPin { get; set; }
    }
}
