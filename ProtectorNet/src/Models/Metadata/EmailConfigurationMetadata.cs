/*
 * Labels and limits the EmailConfiguration entity's mail server fields through a MetadataType
 * buddy class: name, host address, username, password, reply address, port and SSL flag.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(EmailConfigurationMetadata))]
    public partial class EmailConfiguration
    {
    }

    public partial class EmailConfigurationMetadata
    {
        [Display(Name = "EmailConfiguration_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("EmailConfiguration_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        /// <summary>
        /// Every string here has the same 128-character cap; a longer host name fails validation,
        /// and null does not.
        /// </summary>
        [Display(Name = "EmailConfiguration_HostAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("EmailConfiguration_HostAddress_Description")]
        [StringLength(128)]
        public string HostAddress { get; set; }
        [Display(Name = "EmailConfiguration_Username_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("EmailConfiguration_Username_Description")]
        [StringLength(128)]
        public string Username { get; set; }
        /// <summary>
        /// Password has no DataType.Password or UIHint, so unlike Administrator.Password it renders
        /// through the default template for its type and is shown as typed.
        /// </summary>
        [Display(Name = "EmailConfiguration_Password_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("EmailConfiguration_Password_Description")]
        [StringLength(128)]
        public string Password { get; set; }
        /// <summary>
        /// No email format check is applied to the reply address; only its length is limited.
        /// </summary>
        [Display(Name = "EmailConfiguration_ReplyAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("EmailConfiguration_ReplyAddress_Description")]
        [StringLength(128)]
        public string ReplyAddress { get; set; }
        /// <summary>
        /// HostPort has no Range attribute, so these annotations do not reject values outside 0 to
        /// 65535.
        /// </summary>
        [Display(Name = "EmailConfiguration_HostPort_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("EmailConfiguration_HostPort_Description")]
        public int HostPort { get; set; }
        [Display(Name = "EmailConfiguration_EnableSSL_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("EmailConfiguration_EnableSSL_Description")]
        public bool EnableSsl { get; set; }
    }
}
